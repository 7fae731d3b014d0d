/*
 * Shows a guide character, rendered by its own camera into a 256x256 render texture that a
 * RawImage displays, and slides it up into view and back down. Setup must run first: it picks the
 * character recipe and wires the texture, and the first Show then loads that recipe into the
 * character controller. Show and Hide tween the local position between the spot captured on the
 * first Show and a point at y = -170, and OnDestroy frees the texture.
 */
using DG.Tweening;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.UMA;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
    public class GuideCutaway : MonoBehaviour
    {
        [SerializeField] private RawImage _imageCharacterTexture;
        [SerializeField] private UMACharacterController _character;
        [SerializeField] private Camera _characterCamera;

        private Vector3 _startPos;
        private bool _hasShown;
        private UMACharacterRecipe _recipe;
        private RenderTexture _renderTexture;

        public UMACharacterController character { get { return _character; } }


        #region SETUP_TEARDOWN
        public void Setup(ActivitySetVO activity)
        {
            string recipePath = "";

            if (UserProxy.instance.IsTeacher)
            {
                // For teachers, one of two fixed recipes is picked at random with roughly even
                // odds; values above 0.5 pick the first.
                float smallestValueRange = Random.Range(0.0f, 1.0f);

                if (smallestValueRange > 0.5f)
                {
                    recipePath = "UMA/Recipes/RecipeJetHelloFriends";
                }
                else
                {
                    recipePath = "UMA/Recipes/RecipeMaiseHelloFriends";
                }
            }
            else
            {
                recipePath = UMADefsGuides.GetRecipeNameForGuide(StudentProxy.instance.guide, ItemProxy.instance.CurrentGuideType);
            }

            // Resources.Load returns null when nothing of that type is at the path, and Show then
            // skips loading the character.
            _recipe = Resources.Load<UMACharacterRecipe>(recipePath);

            Debug.Log("SupportRenderTextureFromat   " + RenderTextureFormat.ARGB32.ToString() + " : " + SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32));

            // A 16-bit depth buffer is included; the texture is owned here and released in
            // OnDestroy after the camera has been detached from it.
            _renderTexture = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
            _renderTexture.Create();
            _characterCamera.targetTexture = _renderTexture;
            _imageCharacterTexture.texture = _renderTexture;
        }

        protected void OnDestroy()
        {
            if (_renderTexture != null)
            {
                _characterCamera.targetTexture = null;
                _renderTexture.DiscardContents();
                _renderTexture.Release();
                _renderTexture = null;
            }
        }
        #endregion

        #region SHOW_HIDE
        public void Show(float time)
        {
            if (!_hasShown)
            {
                _hasShown = true;

                // The resting position is captured only on the first Show, so later shows and
                // hides move relative to that spot even if the object has moved since.
                _startPos = transform.localPosition;

                // Loading errors are caught so the slide-in below still plays.
                try
                {
                    //Sometimes times out.
                    if (_recipe != null)
                        character.LoadCharacter(_recipe, true);
                }
                catch
                {

                }
            }


            Vector3 startPosition = _startPos;
            // Show always starts from y = -170, so calling it while already visible replays the
            // slide-in.
            startPosition.y = -170;
            transform.localPosition = startPosition;

            // Killing earlier tweens on the transform keeps an unfinished Show or Hide from
            // fighting the new move; false makes them stop where they are instead of jumping to
            // their end.
            DOTween.Kill(transform, false);
            transform.DOLocalMove(_startPos, time).SetEase(Ease.OutBack);
        }

        public void Hide(float time)
        {
            Vector3 endPos = _startPos;
            endPos.y = -170;

            DOTween.Kill(transform, false);
            transform.DOLocalMove(endPos, time).SetEase(Ease.InBack);
        }
        #endregion
    }
}
