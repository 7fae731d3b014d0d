/*
 * Plays up to two layered sounds each time a prop is tapped, listening to
 * PlayAnimationWhenTapped.onPropWasTapped on the same object while enabled. Each assigned
 * AudioGroup has its own lazily added 3D source with linear rolloff and no doppler. Its pitch and
 * volume are randomized around Source1Parameters or Source2Parameters, and its clip is picked from
 * its keys either at random or in sequence. Both sources play after their delays, and the idle
 * sound from PlaySoundOnAnimationEvent can be stopped so the two do not overlap.
 */
using UnityEngine;
using TORLAVAN.Model;
using System.Linq;

/// <summary>
/// The structure for stroing parameters used in each audio source
/// </summary>
[System.Serializable]
public struct AudioParameters
{
    /// <summary>
    /// Volume and pitch are centre values, each variance is the full width of the random range
    /// around its value, and delay is the number of seconds before playing.
    /// </summary>
    public float volume, volumeVariance, pitch, pitchVariance, delay;

    //constructor
    public AudioParameters(float volume, float volumeVariance, float pitch, float pitchVariance, float delay)
    {
        this.volume = volume;
        this.volumeVariance = volumeVariance;
        this.pitch = pitch;
        this.pitchVariance = pitchVariance;
        this.delay = delay;
    }
}

public class PlaySoundWhenTapped : MonoBehaviour
{
    #region Properties
    //declare two slots for AudiGroup scriptable objects
    [SerializeField] private AudioGroup genericSound;
    [SerializeField] private AudioGroup customSound;

    [SerializeField] private string[] genericSoundKeys;
    [SerializeField] private string[] customSoundKeys;

    [SerializeField] private bool stopIdleSound = true;

    [SerializeField] private bool genericRandom = true;
    [SerializeField] private bool customRandom = true;

    /// <summary>
    /// Default (1, 0, 1, 0, 0): full volume, normal pitch, no randomness and no delay.
    /// </summary>
    [SerializeField] private AudioParameters Source1Parameters = new AudioParameters(1, 0, 1, 0, 0);
    [SerializeField] private AudioParameters Source2Parameters = new AudioParameters(1, 0, 1, 0, 0);

    private AudioSource genericSource;
    private AudioSource customSource;

    //holds the current sequential order of clips
    private int currentSeqGeneric;
    /// <summary>
    /// Sequence positions into the key arrays. The generic one is advanced before use and the
    /// custom one after, so the generic sequence begins at the second key and the custom one at the
    /// first.
    /// </summary>
    private int currentSeqCustom;

    #endregion

    #region UnityMethods
    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable stops taps from playing sound while
        // disabled and keeps the handler from being added twice on re-enable.
        base.GetComponent<PlayAnimationWhenTapped>().onPropWasTapped += PlaySound;
    }

    private void OnDisable()
    {
        base.GetComponent<PlayAnimationWhenTapped>().onPropWasTapped -= PlaySound;
    }
    #endregion

    #region PrivateMethods
    //play sound whenever prop is tapped
    private void PlaySound()
    {
        if (genericSound != null)
        {
            if (genericSource == null)
            {
                //add a standalone source once per game object
                genericSource = gameObject.AddComponent<AudioSource>();
                // Uses the first of the SFX mixer groups whose path matches Master.
                genericSource.outputAudioMixerGroup = AudioProxy.instance.SfxMixer.FindMatchingGroups("Master")[0];

                //and only get the parameters from one parameter struct once as well
                genericSource.volume = Source1Parameters.volume;
                genericSource.pitch = Source1Parameters.pitch;
            }

            //apply final parameters based on variance
            genericSource.pitch = (float)(Source1Parameters.pitch - Source1Parameters.pitchVariance * 0.5 + Random.Range(0, Source1Parameters.pitchVariance));
            // The random offset spans 0 to variance, so the result lies within value ± variance/2;
            // pitch 1 with variance 0.2 gives 0.9 to 1.1.
            genericSource.volume = (float)(Source1Parameters.volume - Source1Parameters.volumeVariance * 0.5 + Random.Range(0, Source1Parameters.volumeVariance));


            if (genericRandom)
            {
                //set a random clip
                genericSource.clip = genericSound.GetRandomClip(genericSoundKeys);
            }
            else
            {
                //increment
                currentSeqGeneric++;

                //safety line - loop back to 0
                if (currentSeqGeneric >= genericSoundKeys.Length)
                {
                    // Wraps around: with three keys the order is index 1, 2, 0, 1, and so on.
                    currentSeqGeneric = 0;
                }

                //set current clip
                genericSource.clip = genericSound.GetClip(genericSoundKeys[currentSeqGeneric]);
            }

            //set spatial blend
            genericSource.spatialBlend = 1f;

            //dopplers
            genericSource.rolloffMode = AudioRolloffMode.Linear;
            // A doppler level of 0 keeps the movement of source or listener from shifting the
            // pitch chosen above.
            genericSource.dopplerLevel = 0;

            //play it
            genericSource.PlayDelayed(Source1Parameters.delay);
        }

        //do the same thing as above
        if (customSound != null)
        {
            if (customSource == null)
            {
                customSource = gameObject.AddComponent<AudioSource>();
                customSource.outputAudioMixerGroup = AudioProxy.instance.SfxMixer.FindMatchingGroups("Master")[0];
            }
            customSource.pitch = (float)(Source2Parameters.pitch - Source2Parameters.pitchVariance * 0.5 + Random.Range(0, Source2Parameters.pitchVariance));
            customSource.volume = (float)(Source2Parameters.volume - Source2Parameters.volumeVariance * 0.5 + Random.Range(0, Source2Parameters.volumeVariance));


            if (customRandom)
            {
                customSource.clip = customSound.GetRandomClip(customSoundKeys);
            }
            else
            {
                // Plays the current index, then advances; with three keys the order is 0, 1, 2, 0,
                // and so on.
                if (currentSeqCustom < customSoundKeys.Length)
                {
                    customSource.clip = customSound.GetClip(customSoundKeys[currentSeqCustom]);
                }
                else
                {
                    currentSeqCustom = 0;
                    customSource.clip = customSound.GetClip(customSoundKeys[currentSeqCustom]);
                }

                currentSeqCustom++;

                Debug.Log(currentSeqCustom.ToString() + " " + customSoundKeys.Length.ToString());
            }
            
            customSource.dopplerLevel = 0;
            customSource.spatialBlend = 1;           
            customSource.rolloffMode = AudioRolloffMode.Linear;

            // PlayDelayed restarts this source, so a new tap cuts off the previous custom sound.
            customSource.PlayDelayed(Source2Parameters.delay);
        }

        //try get playsoundOnAnimationEvent and stop idle sound if there is
        if (stopIdleSound)
        {
            PlaySoundOnAnimationEvent playSoundOnAnimationEvent = gameObject.GetComponent<PlaySoundOnAnimationEvent>();
            if (playSoundOnAnimationEvent != null)
            {
                // Stops that component's source directly, which ends both its looping and its
                // one-shot idle sounds.
                playSoundOnAnimationEvent.audioSource.Stop();
            }
        }
    }
    #endregion
}
