/*
 * Enables a set of AudioSources while an object tagged PlayerCostume is inside the trigger and
 * disables them after it leaves, without cutting a sound off mid-play. Start stops and disables
 * every source. The trigger callbacks set the target state and raise triggered. Update then
 * applies that state to each source that is not playing, and clears triggered once every source
 * has been handled in the same frame.
 */
using UnityEngine;

public class IdleSoundsTrigger : MonoBehaviour
{
    [SerializeField] private AudioSource[] audioSources;

    private bool sourceEnable;
    private bool triggered;

    private void Start()
    {
        foreach (var item in audioSources)
        {
            if (item.isPlaying)
            {
                item.Stop();
            }

            if (item.enabled)
            {
                item.enabled = false;
            }
        }
    }

    private void Update()
    {
        if (triggered) //if this component is triggered by collider
        {
            // Counts the sources not playing this frame; a source still playing gets switched on a
            // later frame.
            int _Finished = 0;

            foreach (var item in audioSources) //go through all audio sources
            {
                if (!item.isPlaying) //if source has finished playing
                {
                    item.enabled = sourceEnable; //enable/disable the source
                    _Finished++;
                }
            }

            // With three sources of which one still plays, the count is 2, so the flag stays
            // raised for the next frame.
            if (_Finished >= audioSources.Length) //if all sources have finished playing
            {
                triggered = false; //finished
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            triggered = true;
            sourceEnable = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            triggered = true;
            sourceEnable = false;
        }
    }
}
