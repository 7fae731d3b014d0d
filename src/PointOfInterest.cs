/*
 * Describes a camera focus zone: a sphere of MaxRange around this object, a centre to look at, and
 * a base camera position whose offset from the centre the camera keeps. The weight comes from an
 * inspector curve of how far inside the sphere a query point is, times a multiplier that other
 * components animate. In the editor, gizmos draw the range and the camera line.
 */
using UnityEngine;

public class PointOfInterest : MonoBehaviour
{
    [SerializeField]
    private float maxRange = 10;

    [SerializeField]
    private float weightMultiplier = 1;

    [SerializeField]
    private Transform centre;

    [SerializeField]
    private Transform baseCameraPosition;

    [SerializeField]
    private AnimationCurve weightDistanceCurve;

    [SerializeField]
    private Color gizmoColor = new Color(1, 0, 1, 1);

    [SerializeField]
    private bool showGizmos;

    public float MaxRange
    {
        get
        {
            return this.maxRange;
        }

        set 
        {
            this.maxRange = value;
        }
    }

    /// <summary>
    /// The vector from the centre to the camera position; CalculatePointsOfInterest adds its
    /// weighted average to the look-at point.
    /// </summary>
    public Vector3 Offset
    {
        get
        {
            return baseCameraPosition.position - Centre;
        }
    }

    public Vector3 Centre
    {
        get
        {
            return centre.position;
        }
    }

    public Transform CentreTrans
    {
        get
        {
            return centre;
        }
    }

    public Transform BaseCameraPositionTrans
    {
        get
        {
            return baseCameraPosition;
        }
    }

    public float WeigthMultiplier
    {
        get
        {
            return this.weightMultiplier;
        }
        set
        {
            this.weightMultiplier = value;
        }
    }

    public float GetWeight(float distance)
    {
        // The ratio is 1 at this object's position and 0 at the sphere's edge. For example,
        // MaxRange 10 at distance 2 gives 0.8.
        float percentageAway = (this.MaxRange - distance) / this.MaxRange;
        return this.weightDistanceCurve.Evaluate(percentageAway) * weightMultiplier;
    }

    private void OnDrawGizmos()
    {
        // The shaded sphere appears only in edit mode with showGizmos on; the wire sphere and
        // camera line are drawn regardless.
        if (!Application.isPlaying && showGizmos)
        {
            DrawWeightGizmo(1);
        }

        Gizmos.color = gizmoColor;
        Gizmos.DrawWireSphere(this.transform.position, this.MaxRange);
        Gizmos.DrawLine(baseCameraPosition.position, this.Centre);
    }

    public void DrawWeightGizmo(float weight)
    {
        if(this.transform)
        {
            Color col = gizmoColor;
            // The weight scales the colour's alpha from 0 to 0.8, so a weight of 1 keeps 80
            // percent of it.
            col.a *= Mathf.Lerp(0, 0.8f, weight);
            Gizmos.color = col;
            Gizmos.DrawSphere(this.transform.position, this.MaxRange);
        }
    }
}
