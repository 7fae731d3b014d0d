/*
 * Restarts the AudioSource on the same object from the beginning every time seconds, counting down
 * with frame time. With time 6 the clip restarts about every six seconds, whether or not it has
 * finished.
 */
using UnityEngine;

public class LoopAudioAfterFixedTime : MonoBehaviour
{
    [SerializeField] private float time = 6;

    private float timer;

    private AudioSource audioSource;

    private void Start()
    {
        audioSource = base.gameObject.GetComponent<AudioSource>();
        timer = time;
    }

    void Update()
    {
        if (timer <= 0)
        {
            LoopAudio();
            timer = time;
        }
        timer -= Time.deltaTime;
    }

    private void LoopAudio()
    {
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }
        audioSource.Play();
    }
}
