/*
 * A leaderboard row for one student. It holds the student's name, plays, badges, and positive,
 * negative and total points as properties, plus serialized references to the text and image
 * elements used to display them. The property setters are private, so only this class can change
 * the values.
 */
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model.Data;

namespace TORLAVAN.Classroom.View.Components
{
    public class PlayerRow : MonoBehaviour
    {
        public string studentName { get; private set; }
        public int activityPlays { get; private set; }
        public int activityBadges { get; private set; }
        public int positivePoints { get; private set; }
        public int negativePoints { get; private set; }
        public int totalPoints { get; private set; }

        /// <summary>
        /// HeaderAttribute groups the serialized fields below under a "Components" heading in the
        /// Inspector.
        /// </summary>
        [HeaderAttribute("Components")]
        [SerializeField]
        private Text _textName = null;

        [SerializeField]
        private Text _textNumber = null;

        [SerializeField]
        private Text _textMedals = null;

        [SerializeField]
        private Text _textPlays = null;

        [SerializeField]
        private Text _textPositivePoints = null;

        [SerializeField]
        private Text _textNegativePoints = null;

        [SerializeField]
        private Text _textTotalPoints = null;

        [SerializeField]
        private Image _imagePositivePoints = null;

        [SerializeField]
        private Image _imageNegativePoints = null;

        [SerializeField]
        private Image _imageTotalPoints = null;

        [SerializeField]
        private Image _imageBg = null;

        [SerializeField]
        private Image _imageAvatar = null;
    }
}
