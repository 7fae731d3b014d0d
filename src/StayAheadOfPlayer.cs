/*
 * Keeps this object a set distance in front of the player tagged "PlayerCostume". It swings toward
 * the player's new facing at a capped speed instead of snapping. Start needs an object with that
 * tag in the scene.
 */
using UnityEngine;

public class StayAheadOfPlayer : MonoBehaviour
{
    private const string PLAYER_TAG = "PlayerCostume";

    [Tooltip("Determine maximum vector adjustment speed (in m/s). Increasing this will make the camera reposition itself more quickly.")]
    [SerializeField]
    private float maxDelta = 2f;

    [Tooltip("Determine how far ahead of the player the POI should position itself")]
    [SerializeField]
    private float lookAheadDistance = 2f;

    private Transform cameraTarget;
    private Vector3 offset;

    private void Start()
    {
        cameraTarget = GameObject.FindWithTag(PLAYER_TAG).transform;
        // The offset starts as the player's unit forward vector, so it grows toward
        // lookAheadDistance over the first frames.
        offset = cameraTarget.forward;
    }

    private void Update()
    {
        Vector3 idealPosition = cameraTarget.position + (cameraTarget.forward * lookAheadDistance);

        // The offset moves in a straight line by at most maxDelta * deltaTime. At 2 m/s, after a
        // half turn with a 2 m look-ahead, it crosses 4 m through the player in about 2 s.
        offset = Vector3.MoveTowards(offset, (idealPosition - cameraTarget.position), this.maxDelta * Time.deltaTime);

        transform.position = cameraTarget.position + offset;
    }
}
