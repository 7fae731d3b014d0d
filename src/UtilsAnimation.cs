/*
 * Helpers for the legacy Animation component, plus a clip-length lookup for Animator. The play
 * helpers stop everything, sample the chosen state at its starting time so the pose is right at
 * once, then make it the default clip and play it. Pause and Resume share a static table of speeds
 * keyed by state, which lets Resume restore what Pause recorded.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UtilsAnimation
{
    // The speed each state had when paused, so that Resume keeps its direction.
    static readonly Dictionary<AnimationState, float> pausedSpeeds = new Dictionary<AnimationState, float>();

    public static float GetAnimatorClipLength(Animator animator, string stateName)
    {
        // Reads layer 0 only. If the named state is not the one playing, a controller clip with
        // that exact name is looked up; when none matches, the current state's length is returned
        // instead.
        AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(0);
        if (!current.IsName(stateName) && animator.runtimeAnimatorController != null)
        {
            foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            {
                if (clip.name == stateName)
                    return clip.length;
            }
        }
        return current.length;
    }

    public static void SampleAndHold(Animation anim, string clip, float sampleTimeNormalized)
    {
        anim.Stop();
        // Enabling the state at full weight, sampling, then disabling it applies that pose once
        // and leaves it held.
        AnimationState state = anim[clip];
        state.enabled = true;
        state.weight = 1f;
        state.normalizedTime = sampleTimeNormalized;
        anim.Sample();
        state.enabled = false;
    }

    //Returns animation length
    public static float PlayBackwards(Animation anim)
    {
        string clipName = anim.clip.name;
        return PlayBackwards(anim, clipName);
    }

    public static float PlayBackwards(Animation anim, string clipName)
    {
        anim.Stop();
        float clipLen = anim[clipName].length;
        AnimationState state = anim[clipName];
        state.enabled = true;
        state.weight = 1f;
        state.speed = -1f;
        // Starting at the clip's length with speed -1 makes playback run from the last frame back
        // to the first.
        state.time = clipLen;
        anim.Sample();
        state.enabled = false;

        anim.clip = anim.GetClip(clipName);
        anim.Play();

        return anim.clip.length;
    }

    public static float PlayForwards(Animation anim)
    {
        string clipName = anim.clip.name;
        return PlayForwards(anim, clipName);
    }

    //Returns animation length
    public static float PlayForwards(Animation anim, string clipName)
    {
        anim.Stop();
        AnimationState state = anim[clipName];
        state.enabled = true;
        state.weight = 1f;
        state.speed = 1f;
        state.time = 0f;
        anim.Sample();
        state.enabled = false;

        anim.clip = anim.GetClip(clipName);
        anim.Play();

        return anim.clip.length;
    }


    public static void Pause(Animation anim)
    {
        foreach(AnimationState state in anim)
        {
            // A second Pause before Resume records 0 here, and Resume would then restore 0.
            pausedSpeeds[state] = state.speed;
            state.speed = 0f;
        }
    }

    /// <summary>
    /// Gives every state back the speed it had at Pause (1 for one not paused), so one started by
    /// PlayBackwards goes on backwards.
    /// </summary>
    public static void Resume(Animation anim)
    {
        foreach(AnimationState state in anim)
        {
            float speed;
            state.speed = pausedSpeeds.TryGetValue(state, out speed) ? speed : 1f;
            pausedSpeeds.Remove(state);
        }
    }
}
