/*
 * Immutable description of a view transition: target view type, duration, payload, flags and
 * animation type. To<T> builds the same object from a view type argument, limited to AbstractView
 * subclasses. Both default to a 0.75 duration and an Iris transition.
 */
using System;
using UView;

namespace TORLAVAN.Model.Data {
    public sealed class TransitionVO {
        public enum TransitionType {
            Iris,
            IrisIn,
            IrisOut,
            Smoke,
            Swipe
        }
        public readonly object data;
        public readonly Type location;
        public readonly float time;
        public readonly bool force;
        public readonly bool changeLocation;
        public readonly TransitionType type;
        public readonly bool waitForShowComplete;

        public TransitionVO(Type location, float time = 0.75f, object data = null, bool force = false, bool changeLocation = true, TransitionType type = TransitionType.Iris, bool waitForShowComplete = false)
        {
            this.location = location;
            this.time = time;
            this.data = data;
            this.force = force;
            this.changeLocation = changeLocation;
            this.type = type;
            this.waitForShowComplete = waitForShowComplete;
        }

        public static TransitionVO To<T>(float time = 0.75f, object data = null, bool force = false, bool changeLocation = true, TransitionType type = TransitionType.Iris, bool waitForShowComplete = false) where T : UView.AbstractView
        {
            return new TransitionVO (typeof (T), time, data, force, changeLocation, type, waitForShowComplete);
        }
    }
}
