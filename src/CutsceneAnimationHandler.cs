/*
 * Plays one-shot cutscene audio whenever one of its public methods is called. Each method picks a
 * serialized clip, and three of them choose by the current student's guide. Play then adds a fresh
 * AudioSource for that clip, routes it to the AudioProxy master group, and destroys the source
 * once the clip's length has passed, so calls that overlap play side by side instead of cutting
 * each other off.
 */
using UnityEngine;
using UnityEngine.Audio;
using TORLAVAN;
using TORLAVAN.Model;

public class CutsceneAnimationHandler : MonoBehaviour
{
    [SerializeField] private AudioClip startLevelLongClip;
    [SerializeField] private AudioClip startLevelShortClip;
    [SerializeField] private AudioClip endLevelRightClipA;
    [SerializeField] private AudioClip endLevelLeftClipA;
    [SerializeField] private AudioClip endLevelRightClipB;
    [SerializeField] private AudioClip endLevelLeftClipB;
    [SerializeField] private AudioClip vocalViewMaleClip;
    [SerializeField] private AudioClip vocalViewFemaleClip;
    [SerializeField] private AudioClip vocalFinishedMaleClip;
    [SerializeField] private AudioClip vocalFinishedFemaleClip;
    public AudioClip[] vocalComplimentMaleClip, vocalComplimentFemaleClip;

    /// <summary>
    /// Holds the last clip chosen; each method overwrites it just before Play, so it carries
    /// nothing useful between calls.
    /// </summary>
    private AudioClip audioClipHolder;

    void Update()
    {
    }

    #region Public Methods
    public void StartLevelLong()
    {
        audioClipHolder = startLevelLongClip;
        Play(audioClipHolder);
    }

    public void StartLevelShort()
    {
        audioClipHolder = startLevelShortClip;
        Play(audioClipHolder);
    }

    public void EndLevelRightA()
    {
        audioClipHolder = endLevelRightClipA;
        Play(audioClipHolder);
    }

    public void EndLevelLeftA()
    {
        audioClipHolder = endLevelLeftClipA;
        Play(audioClipHolder);
    }

    public void EndLevelRightB()
    {
        audioClipHolder = endLevelRightClipB;
        Play(audioClipHolder);
    }


    public void EndLevelLeftB()
    {
        audioClipHolder = endLevelLeftClipB;
        Play(audioClipHolder);
    }

    public void VocalView()
    {
        // Only CharacterGuide.Jet selects the male clip; every other guide value falls through to
        // the female clip.
        if (StudentProxy.instance.CurrentStudent.guide == CharacterGuide.Jet)
        {
            audioClipHolder = vocalViewMaleClip;
        }
        else
        {
            audioClipHolder = vocalViewFemaleClip;
        }
        Play(audioClipHolder);
    }

    public void VocalFinished()
    {
        if (StudentProxy.instance.CurrentStudent.guide == CharacterGuide.Jet)
        {
            audioClipHolder = vocalFinishedMaleClip;
        }
        else
        {
            audioClipHolder = vocalFinishedFemaleClip;
        }
        Play(audioClipHolder);
    }

    public void VocalCompliment()
    {
        // Range with int arguments excludes the upper bound, so id is 0 or 1. Only the first two
        // entries of each compliment array are used, and each array needs at least two.
        var id = UnityEngine.Random.Range(0, 2);
        if (StudentProxy.instance.CurrentStudent.guide == CharacterGuide.Jet)
        {
            audioClipHolder = vocalComplimentMaleClip[id];
        }
        else
        {
            audioClipHolder = vocalComplimentFemaleClip[id];
        }
        Play(audioClipHolder);
    }

    /// <summary>
    /// Requires a non-null clip, because its length sets the delay before the added AudioSource is
    /// destroyed.
    /// </summary>
    public void Play(AudioClip audioClip)
    {
        //add audio source
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();

        //set the clip
        audioSource.clip = audioClip;

        // Sends the sound through the shared master mixer group so that group's mixer settings
        // apply to it.
        audioSource.outputAudioMixerGroup = AudioProxy.instance.masterGroup;

        //play the clip
        audioSource.Play();

        //destroy after it finishes playing
        Object.Destroy(audioSource, audioClip.length);
    }
    #endregion
}
