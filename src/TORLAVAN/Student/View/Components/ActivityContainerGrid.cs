/*
 * Lays activity sets out across pages made from a prefab. Panels from all pages form one flat
 * list, and the set at index i goes into panel i; pages are created until there are enough panels.
 */
namespace TORLAVAN.Student.View.Components
{
    using TORLAVAN.Model.Data.Content;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class ActivityContainerGrid : MonoBehaviour
    {
        [SerializeField]
        private GameObject pagePrefab;

        [SerializeField]
        private Transform root;

        private List<ActivitySetVO> activities = new List<ActivitySetVO>();
        private List<ActivityPanel> panels = new List<ActivityPanel>();
        private List<GameObject> pages = new List<GameObject>();

        public int TotalPages { get { return pages.Count; } }

        public ActivityPanel AddActivitySet(ActivitySetVO activitySet)
        {
            activities.Add(activitySet);
            // For example, with six panels per page, the seventh set creates a second page and
            // uses its first panel.
            while (activities.Count > panels.Count)
            {
                this.MakeNewPage();
            }

            int newIndex = activities.Count - 1;
            ActivityPanel panel = panels[newIndex];
            panel.Setup(activitySet);
            panel.Show();

            return panel;
        }

        private void MakeNewPage()
        {
            GameObject newPage = Instantiate(pagePrefab, root, false);
            pages.Add(newPage);

            // Includes inactive panels, and each starts hidden until a set is assigned to it.
            ActivityPanel[] newPanels = newPage.GetComponentsInChildren<ActivityPanel>(true);
            for (int i = 0; i < newPanels.Length; i++)
            {
                newPanels[i].Hide();
            }
            // Panels are ordered by GameObject name, so naming in the prefab decides the fill
            // order within a page.
            newPanels = newPanels.OrderBy(x => x.gameObject.name).ToArray();
            panels.AddRange(newPanels);
        }
    }
}
