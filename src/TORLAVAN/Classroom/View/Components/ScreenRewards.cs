/*
 * Runs the teacher rewards overlay: students appear as player cards grouped into team containers,
 * can be selected one by one, per team or as a whole class, and selected students can be rewarded
 * or punished through TeacherRewardProxy. OnBecameActive wires the buttons and builds the cards
 * from the proxy's team configuration; OnBecameInactive hides the cards, unhooks the buttons and
 * clears the selection. SelectedStudents is the lasting selection: each rebuild destroys and
 * recreates the cards, then reselects those whose student is in the list. Dragging a card onto a
 * team reassigns the student in the proxy and rebuilds, while a placeholder holds the card's old
 * slot until the drop.
 */
using Analytics;
using TORLAVAN.Classroom.Model.Data;
using TORLAVAN.Classroom.View.Components;
using TORLAVAN.Model.Data.Users;
using TORLAVAN.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components {
    public class ScreenRewards : OverlayScreenElement {

        /// <summary>
        /// Holds every card built by the last rebuild across all active teams; it is used to find a
        /// student's card after a reward and to compare against the selection count.
        /// </summary>
        private List<PlayerCard> currentCards = new List<PlayerCard>();

        private TeamPlayerCardContainer[] ActiveTeamContainers { get => teamConfigurationsHandler.ActiveTeamContainers; }

        // Prefab
        [SerializeField]
        private GameObject /* PlayerCard */ playerCardPrefab;

        // Cached Refs
        [SerializeField]
        private TeamConfigurationsHandler teamConfigurationsHandler;
        [SerializeField]
        private RewardUI rewardButtons;
        [SerializeField]
        private Button shuffleTeamsButton;
        [SerializeField]
        private Button randomPickButton;
        [SerializeField]
        private Button selectClassButton;
        [SerializeField]
        private Button selectClassButtonBlue;
        [SerializeField]
        private LocalisedText selectClassText;
        [SerializeField]
        private LocalisedText selectClassTextBlue;

        /// <summary>
        /// Read by UnscaleEventDelta to turn screen-pixel drag deltas into canvas units.
        /// </summary>
        private CanvasScaler canvasScaler;

        // Drag and drop
        private GameObject dropPlaceHolder;
        /// <summary>
        /// The team found under the pointer at the last Dragging call, or null; EndDrag uses it to
        /// choose between reassigning the student and snapping the card back.
        /// </summary>
        private TeamPlayerCardContainer highlightedTeamDrop;
        /// <summary>
        /// The parent canvas's world camera, passed to RectangleContainsScreenPoint for the hit
        /// tests against team containers.
        /// </summary>
        private Camera cam;
        /// <summary>
        /// Non-null while a drag is in progress; StartDrag refuses a second drag until EndDrag or
        /// deactivation clears it.
        /// </summary>
        private PlayerCard cardBeingDragged;
        private PlayerCard CardBeingDragged { get => cardBeingDragged; set => cardBeingDragged = value; }


        /// <summary>
        /// Kept across rebuilds and shuffles; holds each student at most once, because additions
        /// check for presence first.
        /// </summary>
        public List<StudentVO> SelectedStudents { get; private set; }

        /// <summary>
        /// Both the CanvasScaler and the Canvas are looked up on parent objects, so this screen
        /// must sit under a canvas that has both.
        /// </summary>
        public void Awake() {
            canvasScaler = GetComponentInParent<CanvasScaler>();
            SelectedStudents = new List <StudentVO>();
            cam = GetComponentInParent<Canvas>().worldCamera;
        }

        private void SelectTeam(TeamPlayerCardContainer team) {
            // Team selection applies only when there are at least two teams.
            if (ActiveTeamContainers.Length< 2) { return; }
            List<PlayerCard> cards = team.Cards;
            // A container whose button still shows the select key has every card that is not
            // already selected selected.
            if (team.SelectText.Key == "teacherRewardsSelect") {
                foreach (PlayerCard card in cards) {
                    if (!SelectedStudents.Contains(card.Student)) {
                        card.Select();
                    }
                }
            } else {
                foreach (PlayerCard card in cards) {
                    if (SelectedStudents.Contains(card.Student)) {
                        card.Select();
                    }
                }
            }
        }

        public override void OnBecameActive() {
            base.OnBecameActive();
            // Every activity view in the scene is told the control bar is on; OnBecameInactive
            // turns it back off.
            AbstractActivityView[] activityViews = FindObjectsByType<AbstractActivityView>(FindObjectsSortMode.None);
            foreach (AbstractActivityView view in activityViews) {
                view.OnControlBarToggle(true);
            }

            rewardButtons.studentRewardedEvent += OnStudentRewardedEvent;
            rewardButtons.Start(this);

            // These listeners are added on each activation and removed in OnBecameInactive, so the
            // two methods must stay paired.
            shuffleTeamsButton.onClick.AddListener(HandleShufflePressed);
            randomPickButton.onClick.AddListener(HandleRandomPickPressed);
            selectClassButton.onClick.AddListener(HandleSelectClassPressed);
            selectClassButtonBlue.onClick.AddListener(HandleSelectClassPressed);

            teamConfigurationsHandler.onTeamsToggled += TeamConfigurationsHandler_OnTeamsToggled;
            // Restores the team size last chosen in the proxy, then builds the cards for the
            // resulting containers directly so the screen is filled on entry.
            teamConfigurationsHandler.SelectTeams(TeacherRewardProxy.instance.SelectedTeamSize);
            TeamConfigurationsHandler_OnTeamsToggled(teamConfigurationsHandler.ActiveTeamContainers);
        }

        public override void OnBecameInactive() {
            base.OnBecameInactive();
            // Destroying the placeholder and clearing the dragged card keeps a drag cut short by
            // deactivation from blocking the next StartDrag.
            Destroy(dropPlaceHolder);
            CardBeingDragged = null;
            foreach (TeamPlayerCardContainer container in ActiveTeamContainers) {
                container.Hide();
            }

            teamConfigurationsHandler.onTeamsToggled -= TeamConfigurationsHandler_OnTeamsToggled;
            // Empties SelectedStudents, so reopening the screen starts with nothing selected.
            ClearSelected();
            rewardButtons.Dispose();

            shuffleTeamsButton.onClick.RemoveListener(HandleShufflePressed);
            randomPickButton.onClick.RemoveListener(HandleRandomPickPressed);
            selectClassButton.onClick.RemoveListener(HandleSelectClassPressed);
            selectClassButtonBlue.onClick.RemoveListener(HandleSelectClassPressed);

            AbstractActivityView[] activityViews = FindObjectsByType<AbstractActivityView>(FindObjectsSortMode.None);
            foreach (AbstractActivityView view in activityViews) {
                view.OnControlBarToggle(false);
            }
        }

        public void StartDrag(PlayerCard card, PointerEventData eventData) {
            // Dragging works only with two or more teams and one card at a time; otherwise the
            // card is told not to follow the pointer.
            if (ActiveTeamContainers.Length > 1 && CardBeingDragged == null) {
                // Create Placeholder obj in the OG slot
                Transform currentParent = card.transform.parent;
                int currentSiblingIndex = card.transform.GetSiblingIndex();

                if (dropPlaceHolder != null) {
                    GameObject.Destroy(dropPlaceHolder);
                }

                // The placeholder copies the card's size and layout sizes and takes its sibling
                // index, so the layout group keeps a gap where the card was.
                dropPlaceHolder = new GameObject("placeHolder", typeof(RectTransform));
                dropPlaceHolder.GetComponent<RectTransform>().sizeDelta = card.RectTrans.sizeDelta;
                LayoutElement placeholderElement = dropPlaceHolder.AddComponent<LayoutElement>();
                LayoutElement originalElement = card.GetComponent<LayoutElement>();
                placeholderElement.minWidth = originalElement.minWidth;
                placeholderElement.minHeight = originalElement.minHeight;
                placeholderElement.preferredWidth = originalElement.preferredWidth;
                placeholderElement.preferredHeight = originalElement.preferredHeight;


                dropPlaceHolder.transform.SetParent(currentParent);
                dropPlaceHolder.transform.SetSiblingIndex(currentSiblingIndex);

                // Reparenting to the screen with worldPositionStays true keeps the card where it
                // is on screen while taking it out of the team layout.
                card.transform.SetParent(transform, true);
                card.IsDragging = true;

                CardBeingDragged = card;
            } else {
                card.IsDragging = false;
            }
        }

        public void Dragging(PlayerCard card, PointerEventData eventData) {
            // The pointer delta is in screen pixels; dividing it by the canvas scale keeps the
            // card moving with the pointer.
            card.RectTrans.anchoredPosition += UnscaleEventDelta(eventData.delta);

            // Highlight drop target
            Vector3 mousePos = Input.mousePosition;
            highlightedTeamDrop = null;
            // Outlines are reset on every call; each container under the pointer is outlined, but
            // only the last one found is kept as the drop target.
            foreach (TeamPlayerCardContainer targetContainer in ActiveTeamContainers) {
                targetContainer.IsOutlined = false;
                if (RectTransformUtility.RectangleContainsScreenPoint(targetContainer.Root, mousePos, cam)) {
                    targetContainer.IsOutlined = true;
                    highlightedTeamDrop = targetContainer;
                }
            }
        }

        public void EndDrag(PlayerCard card, PointerEventData eventData) {
            // Dropping on any team, the card's own included, reassigns the student and rebuilds
            // every layout; the rebuild destroys the dragged card, which is still in its old
            // container's list, and spawns a fresh one.
            if (highlightedTeamDrop != null) {
                // Remove drop placeholder
                TeacherRewardProxy.instance.ReassignStudent(card.Student, highlightedTeamDrop.TeamVO);
                Destroy(dropPlaceHolder);
                RebuildCurrentTeamConfiguration();
                if (card.IsSelected) {
                    Debug.Log("This card is selected!!!!");
                } else {
                    Debug.Log("This card is not selected!");
                }
            } else {
                // With no team under the pointer, the card returns to the placeholder's parent at
                // the placeholder's index.
                Transform dropPlaceholderParent = dropPlaceHolder.transform.parent;
                int dropPlaceholderIndex = dropPlaceHolder.transform.GetSiblingIndex();
                card.transform.SetParent(dropPlaceholderParent);
                card.transform.SetSiblingIndex(dropPlaceholderIndex);

                Destroy(dropPlaceHolder);
                card.IsDragging = false;

            }

            foreach (TeamPlayerCardContainer targetContainer in ActiveTeamContainers) {
                targetContainer.IsOutlined = false;
            }
            CardBeingDragged = null;
        }

        private void TeamConfigurationsHandler_OnTeamsToggled(TeamPlayerCardContainer[] obj) {
            // Rebuild team cards
            RebuildTeamLayouts(obj);
        }

        private void RebuildCurrentTeamConfiguration() {
            RebuildTeamLayouts(teamConfigurationsHandler.ActiveTeamContainers);
        }

        private void RebuildTeamLayouts(TeamPlayerCardContainer[] obj) {

            // The number of active containers sets the team count; for example, three containers
            // request a three-team configuration, and the proxy has to supply at least that many
            // teams for the indexing below.
            int targetTeamSize = obj.Length;
            List<TeamVO> teamConfiguration = TeacherRewardProxy.instance.GetOrCreateTeamConfiguration(targetTeamSize);
            currentCards.Clear();

            for (int i = 0; i < teamConfigurationsHandler.ActiveTeamContainers.Length; i++) {
                // Show destroys the container's previous cards before spawning new ones, so every
                // rebuild starts from fresh cards.
                List<PlayerCard> cardsForTeam = ActiveTeamContainers[i].Show(teamConfiguration[i], playerCardPrefab);
                foreach (PlayerCard card in cardsForTeam) {
                    card.View = this;
                    // Selection is restored before this screen subscribes to the card's toggle
                    // event, so restored cards do not pass through OnCardToggledEvent.
                    if (SelectedStudents.Contains(card.Student)) {
                        card.Select();
                    }

                    card.cardToggledEvent += OnCardToggledEvent;
                    card.SetRewards(TeacherRewardProxy.instance.GetRewardForStudent(card.Student), true);
                    currentCards.Add(card);
                }
            }
        }

        /// <summary>
        /// Mirrors a card's toggle into SelectedStudents, then refreshes the class select button.
        /// </summary>
        private void OnCardToggledEvent(PlayerCard card, bool isOn) {
            StudentVO student = card.Student;
            if (isOn) {
                if (!SelectedStudents.Contains(student)) {
                    SelectedStudents.Add(student);
                }
            } else {
                SelectedStudents.Remove(student);
            }
            CheckNameSelectDeselect();
        }

        private void OnStudentRewardedEvent(StudentVO rewardee, int totalScore) {
            foreach (PlayerCard card in currentCards) {
                // Only the first card showing the rewardee gets the new total; a reward for a
                // student without a card changes nothing on screen.
                if (card.Student == rewardee) {
                    card.SetRewards(totalScore, false);
                    return;
                }
            }
        }

        private void CheckNameSelectDeselect() {
            int numberOfActiveTeams = ActiveTeamContainers.Length;

            // All-selected is judged by count: for example, 24 cards with 24 selected students
            // switch to the blue deselect button, while 23 selected shows the select button; with
            // no cards and nothing selected, the counts match at zero.
            if (SelectedStudents.Count == currentCards.Count) {
                // The key check skips the update when the button already shows the right variant.
                if (selectClassText.Key != "teacherRewardsDeselectClass") {
                    selectClassText.SetKey("teacherRewardsDeselectClass");
                    selectClassTextBlue.SetKey("teacherRewardsDeselectClass");
                    selectClassButton.gameObject.SetActive(false);
                    selectClassButtonBlue.gameObject.SetActive(true);
                }
            } else {
                if (selectClassText.Key != "teacherRewardsSelectClass") {
                    selectClassText.SetKey("teacherRewardsSelectClass");
                    selectClassTextBlue.SetKey("teacherRewardsSelectClass");
                    selectClassButton.gameObject.SetActive(true);
                    selectClassButtonBlue.gameObject.SetActive(false);
                }
            }
        }

        private void HandleShufflePressed() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Shuffle Teams");

            // Shuffles the proxy's current configuration and then rebuilds; SelectedStudents keeps
            // the selection through the reshuffle.
            TeacherRewardProxy.instance.ShuffleTeams(TeacherRewardProxy.instance.CurrentTeamConfiguration);
            RebuildCurrentTeamConfiguration();
        }

        private void HandleRandomPickPressed() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Random Pick");

            // Pick a random student and select it.
            StudentVO lucky = TeacherRewardProxy.instance.RandomPlayer(SelectedStudents);
            // The current selection is handed to RandomPlayer before it is cleared; once it is
            // cleared, toggling the chosen card leaves it as the only one selected.
            ClearSelected();
            foreach (TeamPlayerCardContainer container in ActiveTeamContainers) {
                foreach (PlayerCard card in container.Cards) {
                    if (card.Student == lucky) {
                        card.ToggleSelected();
                        // The break leaves only the inner loop, so the remaining containers are
                        // still scanned.
                        break;
                    }
                }
            }
        }

        private void HandleSelectClassPressed() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Select Class");

            // The shared label key decides the action: select every unselected card, or clear the
            // whole selection.
            if (selectClassText.Key == "teacherRewardsSelectClass") {
                foreach (TeamPlayerCardContainer container in ActiveTeamContainers) {
                    foreach (PlayerCard card in container.Cards) {
                        if (!SelectedStudents.Contains(card.Student)) {
                            card.Select();
                        }
                    }
                }
                CheckNameSelectDeselect();
            } else {
                ClearSelected();
            }
        }

        private void ClearSelected() {
            // Deselects the visible cards first, then clears the list, so students without a card
            // are dropped as well.
            foreach (PlayerCard card in currentCards) {
                if (SelectedStudents.Contains(card.Student)) {
                    card.Deselect();
                }
            }
            SelectedStudents.Clear();
            CheckNameSelectDeselect();
        }

        /// <summary>
        /// Inverts the canvas scale by blending the width and height ratios with
        /// matchWidthOrHeight; for example, a 1920x1080 reference on a 960x1080 screen with a match
        /// of 0.5 gives ratios of 0.5 and 1 and a factor of 0.75, so a 15 px delta becomes 20
        /// units.
        /// </summary>
        private Vector2 UnscaleEventDelta(Vector2 vec) {
            Vector2 reference = canvasScaler.referenceResolution;
            Vector2 actual = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);

            float scaleWidth = actual.x / reference.x;
            float scaleHeight = actual.y / reference.y;

            float scaleFactor = Mathf.Lerp(scaleWidth, scaleHeight, canvasScaler.matchWidthOrHeight);

            return vec / scaleFactor;
        }

        /// <summary>
        /// Builds one block per team: the student count followed by a colon, each first name on a
        /// tab-indented line, then a dashed separator.
        /// </summary>
        private string PrintTeamConfiguration(List<TeamVO> teamConfiguration) {
            StringBuilder builder = new StringBuilder();
            foreach (TeamVO team in teamConfiguration) {
                builder.Append(team.Students.Count.ToString() + ":\n");
                foreach (StudentVO student in team.Students) {
                    builder.Append("\t" + student.firstName + "\n");
                }
                builder.Append("----------------\n");
            }
            return builder.ToString();
        }


        [Serializable]
        private class RewardUI : IDisposable {
            [SerializeField]
            public Button Reward;
            [SerializeField]
            public Button Punish;

            /// <summary>
            /// Starts with an empty handler, so Invoke works even when nothing has subscribed.
            /// </summary>
            public event Action<StudentVO, int> studentRewardedEvent = delegate (StudentVO a, int b) { };

            private ScreenRewards view;

            public void Start(ScreenRewards view) {
                this.view = view;
                Reward.onClick.AddListener(RewardSelected);
                Punish.onClick.AddListener(PunishSelected);
            }

            public void Dispose() {
                Reward.onClick.RemoveListener(RewardSelected);
                Punish.onClick.RemoveListener(PunishSelected);
            }

            private void RewardSelected() {
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Reward");

                // Each selected student gets one award per press; the proxy returns the new total,
                // and the event passes it to the screen to update that student's card.
                foreach (StudentVO student in view.SelectedStudents) {
                    HandoutReward(student, true);
                }
            }

            private void PunishSelected() {
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Punish");

                foreach (StudentVO student in view.SelectedStudents) {
                    HandoutReward(student, false);
                }
            }

            private void HandoutReward(StudentVO student, bool positive) {
                int totalScore = TeacherRewardProxy.instance.GiveReward(student, positive);
                studentRewardedEvent.Invoke(student, totalScore);
            }
        }

        /// <summary>
        /// Builds the same sized placeholder as StartDrag does, but leaves parenting to the caller.
        /// </summary>
        private GameObject CreatePlaceholder(PlayerCard originalCard) {
            GameObject placeHolder = new GameObject("placeHolder", typeof(RectTransform));
            placeHolder.GetComponent<RectTransform>().sizeDelta = originalCard.RectTrans.sizeDelta;
            LayoutElement originalElement = originalCard.GetComponent<LayoutElement>();
            LayoutElement placeholderElement = placeHolder.AddComponent<LayoutElement>();
            placeholderElement.minWidth = originalElement.minWidth;
            placeholderElement.minHeight = originalElement.minHeight;
            placeholderElement.preferredWidth = originalElement.preferredWidth;
            placeholderElement.preferredHeight = originalElement.preferredHeight;
            return placeHolder;
        }


        [Serializable]
        private struct TeamContainterToRectTransform {
            [SerializeField]
            public TeamPlayerCardContainer Container;
            [SerializeField]
            public RectTransform RectTransform;
        }
    }
}
