/*
 * Shows a completed icon and wires onClick when the unit is passed; otherwise it shows a lock icon
 * and adds no click listener.
 */
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;

public class FinishIcon : MonoBehaviour
{
    [SerializeField]
    GameObject completedIcon;

    [SerializeField]
    GameObject lockIcon;

    [SerializeField]
    Button button;

    public void Setup(UnitVO unit, System.Action onClick)
    {
        completedIcon.SetActive(false);
        lockIcon.SetActive(false);

        if (StudentProgressProxy.instance.IsUnitPassed(unit))
        {
            completedIcon.SetActive(true);
            button.onClick.AddListener(() => onClick());
        }
        else
        {
            lockIcon.SetActive(true);
        }
    }
}
