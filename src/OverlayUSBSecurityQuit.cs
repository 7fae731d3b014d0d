/*
 * Overlay whose only control quits the application; the quit listener is attached when the view
 * starts showing.
 */
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;

public class OverlayUSBSecurityQuit : AbstractTORLAVANView
{
    [SerializeField]
    private Button quitButton;

    protected override void OnShowStart(object data)
    {
        quitButton.onClick.AddListener(OnQuitButtonClicked);
    }

    private void OnQuitButtonClicked()
    {
        Application.Quit();
    }
}
