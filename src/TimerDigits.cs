/*
 * Splits a TimeDef into a tens digit and a units digit for minutes and for seconds; for example
 * 7:45 shows as 0, 7, 4, 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerDigits : MonoBehaviour
{
  [SerializeField] private Text[] minuteDigits;
  [SerializeField] private Text[] secondDigits;

  public void UpdateText( TimeTimer.TimeDef timeDef )
  {
    // Minutes of 100 or more would give a tens value of 10 or more, which still fills one text
    // element.
    int minutes0 = Mathf.FloorToInt( timeDef.Minutes / 10f );
    int minutes1 = timeDef.Minutes - minutes0 * 10;

    int seconds0 = Mathf.FloorToInt( timeDef.Seconds / 10f );
    int seconds1 = timeDef.Seconds - seconds0 * 10;

    minuteDigits[0].text = minutes0.ToString();
    minuteDigits[1].text = minutes1.ToString();
    secondDigits[0].text = seconds0.ToString();
    secondDigits[1].text = seconds1.ToString();
  }
}
