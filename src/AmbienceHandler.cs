using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Keeps two AudioSources and crossfades between them. isPlayer1 marks which source is currently
/// audible.
/// </summary>
public class AmbienceHandler : MonoBehaviour
{
    [SerializeField] private AudioClip[] ambienceClips;
    [SerializeField] private AudioSource ambiencePlayer1 = null, ambiencePlayer2 = null;
    [SerializeField] private AudioMixerSnapshot[] snapshots;

    private bool isPlayer1 = true;

    private Coroutine crossfade;
    private bool crossfading;

    private void Start()
    {
        //assign and play first ambience clip to player 1
        //disable player 2
        //used when transiting from a level with different ambience
        if (ambiencePlayer1 != null)
        {
            // ambienceClips needs at least one entry, or this throws when player 1 has no clip.
            if (ambiencePlayer1.clip == null)
            {
                //in case player1's ambience clip is not set yet
                ambiencePlayer1.clip = ambienceClips[0];
            }

            if (!ambiencePlayer1.isPlaying)
            {
                ambiencePlayer1.Play();
            }
        }

        if (ambiencePlayer2 != null)
        {
            // Player 2 starts silent, so the first crossfade ramps it up from 0.
            ambiencePlayer2.volume = 0;

            if (ambiencePlayer2.isPlaying)
            {
                ambiencePlayer2.Stop();
            }
        }
    }

    private IEnumerator CrossfadeAmbience(float time)
    {
        // the AudioSource that's currently fading out (going from volume 1 to 0)
        AudioSource fadeOut;

        // the AudioSource that's currently fading in (going from volume 0 to 1)
        AudioSource fadeIn;

        if (isPlayer1)
        {
            fadeOut = ambiencePlayer1;
            fadeIn = ambiencePlayer2;
        }
        else
        {
            fadeOut = ambiencePlayer2;
            fadeIn = ambiencePlayer1;
        }

        //start playing fade in player
        if (!fadeIn.isPlaying)
        {
            fadeIn.Play();
        }

        // Linear ramp. With time 2 and a frame at t = 1, i is 0.5 and both sources are at half
        // volume. time must be above 0, because 0/0 gives NaN.
        for (float t = time; t >= 0; t -= Time.deltaTime)
        {
            // calculate normalized time, will start at 0 and end at 1
            float i = (time - t) / time;

            //fade out one that is playing
            //fade in one that's not playing
            fadeOut.volume = 1f - i;
            fadeIn.volume = i;

            //wait for a frame and continue execution from here
            yield return null;
        }

        // The last frame can stop just short of i = 1, so the volumes are snapped to their end
        // values first. isPlayer1 flips here or in FinishCrossfade.
        fadeOut.volume = 0f;
        fadeIn.volume = 1f;
        crossfading = false;

        if (fadeOut.volume <= 0.03f && fadeIn.volume >= 0.97f) //if fade out is almost 0 and fade in is almost 1
        {
            //swap players
            isPlayer1 = !isPlayer1;

            //stop fade out
            if (fadeOut.isPlaying)
            {
                fadeOut.Stop();
            }

            //make sure fade out is 0 since is not fully faded out
            fadeOut.volume = 0;

            //and make sure fade in is back at 1 for same concern
            fadeIn.volume = 1;

            yield break;
        }
        yield break;
    }

    /// <summary>
    /// Loads the clip into the silent source and fades to it. Nothing happens if a source is
    /// missing, id is out of range, or the clip is already the audible one.
    /// </summary>
    public void ChangeAmbience(int id, float time)
    {
        //safety line
        if (ambiencePlayer1 == null || ambiencePlayer2 == null || id < 0 || id >= ambienceClips.Length)
        {
            return;
        }

        //finish a crossfade that is still running before starting another
        if (crossfading)
        {
            StopCoroutine(crossfade);
            FinishCrossfade();
        }

        //find one that isn't playing and assign the clip
        if (isPlayer1)
        {
            if (ambiencePlayer1.clip == ambienceClips[id])
            {
                return;
            }
            ambiencePlayer2.clip = ambienceClips[id];
        }
        else
        {
            if (ambiencePlayer2.clip == ambienceClips[id])
            {
                return;
            }
            ambiencePlayer1.clip = ambienceClips[id];
        }

        //then crossfade
        crossfading = true;
        crossfade = StartCoroutine(CrossfadeAmbience(time));
    }

    private void FinishCrossfade()
    {
        AudioSource fadeOut = isPlayer1 ? ambiencePlayer1 : ambiencePlayer2;
        AudioSource fadeIn = isPlayer1 ? ambiencePlayer2 : ambiencePlayer1;
        isPlayer1 = !isPlayer1;
        if (fadeOut.isPlaying)
        {
            fadeOut.Stop();
        }
        fadeOut.volume = 0;
        fadeIn.volume = 1;
        crossfading = false;
    }

    /// <summary>
    /// There is no range check here, so id must index snapshots.
    /// </summary>
    public void ChangeSnapshot(int id, float time)
    {
        snapshots[id].TransitionTo(time);
    }
}
