/*
 * Shows a loading bar that blocks input while enabled. It waits until the loader reports
 * IsActivityLoaded, then fills the bar from 0.61 to 1 along a curve over a random time, fades it
 * out and deactivates itself. The blocker is made in Awake so that OnEnable can use it, and the
 * final deactivation runs OnDisable, which unblocks input.
 */
using System.Collections;
using TORLAVAN.RCF;
using UnityEngine;

namespace TORLAVAN.Student.View {
    public class ViewFakeLoadingBar : MonoBehaviour {
        
        [Header("Components")]
        [SerializeField] private GameObject loadingUiPrefab;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private AnimationCurve fakeProgressCurve;
        [SerializeField] private float minDuration = 2f;
        [SerializeField] private float maxDuration = 4f;
        [SerializeField] private float fadeOutDuration = 1f;
        /// <summary>
        /// The bar starts at this fraction, and the animated fill covers the rest up to 1.
        /// </summary>
        public const float FAKE_START_VALUE = 0.61f;

        private LoadingUI loadingUI;

        private RCFLoader rcfLoader;

        private RCFInputBlocker inputBlocker;
        
        private void Awake() {
            rcfLoader = FindFirstObjectByType<RCFLoader>();
            inputBlocker = new RCFInputBlocker(rcfLoader, this);
        }

        protected void Start() {
            loadingUI = Instantiate(loadingUiPrefab, transform).GetComponent<LoadingUI>();
            // The coroutine is started by its name as a string.
            StartCoroutine("ShowProgressAndFadeOut");
        }
        
        private void OnEnable() {
            inputBlocker.BlockInput();
        }

        private void OnDisable() {
            inputBlocker.UnblockInput();
        }

        private void OnDestroy() {
            inputBlocker.UnblockInput();
        }

        private IEnumerator ShowProgressAndFadeOut() {
            // Picks a float between minDuration and maxDuration, for example somewhere from 2 to 4
            // s with the defaults.
            float duration = Random.Range(minDuration, maxDuration);
            loadingUI.SetProgress(FAKE_START_VALUE);
            
            var startTime = Time.time;
            while (!rcfLoader.IsActivityLoaded) {
                // Logs the time waited about once every 60 frames.
                if (Time.frameCount % 60 == 0) {
                    Debug.Log("Still waiting for rcfloader  time passed: " + (Time.time - startTime).ToString());
                }
                yield return null;
            }

            float timeRemaining = duration;
            var endTime = Time.time + timeRemaining;

            while (timeRemaining > 0) {
                timeRemaining = endTime - Time.time;
                // Fraction of the fill time elapsed: with a 3 s duration and 1.5 s left it is 0.5,
                // and a curve value of 0.5 gives a progress of 0.61 + 0.39 × 0.5 = 0.805.
                float timeComplete = 1 - timeRemaining / duration;
                float easedValue = fakeProgressCurve.Evaluate(timeComplete);
                float progress = Mathf.Lerp(FAKE_START_VALUE, 1f, easedValue);
                loadingUI.SetProgress(progress);
                yield return null;
            }
            
            // Fill before fade
            loadingUI.SetProgress(1);

            duration = fadeOutDuration;
            timeRemaining = duration;
            // Alpha falls linearly from 1 to 0 over fadeOutDuration, clamped so it never leaves
            // that range.
            while (timeRemaining > 0) {
                timeRemaining -= Time.deltaTime;
                
                float easedValue = Mathf.Clamp(timeRemaining / duration, 0, 1);
                canvasGroup.alpha = easedValue;
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
