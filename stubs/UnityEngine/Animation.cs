// Stand-in for Unity's animation types. No clips or controller graphs exist (they are engine
// content), so nothing moves: Animator keeps its parameters and the state last played, and a
// trigger enters the state of its own name (trigger and state names match in this project);
// every state and clip is blank and zero-length, so it has played through as soon as it is
// entered. Animation keeps its states; no scene gives an AnimationCurve keys, and a curve
// without keys evaluates to 0, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; } = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AnimationEvent
    {
        public float floatParameter { get; set; }
        public string stringParameter { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal bool entered;

        public int shortNameHash { get; internal set; }
        public float length { get { return 0f; } }
        public float normalizedTime { get { return entered ? 1f : 0f; } }

        public bool IsName(string name)
        {
            return entered && Animator.StringToHash(name) == shortNameHash;
        }

        /// <summary>
        /// Tags come from the controller, which is missing: every state is untagged, but blank states play through at
        /// once, so the machine is always back in its resting state, which the project's controllers tag "Idle".
        /// </summary>
        public bool IsTag(string tag)
        {
            return tag == "" || tag == "Idle";
        }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        AnimatorStateInfo state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            int hash = 0;
            foreach (char c in name)
                hash = hash * 31 + c;
            return hash;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(StringToHash(name), out object v) && v is bool b && b; }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }

        public void SetTrigger(int id)
        {
            parameters[id] = true;
            Play(id, 0, 0f);
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), 0, 0f);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            state = new AnimatorStateInfo { shortNameHash = stateNameHash, entered = true };
        }

        public void Update(float deltaTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return state;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return behaviours.OfType<T>().ToArray();
        }

        /// <summary>
        /// With no controller content, a behaviour asked for is made on a blank zero-length state,
        /// which it has entered (and played through) at once.
        /// </summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            T found = behaviours.OfType<T>().FirstOrDefault();
            if (found == null)
                AddBehaviour(found = ScriptableObject.CreateInstance<T>());
            return found;
        }

        /// <summary>The stand-in's own surface (a prefab's controller content, from the Player): a behaviour on a blank state, entered at once.</summary>
        public void AddBehaviour(StateMachineBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            behaviour.OnStateEnter(this, new AnimatorStateInfo { entered = true }, 0);
        }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public float length { get { return clip.length; } }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
    }

    /// <summary>Legacy Animation: a blank clip state per name asked for; the default clip is named after its object.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationClip defaultClip;

        public bool playAutomatically { get; set; } = true;

        public AnimationClip clip
        {
            get { return defaultClip ?? (defaultClip = this[name].clip); }
            set { defaultClip = value; }
        }

        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out AnimationState s))
                    states[name] = s = new AnimationState { clip = new AnimationClip { name = name } };
                return s;
            }
        }

        public AnimationClip GetClip(string name)
        {
            return this[name].clip;
        }

        /// <summary>Clip name -> what the clip does to its object's hierarchy when played (from the Player: clips are engine content).</summary>
        public static readonly Dictionary<string, Action<Animation>> ClipContent = new Dictionary<string, Action<Animation>>();

        public bool Play()
        {
            if (clip != null && ClipContent.TryGetValue(clip.name, out Action<Animation> content))
                content(this);
            return clip != null;
        }

        public void Stop()
        {
            foreach (AnimationState s in states.Values)
                s.enabled = false;
        }

        public void Sample() { }

        public IEnumerator GetEnumerator()
        {
            return states.Values.ToList().GetEnumerator();
        }
    }

    /// <summary>A curve without keys: no scene gives it any.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public float Evaluate(float time)
        {
            return 0f;
        }
    }
}
