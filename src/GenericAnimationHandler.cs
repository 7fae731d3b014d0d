/*
 * Plays up to four serialized clips, one per public method, each through a temporary AudioSource.
 * A method with no clip assigned only logs a message. Otherwise Play adds an AudioSource, routes
 * it to the output mixer group, plays it and destroys the component after the clip's length, so
 * repeated calls overlap rather than cutting each other off.
 */
using UnityEngine;
using UnityEngine.Audio;

public class GenericAnimationHandler : MonoBehaviour
{
    [SerializeField] private AudioClip audioEventAClip;
    [SerializeField] private AudioClip audioEventBClip;
    [SerializeField] private AudioClip audioEventCClip;
    [SerializeField] private AudioClip audioEventDClip;
    /// <summary>
    /// Mixer group for every clip played here; when left unassigned, the sources play straight to
    /// the listener without a mixer group.
    /// </summary>
    public AudioMixerGroup output;

    /// <summary>
    /// Overwritten right before each Play, so it only holds the most recent clip.
    /// </summary>
    private AudioClip audioClipHolder;

    void Update()
    {
    }

    #region Public Methods
    public void PlayAudioEventA()
    {
        if (audioEventAClip != null)
        {
            audioClipHolder = audioEventAClip;
            Play(audioClipHolder);
        }
        else
        {
            Debug.Log("PlayAudioEventA is called but no AudioClip has been assigned.");
        }
    }

    public void PlayAudioEventB()
    {
        if (audioEventBClip != null)
        {
            audioClipHolder = audioEventBClip;
            Play(audioClipHolder);
        }
        else
        {
            Debug.Log("PlayAudioEventB is called but no AudioClip has been assigned.");
        }
    }

    public void PlayAudioEventC()
    {
        if (audioEventCClip != null)
        {
            audioClipHolder = audioEventCClip;
            Play(audioClipHolder);
        }
        else
        {
            Debug.Log("PlayAudioEventC is called but no AudioClip has been assigned.");
        }
    }

    public void PlayAudioEventD()
    {
        if (audioEventDClip != null)
        {
            audioClipHolder = audioEventDClip;
            Play(audioClipHolder);
        }
        else
        {
            Debug.Log("PlayAudioEventD is called but no AudioClip has been assigned.");
        }
    }

    /// <summary>
    /// Public, so other code can play any clip through the same output group; the clip must be
    /// non-null because its length sets the destroy delay.
    /// </summary>
    public void Play(AudioClip audioClip)
    {
        //add audio source
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();

        //set the clip
        audioSource.clip = audioClip;

        //set the output to master group
        audioSource.outputAudioMixerGroup = output;

        //play the clip
        audioSource.Play();

        //destroy after it finishes playing
        Object.Destroy(audioSource, audioClip.length);
    }
    #endregion
}
