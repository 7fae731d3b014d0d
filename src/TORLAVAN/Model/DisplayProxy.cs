using UnityEngine;
using UnityEngine.UI;
using Analytics;
using TORLAVAN.Model.Services;

namespace TORLAVAN.Model {
    public class DisplayProxy : AbstractProxy {

        public static DisplayProxy instance { get { return GetOrCreateProxy<DisplayProxy>(); } }
        public event DisplayProxyEvent EventResolutionChanged = delegate { };

        /// <summary>
        /// Available graphics/video settings
        /// </summary>
        public VideoSettings VideoSettings { get; private set; }

        // The Unity camera in the scene being used as the main screen camera
        private Camera screenCamera;

        // The dimensions of the screen from the last time it was queried
        private Vector2 lastResolution;
        
        // the flag is for fullscreen to collect this data
        private bool wasFullscreen;
        
        // the current display scale
        public float Scale { get { return scale; } }
        
        // the windowed resolution for fullscreen to exit
        private VideoSettings lastWindowedResolution;

        // the scale of the current UI
        private float scale = 1f;

        /// <summary>
        /// The dimensions of the currently available screen that the main camera can draw into
        /// </summary>
        /// <returns>The dimensions of the camera display</returns>
        public Vector2 MainCameraDimensions {
            // Pixel size divided by Scale. For example, a 1920x1080 camera at scale 2 gives
            // 960x540. Scale stays 1 unless changed.
            get { return new Vector2(screenCamera.pixelWidth / Scale, screenCamera.pixelHeight / Scale); }
        }
        
        /// <summary>
        /// The player's main game camera
        /// </summary>
        public Camera ScreenCamera {
            get { return screenCamera; }
        }

        protected void Awake() {
            scale = 1f;
            // Falls back to the first camera when none is tagged MainCamera. With no camera at
            // all, indexing allCameras throws.
            screenCamera = Camera.main == null ? Camera.allCameras[0] : Camera.main;

            VideoSettings = new VideoSettings(Screen.width, Screen.height, Screen.fullScreen, QualitySettings.vSyncCount > 0, QualitySettings.antiAliasing, false);
            // Seeded with the starting size and mode so the first Update does not report a change.
            lastResolution = new Vector2(screenCamera.pixelWidth, screenCamera.pixelHeight);
            wasFullscreen = Screen.fullScreen;

            KeepScreenAwake ();
        }

        public void Start() {
            
            // Toggling the scaler off and on makes spine assets render pixel perfect when MyLibraryScreen is drawn first on
            // app load.
            CanvasScaler scaler = FindFirstObjectByType<CanvasScaler>();
            if (scaler != null) {
                scaler.enabled = false;
                scaler.enabled = true;
            }
        }
        
        /// <summary>
        /// Settings are applied before the event fires, so listeners read the new values.
        /// </summary>
        public void UpdateVideoSettings(VideoSettings settings) {
            VideoSettings = settings;
            VideoSettings.Apply();

            EventResolutionChanged.Invoke(this);
        }

        public void EnterFullscreen () {
            // The current settings are remembered before switching, so ExitFullscreen can return
            // to this window size with the same vsync, antialiasing and framerate options.
            VideoSettings currentResolution = lastWindowedResolution = instance.VideoSettings;
            string temp = "Before : " + currentResolution.width.ToString() + "*" + currentResolution.height.ToString();

            Resolution maxResolution = VideoSettings.GetNativeResolution();
            temp += "Native : " + maxResolution.width.ToString() + "*" + maxResolution.height.ToString();

            VideoSettings newSettings = new VideoSettings(maxResolution.width, maxResolution.height, true, currentResolution.vsyncEnabled, currentResolution.antiAliasing, currentResolution.lowerFramerate);
            UpdateVideoSettings(newSettings);
            // Saved only after being applied, so what is stored matches what is in use.
            newSettings.Save();
            Debug.Log("click full screen : " + temp);
        }

        public void ExitFullscreen () {
            Resolution nativeResolution = VideoSettings.GetNativeResolution();

            // Without an earlier EnterFullscreen, the settings currently in use are the restore
            // target.
            if(lastWindowedResolution == null) {
                lastWindowedResolution = VideoSettings;
            }

            int width = lastWindowedResolution.width;
            int height = lastWindowedResolution.height;

            Debug.Log("get current " + width.ToString() + "*" + height.ToString());

            // If the remembered window is as large as the native screen, the second-to-last
            // supported resolution is used instead. With fewer than two entries the size stays
            // native.
            if (width == nativeResolution.width && height == nativeResolution.height) {
                Resolution[] supportResolutions = VideoSettings.GetSupportedResolutions(false);
                
                if (supportResolutions != null && supportResolutions.Length > 1) {
                    Resolution resolution =  supportResolutions[supportResolutions.Length - 2];
                    width = resolution.width;
                    height = resolution.height;
                }
            }

            VideoSettings newSettings = new VideoSettings(width, height, false, lastWindowedResolution.vsyncEnabled, lastWindowedResolution.antiAliasing, lastWindowedResolution.lowerFramerate);
            UpdateVideoSettings(newSettings);
            newSettings.Save();

            Debug.Log("click exit full screen : " + width.ToString() + "*" + height.ToString());
        }
        
        protected override void Update() {
            base.Update();
            
            // Report if the resolution of the screen changes
            if(screenCamera == null) {
                return;
            }

            Vector2 currentResolution = new Vector2(screenCamera.pixelWidth, screenCamera.pixelHeight);
                
            // "If this is null, Unity playback will cap at 120fps" - so have to check against null as well
            if (currentResolution != lastResolution && screenCamera.targetTexture == null || Screen.fullScreen != wasFullscreen) {
                Debug.Log("Resolution change detected. Previous resolution: " + lastResolution.x + ", " + lastResolution.y + "; New resolution: " + currentResolution.x + ", " + currentResolution.y + "."); 
                AnalyticsTrackerProxy.instance.SendResolutionOnChange (Screen.width + "x" + Screen.height);
                // Both stored values are refreshed before listeners run, so one change is reported
                // once and not again on the next frame.
                wasFullscreen = Screen.fullScreen;
                lastResolution = currentResolution;
                EventResolutionChanged(this);
            }
        }

        private void KeepScreenAwake() {
            // The device never dims or locks while the app runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        public delegate void DisplayProxyEvent(DisplayProxy sender);
    }
}
