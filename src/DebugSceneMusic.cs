/*
 * Holds an AudioSource field that is never assigned, and Start does nothing.
 */
using UnityEngine;

public class DebugSceneMusic : MonoBehaviour
{
    private AudioSource audioSource;

    private void Start()
    {
    }
}
