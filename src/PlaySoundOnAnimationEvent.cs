/*
 * Plays idle sounds from an AudioGroup when animation events fire, looking each clip up by the
 * event's string parameter. Start keeps the assigned AudioSource or takes one from this object,
 * and adds a 3D source routed to the SFX mixer's first Master group if there is none.
 * PlayIdleSound restarts the clip with its pitch raised by the float parameter,
 * PlayLoopingIdleSound starts playback only when the source is idle, and StopIdleSound stops it.
 */
using TORLAVAN.Model;
using UnityEngine;

public class PlaySoundOnAnimationEvent : MonoBehaviour
{
    [SerializeField]
    private AudioGroup idleSound;

    [SerializeField]
    public AudioSource audioSource;

    private void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetAudioSource();
        }
    }

    #region AnimationEvents
    private void PlayIdleSound(AnimationEvent e)
    {
        // The float parameter is an offset from normal pitch: 0.2 gives a pitch of 1.2.
        audioSource.pitch = 1f + e.floatParameter;
        // An unknown key yields a null clip, so nothing plays; a disabled source is also skipped.
        audioSource.clip = idleSound.GetClip(e.stringParameter);
        if (audioSource.clip != null && audioSource.enabled)
        {
            audioSource.Play();
        }
    }

    private void PlayLoopingIdleSound(AnimationEvent e)
    {
        if (audioSource == null)
            audioSource = GetAudioSource();
        audioSource.clip = idleSound.GetClip(e.stringParameter);
        if (!audioSource.isPlaying && audioSource.clip != null) 
        {
            audioSource.Play();
        }
    }

    private void StopIdleSound(AnimationEvent e)
    {
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }

    #endregion

    /// <summary>
    /// An existing AudioSource is returned as it is; only a newly added one gets the 3D distance
    /// and mixer settings.
    /// </summary>
    private AudioSource GetAudioSource()
    {
        AudioSource object_audSrc = GetComponent<AudioSource>();
        if (object_audSrc == null)
        {
            // Add an audioSource to this gameObject.
            object_audSrc = this.gameObject.AddComponent<AudioSource>();
            object_audSrc.spatialBlend = 1;
            object_audSrc.maxDistance = 50f;
            object_audSrc.minDistance = 10f;
            object_audSrc.outputAudioMixerGroup = AudioProxy.instance.SfxMixer.FindMatchingGroups("Master")[0];

            return object_audSrc;
        }
        return object_audSrc;
    }
}
