/*
 * Holds debug switches: the two unlock-all flags persist in PlayerPrefs as ints, while the intro
 * and outro flags live only in memory for the current run.
 */
using UnityEngine;
namespace TORLAVAN.Model {
    public static class DebugProxy {

        private const string KEY_DEBUG_UNLOCKALL_ACTIVITIES = "keyDebugUnlockAllActivities";
        private const string KEY_DEBUG_UNLOCKALL_ITEMS = "keyDebugUnlockAllItems";
        
        /// <summary>
        /// A missing key reads as false, and only the stored value 1 counts as on.
        /// </summary>
        public static bool IsDebugUnlockAllActivities {
            get {
                return PlayerPrefs.HasKey(KEY_DEBUG_UNLOCKALL_ACTIVITIES) && PlayerPrefs.GetInt(KEY_DEBUG_UNLOCKALL_ACTIVITIES) == 1;
            }
        }
        
        public static bool IsDebugUnlockAllItems {
            get {
                return PlayerPrefs.HasKey(KEY_DEBUG_UNLOCKALL_ITEMS) && PlayerPrefs.GetInt(KEY_DEBUG_UNLOCKALL_ITEMS) == 1;
            }
        }
        
        public static bool IsDebugShowIntro {
            get;
            set;
        }

        public static bool IsDebugShowOutro {
            get;
            set;
        }

        /// <summary>
        /// Turns both stored flags off and saves; the in-memory intro and outro flags are left as
        /// they are.
        /// </summary>
        public static void Reset() {
            PlayerPrefs.SetInt(KEY_DEBUG_UNLOCKALL_ACTIVITIES, 0);
            PlayerPrefs.SetInt(KEY_DEBUG_UNLOCKALL_ITEMS, 0);
            PlayerPrefs.Save();
        }
        
        public static void ToggleUnlockActivities(bool unlock) {
            PlayerPrefs.SetInt(KEY_DEBUG_UNLOCKALL_ACTIVITIES, unlock ? 1 : 0);
            PlayerPrefs.Save();
        }
        
        public static void ToggleUnlockItems(bool unlock) {
            PlayerPrefs.SetInt(KEY_DEBUG_UNLOCKALL_ITEMS, unlock ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
