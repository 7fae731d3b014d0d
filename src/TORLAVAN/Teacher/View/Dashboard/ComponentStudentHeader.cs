/*
 * A header for the student view: Setup wires the back button, which raises EventBack with this
 * header only when someone listens, and titles the header with the current subscription's
 * FancyUIName.
 */
using System;
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentStudentHeader : MonoBehaviour
    {
        public event Action<ComponentStudentHeader> EventBack;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private Text title;
        
        public void Setup()
        {
            backButton.onClick.AddListener(HandleBackPressed);
            title.text = SubscriptionProxy.instance.CurrentSubscription.FancyUIName;
        }

        private void HandleBackPressed()
        {
            if (EventBack != null)
            {
                EventBack(this);
            }
        }
    }
}
