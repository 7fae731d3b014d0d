using UnityEngine;

public class PlayAudiosourceWithRandomDelay : MonoBehaviour
{
    private AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = base.gameObject.GetComponent<AudioSource>();
        // Starting at a random sample keeps copies of one clip out of sync. The source needs a
        // clip.
        audioSource.timeSamples = Random.Range(0, audioSource.clip.samples);
    }
}
