/*
 * Shows the current student's name, avatar and craft-point count on a button that opens a profile
 * overlay. Setup must run first to cache rectTransform and wire the click. UpdateProfile reads
 * StudentProxy for the name and image and routes the count through SetCraftPoints. The CraftPoints
 * setter keeps the count text in step with the stored value.
 */
using TORLAVAN.Model;
using TORLAVAN.Student.Model;

using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
  public class ProfileBadge : MonoBehaviour
  {
    private readonly int PULSE_HASH = Animator.StringToHash( "pulse" );

    const float kMinBadgeSize = 183;

    [Header( "Components" )]
    [SerializeField] Text _textUsername;
    [SerializeField] Text _textCount;
    [SerializeField] Image _imageAvatar;
    [SerializeField] Button _button;

    public Button button { get { return _button; } }

    public RectTransform rectTransform { get; private set; }
    
    [SerializeField]
    private Animator craftPointsAnimator;

    private int craftPoints;
    public int CraftPoints 
    {
      get 
      {
        return craftPoints;
      }
      private set
      {
        craftPoints = value;
        _textCount.text = craftPoints.ToString();
      }
    }

    public void Setup()
    {
      rectTransform = GetComponent<RectTransform>();
      _button.onClick.AddListener( HandleButtonPressedEvent );
    }

    public void SetCraftPoints(int newValue, bool animateCraftpoints = false)
    {
      // The check runs before the assignment, so the pulse fires only when animation is requested
      // and the value really changes: 40 to 45 pulses, 45 to 45 does not.
      if (animateCraftpoints && CraftPoints != newValue)   
      {
        craftPointsAnimator.SetTrigger(PULSE_HASH);
      }
      CraftPoints = newValue;
    }

    public void UpdateProfile(int craftPoints, bool animateCraftpoints = false)
    {
      _textCount.text = craftPoints.ToString();
      _textUsername.text = StudentProxy.instance.CurrentStudent.firstName;
      _imageAvatar.sprite = StudentProxy.instance.CurrentStudent.ProfileImage;

      if ( UserProxy.instance.IsTeacherAsStudent )
      {
        // For a teacher viewing as a student, the Image on the avatar's parent is disabled, and
        // nothing here re-enables it.
        _imageAvatar.transform.parent.GetComponent<Image>().enabled = false;
      }

      SetCraftPoints(craftPoints, animateCraftpoints);
    }

    private void HandleButtonPressedEvent()
    {
      // Test students get the teacher settings overlay instead of the profile overlay.
      if ( StudentProxy.instance.CurrentStudent.IsTestStudent )
      {
        StudentModuleProxy.instance.viewController.OpenOverlay<OverlayStudentTeacherSettings>();
      }
      else
      {
        StudentModuleProxy.instance.viewController.OpenOverlay<OverlayProfile>();
      }
    }
  }
}
