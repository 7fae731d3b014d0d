/*
 * Opens the address in EndpointProxy.ABOUT_ME in the system browser when the button is clicked;
 * the listener is added in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ViewAboutNavioAndroid : MonoBehaviour
{
  [SerializeField]
  private Button aboutMeExternalButton;


  protected void Awake()
  {
    aboutMeExternalButton.onClick.AddListener(OnAboutMeClicked);
  }
  
  private void OnAboutMeClicked()
  {
    Application.OpenURL(EndpointProxy.ABOUT_ME);
  }
}
