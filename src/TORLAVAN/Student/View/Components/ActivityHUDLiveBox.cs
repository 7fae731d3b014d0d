/*
 * Shows one life slot as one of two images: the "on" image while the life remains and the "off"
 * image once it is lost; both Awake and Restart put it back to the alive look.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
    public class ActivityHUDLiveBox : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Image _imageOnWhenAlive;
        [SerializeField] private Image _imageOffWhenAlive;

        protected void Awake()
        {
            _imageOnWhenAlive.gameObject.SetActive(true);
            _imageOffWhenAlive.gameObject.SetActive(false);
        }

        public void SetAlive(bool alive)
        {
            _imageOnWhenAlive.gameObject.SetActive(alive);
            _imageOffWhenAlive.gameObject.SetActive(!alive);
        }

        public void Restart()
        {
            Awake();
        }
    }
}
