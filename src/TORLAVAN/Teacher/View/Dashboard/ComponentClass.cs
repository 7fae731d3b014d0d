/*
 * Fills a class card from a ClassVO. The title and pupil count are always set, then either a red
 * no-subscription notice with placeholder dates, or the stage, dd/MM/yy start and end dates and a
 * localised go-to label.
 */
using TORLAVAN.Core;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentClass : MonoBehaviour
    {
        public ClassVO Class { get; private set; }

        public Button buttonSelect;

        [SerializeField]private Text _textTitle;
        [SerializeField]private Text _textSubTitle;
        [SerializeField]private Text _textDateStart;
        [SerializeField]private Text _textDateEnd;
        [SerializeField]private Text _pupilCount;
        [SerializeField]private GameObject _bottomButtons;
        [SerializeField]private Text _goToClass;

        public void Setup(ClassVO @class)
        {
            Class = @class;
            _textTitle.text = @class.Name;
            _pupilCount.text = @class.Students.Length + " " + LocalisationController.instance.GetString("teacherClassSelectPupils");
            
            // Returns before the USB adjustments below, so cards without subscriptions keep their
            // date and pupil rows visible.
            if (!@class.HasSubscriptions)
            {
                _textSubTitle.text = "<color=red>No subscription found for this class! </color>";
                _textDateStart.text = "...";
                _textDateEnd.text = "...";
                return;
            }

            _textSubTitle.text = @class.FullStage;
            _textDateStart.text = @class.DateStart.ToString("dd/MM/yy");
            _textDateEnd.text = @class.DateEnd.ToString("dd/MM/yy");
            _goToClass.text = LocalisationController.instance.GetString("teacherClassSelectGoToClass");

            // In USB mode the date rows and pupil count are hidden, and the button label uses the
            // go-to-level string instead of go-to-class.
            if (USBManager.IsUSBEnabled)
            {
                _textDateStart.transform.parent.gameObject.SetActive(false);
                _textDateEnd.transform.parent.gameObject.SetActive(false);
                _pupilCount.gameObject.SetActive(false);
                _goToClass.text = LocalisationController.instance.GetString("teacherLevelSelectGoToLevel");
            }
        }
        
        public void DebugMode()
        {
            _textTitle.text = "<color=red>Debug class</color>";
            // Destroys the bottom buttons object rather than hiding it, so it cannot be shown
            // again on this card.
            Destroy(_bottomButtons);
        }
    }
}
