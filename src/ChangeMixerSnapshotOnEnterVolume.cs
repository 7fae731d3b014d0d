/*
 * Switches the audio mixer snapshot through the parent AmbienceHandler. A PlayerCostume-tagged
 * collider entering transitions to snapshot enterID and leaving transitions to exitID, both over
 * transitionTime seconds. The ids index the handler's snapshot array and are not range-checked
 * here.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ChangeMixerSnapshotOnEnterVolume : MonoBehaviour
{
    [SerializeField] private int enterID;
    [SerializeField] private int exitID = 1;
    [SerializeField] private float transitionTime = 2f;

    private AmbienceHandler ambienceHandler;

    private void Start()
    {
        ambienceHandler = GetComponentInParent<AmbienceHandler>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            ambienceHandler.ChangeSnapshot(enterID, transitionTime);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            ambienceHandler.ChangeSnapshot(exitID, transitionTime);
        }
    }
}
