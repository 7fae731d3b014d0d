/*
 * Tracks the screen orientation. Whenever it changes, each configured handler is told to relayout,
 * and then OnOrientationChange is raised.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using System;
using System.Collections;
using UnityEngine;

namespace Product_Student
{
    public class ScreenOrientationChangeDetector: MonoBehaviour
    {
        [SerializeField] private ScreenOrientationChangeHandlerBase[] screenOrientationChangeHandlers;

        private const float ORIENTATION_CHECK_INTERVAL = 0.1f;
        private ScreenOrientation m_currentOrientation;
        public ScreenOrientation CurrentOrientation
        {
            get
            {
                return m_currentOrientation;
            }
            // Setting the same value does nothing. A new value updates the field first, so
            // handlers and listeners read the new orientation.
            private set
            {
                if (m_currentOrientation != value)
                {
                    m_currentOrientation = value;
                    for (int i = 0; i < screenOrientationChangeHandlers.Length; i++)
                    {
                        screenOrientationChangeHandlers[i].ChangeUiWithOrientation(m_currentOrientation);
                    }
                    OnOrientationChange?.Invoke(m_currentOrientation);
                }
            }
        }

        public event Action<ScreenOrientation> OnOrientationChange;

        private void Start()
        {
        }

        /// <summary>
        /// Reads the device orientation and then waits 0.1 seconds of real time per pass, so the
        /// interval ignores Time.timeScale.
        /// </summary>
        private IEnumerator CheckForScreenOrientationChange()
        {
            while (true)
            {
                DeviceOrientation currentDeviceOrientation = Input.deviceOrientation;

                yield return new WaitForSecondsRealtime(ORIENTATION_CHECK_INTERVAL);
            }
        }

    }
}
