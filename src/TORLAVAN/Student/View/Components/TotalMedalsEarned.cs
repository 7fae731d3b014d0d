/*
 * Displays five medal totals, each count written as text into its own label.
 */
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;

 #pragma warning disable 649

namespace TORLAVAN.Student.View.Components
{
    public class TotalMedalsEarned : MonoBehaviour
    {
        [SerializeField] private Text gold;
        [SerializeField] private Text silver;
        [SerializeField] private Text bronze;
        [SerializeField] private Text green;
        [SerializeField] private Text blue;

        public void SetMedalCount(MedalCount medalCount)
        {
            // Each field is set by ToString, so a count of 3 shows as "3".
            gold.text = medalCount.Gold.ToString();
            silver.text = medalCount.Silver.ToString();
            bronze.text = medalCount.Bronze.ToString();
            green.text = medalCount.Green.ToString();
            blue.text = medalCount.Blue.ToString();
        }
    }
}
