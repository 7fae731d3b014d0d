/*
 * Shows one team's students as player cards in a grid and runs the team's select button. Show
 * replaces the previous cards: it sizes the grid from TeacherRewardProxy, calls Hide to destroy
 * the old cards and unhook the button, spawns a card per student, then sets the button label and
 * hooks the button again. Each card's toggle feeds CheckSelected, which switches the button
 * between select all and deselect all by swapping buttonFunction, the label key and the outline.
 * ScreenRewards reads the label key to decide what team selection does.
 */
using TORLAVAN.Classroom.Model.Data;
using TORLAVAN.Model.Data.Users;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components {
    public class TeamPlayerCardContainer : MonoBehaviour {
        private List<PlayerCard> allCards = new List<PlayerCard>();

        /// <summary>
        /// The action the team button runs; it is switched between SelectAll and DeselectAll, so a
        /// single listener serves both.
        /// </summary>
        private System.Action buttonFunction;

        // Cached refs
        [SerializeField]
        private RectTransform root;
        [SerializeField]
        private Graphic graphic;
        [SerializeField]
        private GameObject outline;
        [SerializeField]
        private LocalisedText selectText;
        [SerializeField]
        private Button selectTeam;
        [SerializeField]
        private GameObject buttonOutline;

        public List<PlayerCard> Cards { get => allCards; }
        public TeamVO TeamVO { get => MyTeamVO; }
        public RectTransform Root { get => root; }
        private Button SelectTeamButton { get => selectTeam; }
        public GameObject ButtonOutline { get => buttonOutline; }
        public LocalisedText SelectText { get => selectText; set => selectText = value; }
        /// <summary>
        /// The drop-target highlight, which ScreenRewards toggles while a card is dragged.
        /// </summary>
        public bool IsOutlined {
            get => outline.activeSelf;
            set => outline.SetActive(value);
        }
        public TeamVO MyTeamVO { get; private set; }

        /// <summary>
        /// The button defaults to select all before any cards exist.
        /// </summary>
        private void Awake() {
            buttonFunction = SelectAll;
        }

        public List<PlayerCard> Show(TeamVO team, GameObject prefab) {
            GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup>();
            // The cell size comes from the proxy when the container uses a grid layout.
            if (gridLayout != null) {
                gridLayout.cellSize = TeacherRewardProxy.instance.CardSize;
            }
            // Hide runs first, so the old cards are destroyed and the button listener removed
            // before it is added again below, which keeps one listener per Show.
            Hide();

            MyTeamVO = team;
            allCards = SpawnCards(team, prefab);

            if (SelectTeamButton != null) {
                // Passing true with no card makes CheckSelected test whether every new card is
                // already selected; if not, the button reads select.
                CheckSelected(null, true);
                SelectTeamButton.onClick.AddListener(OnTeamSelectButtonClicked);
            }

            return allCards;
        }

        private List<PlayerCard> SpawnCards(TeamVO team, GameObject playerCardPrefab) {
            List<PlayerCard> teamCards = new List<PlayerCard>();
            for (int i = 0; i < team.Students.Count; i++) {
                StudentVO student = team.Students[i];
                // Cards are parented under the graphic's transform without keeping their world
                // position, so they take their placement from the layout.
                PlayerCard card = Instantiate(playerCardPrefab, graphic.transform, false).GetComponent<PlayerCard>();
                // The last argument is true for teams of more than 30 students.
                card.Setup(student, PlayerCard.CurrentScreen.Rewards, false, team.Students.Count > 30);
                // Pressing a card toggles it, and every toggle reports back so the team button
                // stays in step with the cards.
                card.onButtonPressedEvent += eventCard => eventCard.ToggleSelected();
                card.cardToggledEvent += (eventCard, isOn) => CheckSelected(eventCard, isOn);
                teamCards.Add(card);
            }
            return teamCards;
        }


        public void Hide() {
            foreach (PlayerCard prefab in allCards) {
                Destroy(prefab.gameObject);
            }

            allCards.Clear();

            // Resets the button to select mode before removing its listener.
            if (SelectTeamButton != null) {
                DisplaySelectAllTeam();
                SelectTeamButton.onClick.RemoveListener(OnTeamSelectButtonClicked);
            }

            MyTeamVO = null;
        }

        private void SelectAll() {
            Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Select All Teams");

            foreach (PlayerCard card in Cards) {
                card.Select();
            }
        }

        private void DeselectAll() {
            Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Deselect All Teams");

            foreach (PlayerCard card in Cards) {
                card.Deselect();
            }
        }

        private void OnTeamSelectButtonClicked() {
            Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Team Card Select");

            buttonFunction();
        }

        private void CheckSelected(PlayerCard toggledCard, bool isOn) {
            if (SelectTeamButton == null) return;
            // A deselect means not all cards are selected; a select counts only if the team is not
            // empty and every card is selected. For example, with 3 cards and 2 selected, toggling
            // the third on gives deselect mode, while an empty team stays in select mode.
            bool allSelected = isOn ? Cards.Count > 0 : false;
            if (isOn) {
                foreach (PlayerCard card in Cards) {
                    if (!card.IsSelected) {
                        allSelected = false;
                        break;
                    }
                }
            }
            if (allSelected) {
                DisplayDeselectAllTeam();
            } else {
                DisplaySelectAllTeam();
            }
        }

        private void DisplaySelectAllTeam() {

            SelectText.SetKey("teacherRewardsSelect");
            ButtonOutline.SetActive(false);
            buttonFunction = SelectAll;
        }

        /// <summary>
        /// Deselect mode shows the outline and makes the button deselect every card; select mode
        /// reverses both.
        /// </summary>
        private void DisplayDeselectAllTeam() {
            SelectText.SetKey("teacherRewardsDeselect");
            ButtonOutline.SetActive(true);
            buttonFunction = DeselectAll;
        }
    }
}
