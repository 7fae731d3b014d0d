/*
 * A box trigger that asks the AmbienceHandler on itself or a parent to crossfade to ambience clip
 * id over time seconds whenever an object tagged PlayerCostume enters. In the editor it draws its
 * BoxCollider as a coloured cube.
 */
using UnityEngine;

public class AmbienceVolume : MonoBehaviour
{
    [SerializeField] private int id;
    [SerializeField] private float time = 2f;

    #region Gizmo Variables
    //gizmo variables
    [SerializeField] private Color gizmoColor = Color.green;

    private BoxCollider trigger;
    /// <summary>
    /// Looks up the BoxCollider on first use and caches it, so repeated gizmo draws skip the
    /// GetComponent call.
    /// </summary>
    private BoxCollider Trigger
    {
        get
        {
            if (trigger == null)
            {
                trigger = GetComponent<BoxCollider>();
            }

            return trigger;
        }
    }
    #endregion

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PlayerCostume"))
        {
            GetComponentInParent<AmbienceHandler>().ChangeAmbience(id, time);
        }
    }

    private void OnDrawGizmos()
    {
        // With the object's matrix, the local center and size follow its position, rotation and
        // scale.
        Gizmos.matrix = transform.localToWorldMatrix; //set the matrix to be local rotation
        Gizmos.color = gizmoColor;
        Gizmos.DrawCube(Trigger.center, Trigger.size);
    }
}
