/*
 * Abstract base for overlay screen parts. It holds the owning view and offers empty virtual hooks
 * that subclasses override for creation and for becoming active or inactive.
 */
using UnityEngine;
using TORLAVAN.View;

namespace TORLAVAN.Classroom.View.Components
{
    public abstract class OverlayScreenElement : MonoBehaviour
    {
        public AbstractTORLAVANView View { get; set; }

        public virtual void OnCreate() { }

        public virtual void OnBecameActive() { }

        public virtual void OnBecameInactive() { }
    }
}
