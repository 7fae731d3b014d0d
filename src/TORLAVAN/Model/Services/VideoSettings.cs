/*
 * Holds one set of display options, applies them through Unity's QualitySettings, Screen and
 * Application, and stores them in PlayerPrefs under fixed keys. Apply and Save are independent:
 * applying does not persist, and saving does not apply. Load rebuilds an instance from the stored
 * keys and throws when the width key is absent, so callers start from LoadDefaults. LoadDefaults
 * uses the largest resolution that matches the screen's aspect ratio. Resolution lists come from
 * Screen.resolutions, filtered by size or by aspect ratio and reduced to one entry per width and
 * height pair.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TORLAVAN.Model.Services
{
    /// <summary>
    /// Store our video settings in a shared place.
    /// </summary>
    public class VideoSettings
    {
        // Static ---------------------------------------------------------------------
        private const string kWidth = "VIDEOSETTINGS_WIDTH";
        private const string kHeight = "VIDEOSETTINGS_HEIGHT";
        private const string kVSync = "VIDEOSETTINGS_VSYNC";
        private const string kFullscreen = "VIDEOSETTINGS_FULLSCREEN";
        private const string kAntiAlias = "VIDEOSETTINGS_ANTIALIAS";
		private const string kLowerFramerate = "VIDEOSETTINGS_LOWERFRAMERATE";
        /// <summary>
        /// Every Save writes 1 here; Load forces fullscreen when it reads 0, which is also what
        /// PlayerPrefs.GetInt returns for a missing key.
        /// </summary>
        private const string kHasBootedBefore = "VIDEOSETTINGS_HAS_BOOTED_BEFORE";

        // Settings -------------------------------------------------------------------
        public readonly int antiAliasing;
        public readonly bool vsyncEnabled;
        public readonly bool fullscreen;
        public readonly int width;
        public readonly int height;
		/// <summary>
		/// Unlike the other settings, this field can be changed after construction, before Apply or
		/// Save.
		/// </summary>
		public bool lowerFramerate;

		public VideoSettings(int width, int height, bool fullscreen, bool vysnc, int antiAliasing, bool lowerFramerate)
        {
            this.width = width;
            this.height = height;
            this.fullscreen = fullscreen;
            vsyncEnabled = vysnc;
            this.antiAliasing = antiAliasing;
			this.lowerFramerate = lowerFramerate;
        }

        /// <summary>
        /// Apply our video settings
        /// 
        /// NOTE: This doesn't save them.
        /// </summary>
        public void Apply()
        {
			// Nested conditional: vsync off gives 0. Vsync on with lowerFramerate gives 2, which
			// waits every second vertical blank, e.g. 30 fps on a 60 Hz display. Vsync on alone
			// gives 1.
			QualitySettings.vSyncCount = vsyncEnabled ? lowerFramerate ? 2 : 1 : 0;
            QualitySettings.antiAliasing = antiAliasing;
            Screen.SetResolution(width, height, fullscreen);
			// Set whatever the vsync choice: 30 when lowerFramerate is on, otherwise 60.
			Application.targetFrameRate = lowerFramerate ? 30 : 60;
        }

        /// <summary>
        /// Save our video settings.
        /// This can be loaded later.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.SetInt(kWidth, width);
            PlayerPrefs.SetInt(kHeight, height);
            // PlayerPrefs has no boolean type, so flags are stored as 1 or 0 and read back by
            // comparing with 1.
            PlayerPrefs.SetInt(kVSync, vsyncEnabled ? 1 : 0);
            PlayerPrefs.SetInt(kFullscreen, fullscreen ? 1 : 0);
            PlayerPrefs.SetInt(kAntiAlias, antiAliasing);
			PlayerPrefs.SetInt(kLowerFramerate, lowerFramerate ? 1 : 0);
            PlayerPrefs.SetInt(kHasBootedBefore, 1);
            // Writes the preferences to storage now instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();
        }

        // =================================================================================================================
        // UTILITY -----------------------------------------------------------------------------------------------------------

        static public VideoSettings LoadDefaults()
        {
            // Defaults are native resolution, fullscreen, vsync on, 4x antialiasing and normal
            // framerate; nothing is saved until Save is called.
            var nativeResolution = GetNativeResolution();

            // First time running, load the default settings
            return new VideoSettings(nativeResolution.width, nativeResolution.height, true, true, 4, false);
        }

        static public VideoSettings Load() {
            // Only the width key is checked; any other key that is missing reads as 0 from GetInt.
            if (PlayerPrefs.HasKey(kWidth))
            {
                // Fullscreen is true if it was saved as 1 or if the booted-before flag reads 0, so
                // old saves without that flag come back fullscreen.
                return new VideoSettings(
                        PlayerPrefs.GetInt(kWidth),
                        PlayerPrefs.GetInt(kHeight),
                        PlayerPrefs.GetInt(kFullscreen) == 1 || PlayerPrefs.GetInt(kHasBootedBefore) == 0,
                        PlayerPrefs.GetInt(kVSync) == 1,
                        PlayerPrefs.GetInt(kAntiAlias),
						PlayerPrefs.GetInt(kLowerFramerate) == 1
                        );
            }
            else
            {
                throw new UnityException("No VideoSettings Found. Try LoadDefaults()");
            }
        }

        static public Resolution[] GetSupportedResolutions(bool isFullScreen)
        {
            // Always returns the aspect-ratio-filtered list, whatever the argument.
            return GetSupportedFullScreenResolutions();
        }

        /// <summary>
        /// Return all the windowed resolutions smaller than the current screen.
        /// </summary>
        /// <returns></returns>
        static private Resolution[] GetSupportedWindowedResolutions()
        {
            // Windowed candidates must be strictly smaller than the current window in both width
            // and height.
            var cr = new Rect(0, 0, Screen.width, Screen.height);
            var supported = new List<Resolution>();
            foreach (var r in Screen.resolutions)
            {
                // Look for non - fullscreen.
                if (r.width < cr.width && r.height < cr.height)
                {
                    // Casting to nullable lets FirstOrDefault return null when no entry with the
                    // same width and height exists yet. Entries that differ only in refresh rate
                    // therefore collapse to the first one seen.
                    if (supported.Cast<Resolution?>().FirstOrDefault(x => x.Value.height == r.height && x.Value.width == r.width) == null)
                    {
                        supported.Add(r);
                    }
                }
            }
            return supported.ToArray();
        }

        /// <summary>
        /// Return all the preferred supported video settings.
        /// 
        /// Only show resolutions matching the aspect ratio of the current screen resolution.
        /// </summary>
        /// <returns></returns>
        static private Resolution[] GetSupportedFullScreenResolutions()
        {
            var resolutions = Screen.resolutions;
            var supported = new List<Resolution>();
            // The desktop resolution's aspect ratio, e.g. 1920x1080 gives about 1.778.
            var supportRatio = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;
            foreach (var r in resolutions)
            {
                // A tolerance of 0.05 keeps near matches: against 16:9, 1366x768 (about 1.779)
                // passes and 1280x1024 (1.25) is dropped.
                if (Mathf.Abs((float)r.width / (float)r.height - supportRatio) <= 0.05f) // Find normal resolutions.
                {
                    if (supported.Cast<Resolution?>().FirstOrDefault(x => x.Value.height == r.height && x.Value.width == r.width) == null)
                    {
                        supported.Add(r);
                    }
                }
            }
			// Sorted by width plus height, ascending, so the last element is the largest
			// resolution.
			return supported.OrderBy(x => x.width + x.height).ToArray();

        }

        static public Resolution GetNativeResolution()
        {
            var resolutions = GetSupportedResolutions(true);
            // If no resolution matched, LastOrDefault returns a default Resolution with zero width
            // and height.
            return resolutions.LastOrDefault();
        }
   }
}
