// Stand-in for Unity's yield instructions, Coroutine and AsyncOperation, run by Engine's frame loop.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Engine.CoroutineState state;

        internal Coroutine(Engine.CoroutineState state)
        {
            this.state = state;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                    until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until)
                    return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    public enum ThreadPriority { Low = 0, Normal = 2 }

    /// <summary>An operation that finishes on a later frame; whoever runs it sets it done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool done;

        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress here is only 0 before Complete and 1 after it; Unity reports values in between
        /// while the operation runs.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }

        internal void Complete()
        {
            if (done)
                return;
            done = true;
        }
    }
}
