using UnityEngine;

/// <summary>
/// Sources loop while the player is inside. On exit, looping is cleared so each source finishes its
/// current pass and then stops.
/// </summary>
public class LoopAudioWhileInVolume : MonoBehaviour
{
    [SerializeField] private AudioSource[] audioSources;

    private void Start()
    {
        foreach (var item in audioSources)
        {
            item.Stop(); //stop all in case the audiosource has started playing
            item.loop = false; //and make sure it's set to false
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            foreach (var item in audioSources)
            {
                // Play restarts from the start even if a pass is still running.
                item.Play();
                item.loop = true; //and then set to true before entering volume without waiting for full cycle to play
            }
   
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            foreach (var item in audioSources)
            {
                // Not stopped here, so leaving never cuts a sound mid-clip.
                item.loop = false;
            }
        }
    }
}
