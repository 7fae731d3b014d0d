/*
 * A confirmation popup for deleting content: Initialize shows the size formatted by UtilsString.
 * The delete button raises OnDeleteContentPressed before destroying the popup, while a background
 * click destroys it without raising anything.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class DeletePopup : MonoBehaviour
    {
        /// <summary>
        /// Starts as a no-op so raising it needs no null check.
        /// </summary>
        public event Action OnDeleteContentPressed = () => { };

        [SerializeField]
        private Button deleteButton;

        [SerializeField]
        private Button backgroundButton;

        [SerializeField]
        private Text sizeText;

        public void Initialize(long size)
        {
            int unused = 0;
            string sizeString = UtilsString.FormatSizeString(size, out unused, true);
            sizeText.text = $"({sizeString})";

            deleteButton.onClick.AddListener( () =>
            {
                OnDeleteContentPressed();
                Destroy(gameObject);
            });

            backgroundButton.onClick.AddListener(() =>
            {
                Destroy(gameObject);
            });
        }
    }
}
