/*
 * Plays the clip of the nearest AudioSource on itself or a parent, at a set pitch, each time an
 * object tagged PlayerCostume enters the trigger.
 */
using UnityEngine;

public class PlayOneShotWhenEnterCollider : MonoBehaviour
{
    [SerializeField] private float pitch = 1f;

    private AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponentInParent<AudioSource>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            // Pitch is set on the shared source, so it stays in effect for anything else that
            // source plays.
            audioSource.pitch = pitch;
            audioSource.PlayOneShot(audioSource.clip);
        }

    }
}
