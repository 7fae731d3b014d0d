/*
 * Sets an Animator trigger while a toggle is on and resets it when the toggle turns off, for each
 * toggle and trigger pair listed in the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
    [Serializable]
    public struct ToggleToTrigger
    {
        [SerializeField]
        private Toggle toggle;

        [SerializeField]
        private string triggerParameter;

        public Toggle Toggle
        {
            get
            {
                return toggle;
            }
        }
        public string TriggerParameter
        {
            get
            {
                return triggerParameter;
            }
        }
    }

    public class TriggerAnimationsOnToggle : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private List<ToggleToTrigger> toggleSet;

        private void Start()
        {
            AssignTopToggles();
        }

        private void AssignTopToggles()
        {
            for( int i = 0; i < toggleSet.Count; i++ )
            {
                // t2t is a fresh local on each iteration, so each listener keeps its own pair.
                ToggleToTrigger t2t = toggleSet[i];

                t2t.Toggle.onValueChanged.AddListener( ( bool isOn ) =>
                {
                    OnToggleToggled( t2t, isOn );                
                });

                // Applied once at start so a toggle that is already on fires its trigger without
                // waiting for a change event.
                OnToggleToggled( t2t, t2t.Toggle.isOn );
            }
        }

        private void OnToggleToggled( ToggleToTrigger t2t, bool isOn )
        {
            if( isOn )
            {
                animator.SetTrigger( t2t.TriggerParameter );
            }
            else
            {
                // Resetting clears a trigger that was set but not yet consumed by a transition.
                animator.ResetTrigger( t2t.TriggerParameter );
            }
        }
    }
}
