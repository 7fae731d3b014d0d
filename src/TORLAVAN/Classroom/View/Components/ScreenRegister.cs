/*
 * Builds the roll-call grid of player cards. On activation it registers every classmate if roll
 * call has not been done, then creates one card per classmate sorted by name. Registered students
 * show face up and unregistered ones flipped. Pressing a card flips it, registers or unregisters
 * that student to match, and refreshes the present count. The cards are destroyed when the screen
 * becomes inactive.
 */
using DG.Tweening;
using TORLAVAN.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components
{
    public class ScreenRegister : OverlayScreenElement
    {
        [SerializeField]
        private GridLayoutGroup playerCardParent;
        [SerializeField]
        private GameObject playerCardPrefab;
        [SerializeField]
        private Text textStudentsPresent;

        private List<PlayerCard> myCards = new List<PlayerCard>();

        public void Start()
        {
            // Cell height is 87 for up to 30 cards and 57.5 above that, while the width keeps the
            // grid's current value; the size is also stored on TeacherRewardProxy.CardSize.
            if(myCards.Count() <= 30)
            {
                TeacherRewardProxy.instance.CardSize = new Vector2(playerCardParent.cellSize.x, 87);
                playerCardParent.cellSize = TeacherRewardProxy.instance.CardSize;
            }
            else
            {
                TeacherRewardProxy.instance.CardSize = new Vector2(playerCardParent.cellSize.x, 57.5f);
                playerCardParent.cellSize = TeacherRewardProxy.instance.CardSize;
            }
        }

        protected void OnEnable()
        {
            UpdateText();
        }

        public override void OnBecameActive()
        {
            base.OnBecameActive();

            var allStudents = ClassProxy.instance.Classmates.ToList();

            if (!TeacherRewardProxy.instance.RollcallDone)
            {
                TeacherRewardProxy.instance.RegisterStudentsNew(allStudents);
            }

            var ordered = GeneralSettingsProxy.instance.ListFirstNameThenLastName
                ? allStudents.OrderBy(s => s.firstName).ThenBy(s => s.lastName).ToList()
                : allStudents.OrderBy(s => s.lastName).ThenBy(s => s.firstName).ToList();

            myCards.Clear();

            for (int i = 0; i < ordered.Count; i++)
            {
                var classmate = ordered[i];
                var card = Instantiate(playerCardPrefab, playerCardParent.transform, false).GetComponent<PlayerCard>();
                var isRegisted = TeacherRewardProxy.instance.IsRegistered(classmate);
                // Flipped means not registered; the small card layout is used when the class has
                // more than 30 students.
                card.Setup(classmate, PlayerCard.CurrentScreen.Register, !isRegisted, (allStudents.Count > 30) );

                card.onButtonPressedEvent += (PlayerCard p) =>
                {
                    // If Flip ignores the press because an animation is running, IsFlipped is
                    // unchanged and the branch below reapplies the student's current state.
                    p.Flip();

                    if (p.IsFlipped)
                        TeacherRewardProxy.instance.UnregisterStudent(p.Student);
                    else
                        TeacherRewardProxy.instance.RegisterStudent(p.Student);

                    UpdateText();
                };

                myCards.Add(card);
            }

            UpdateText();
        }

        public override void OnBecameInactive()
        {
            base.OnBecameInactive();

            // Destroy cards...
            foreach (PlayerCard card in myCards)
            {
                Destroy(card.gameObject);
            }

            myCards.Clear();
        }

        protected void UpdateText()
        {
            string strPresent = TORLAVAN.Model.Services.LocalisationController.instance.GetString("textStudentsPresent");
            string strOf = TORLAVAN.Model.Services.LocalisationController.instance.GetString("textStudentsPresentOf");

            var present = myCards.Count(c => !c.IsFlipped);

            // Present is the count of unflipped cards, measured against the full classmate count;
            // for example, 30 classmates with 3 flipped cards give the present label, 27, the "of"
            // label and 30.
            textStudentsPresent.text = string.Format("{0}: {1} {2} {3}", strPresent, present, strOf, ClassProxy.instance.Classmates.Length);
        }
    }
}
