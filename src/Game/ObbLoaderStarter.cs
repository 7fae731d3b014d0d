/*
 * Makes the UI interactable through the web view manager as soon as this component wakes, then
 * immediately replaces the current scene with the splash screen scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game
{
    public class ObbLoaderStarter : MonoBehaviour
    {
        [SerializeField]
        private GameObject backgroundGraphicPrefab;

        protected void Awake()
        {
            WebviewManager.MakeUIInteractable();

            Continue();
        }

        #region private methods

        private void Continue() // private
        {
            SceneManager.LoadScene("SplashScreen");
        }

        #endregion
    }
}
