/*
 * Shows the score as plain integer text, starting at "0" in Awake and going back to "0" on Restart
 * or Clear; UpdateScore writes the amount with no formatting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
    public class ActivityHUDScore : MonoBehaviour
    {
        [SerializeField] Text _textScore;

        protected void Awake()
        {
            _textScore.text = "0";
        }

        public void UpdateScore(int amount)
        {
            _textScore.text = amount.ToString();
        }

        public void Restart()
        {
            _textScore.text = "0";
        }

        public void Clear()
        {
            _textScore.text = "0";
        }
    }
}
