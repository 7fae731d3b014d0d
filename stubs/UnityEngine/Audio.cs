// Stand-in for Unity's audio: nothing is heard. AudioSource keeps its settings and counts as
// playing from Play until Stop, Pause, or the clip's length has passed on the scaled clock;
// mixers keep their exposed parameters and hand out groups by name.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public enum FFTWindow { BlackmanHarris }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        float offset;
        float oneShotEnd = float.MinValue;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float reverbZoneMix { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed { get { return offset + (Time.time - startedAt) * pitch; } }

        public bool isPlaying
        {
            get
            {
                if (playing && !loop && clip != null && Elapsed >= clip.length)
                {
                    playing = false;
                    offset = 0f;
                }
                return playing || Time.time < oneShotEnd;
            }
        }

        public float time
        {
            get { return isPlaying && playing ? (clip != null && clip.length > 0f ? Elapsed % clip.length : Elapsed) : offset; }
            set
            {
                offset = value;
                startedAt = Time.time;
            }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { time = clip != null ? (float)value / clip.frequency : 0f; }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (clip == null)
                return;
            playing = true;
            startedAt = Time.time + delay;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
                oneShotEnd = Math.Max(oneShotEnd, Time.time + clip.length / Math.Max(pitch, 0.01f));
        }

        public void Stop()
        {
            playing = false;
            offset = 0f;
            oneShotEnd = float.MinValue;
        }

        public void Pause()
        {
            if (isPlaying && playing)
                offset = Math.Max(Elapsed, 0f);
            playing = false;
        }

        /// <summary>Nothing sounds, so the spectrum is silent.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            // Accepts any name and returns true, whereas Unity returns false when the mixer
            // exposes no parameter of that name; GetFloat here finds only values set through this
            // method.
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        /// <summary>The group the path names (its last part), made on first ask.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            // Never empty, unlike Unity, which returns no groups when none match the path.
            string name = subPath.Substring(subPath.LastIndexOf('/') + 1);
            if (!groups.TryGetValue(name, out AudioMixerGroup g))
                groups[name] = g = new AudioMixerGroup { name = name };
            return new[] { g };
        }
    }

    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>
        /// Does nothing, so values set by SetFloat stay, whereas in Unity a transition moves the
        /// mixer to the snapshot's values.
        /// </summary>
        public void TransitionTo(float timeToReach) { }
    }
}
