/*
 * Moves a camera look-at point and camera position by blending every PointOfInterest whose range
 * contains the player. Start caches the POI prefab and all POIs in the scene. Each frame, Update
 * weights the in-range POIs by distance and averages their centres to get the look-at point. It
 * adds the weighted average offset to get the camera position, then eases both public properties
 * toward those targets. Runtime POIs for lesson structures are built from the same blend and join
 * the shared list. RemoveRunTimePoi takes them out of the list and destroys their objects.
 */
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Islands;
using UnityEngine;

public class CalculatePointsOfInterest : MonoBehaviour
{
    /// <summary>
    /// Pairs a POI with the weight it was given for one query position.
    /// </summary>
    public struct PointWeight
    {
        public PointOfInterest Point { get; private set; }
        public float Weight { get; private set; }

        public PointWeight(PointOfInterest point, float weight)
        {
            this.Point = point;
            this.Weight = weight;
        }
    }

    [SerializeField]
    private Transform player;

    private GameObject poiPrefab;
    private List<PointOfInterest> points;

    public Vector3 LookAtPosition { get; private set; }
    public Vector3 CameraPosition { get; private set; }



    private void Start()
    {
        poiPrefab = Resources.Load<GameObject>("POI");
        // Only POIs that exist when Start runs are found; later ones join only through
        // GeneratePoiForLessonStructureComponent.
        points = FindObjectsByType<PointOfInterest>(FindObjectsSortMode.None).ToList();
    }

    private void Update()
    {
        Vector3 lookAt;
        Vector3 camPos;
        FindPoints(player.position, out lookAt, out camPos);

        // At 60 fps the factor is about 0.33, so each frame closes a third of the gap. Once
        // deltaTime exceeds 0.05 s the factor passes 1, and Lerp clamps it, so the value snaps to
        // the target.
        LookAtPosition = Vector3.Lerp(LookAtPosition, lookAt, Time.deltaTime * 20);
        CameraPosition = Vector3.Lerp(CameraPosition, camPos, Time.deltaTime * 20);
    }

    private void FindPoints(Vector3 givenPosition, out Vector3 lookAtPos, out Vector3 camPos)
    {
        List<PointWeight> pointWeights = new List<PointWeight>();

        foreach (PointOfInterest potentialPOI in points)
        {
            float distance = (potentialPOI.transform.position - givenPosition).magnitude;

            // The comparison is strict, so a POI exactly MaxRange away is left out.
            if (distance < potentialPOI.MaxRange)
            {
                pointWeights.Add(new PointWeight(potentialPOI, potentialPOI.GetWeight(distance)));
            }
        }
        Vector3 pointCenter = new Vector3();
        Vector3 pointOffset = new Vector3();

        float accumulatedWeights = 0;

        foreach (PointWeight p in pointWeights)
        {
            Vector3 c = p.Point.Centre * p.Weight;
            pointCenter += c;

            Vector3 o = p.Point.Offset * p.Weight;
            pointOffset += o;

            accumulatedWeights += p.Weight;
        }

        // With nothing in range, hold the current look-at and camera positions.
        if (accumulatedWeights == 0f)
        {
            lookAtPos = LookAtPosition;
            camPos = CameraPosition;
            return;
        }

        // Example: weights 1 and 3 on centres at x=0 and x=4 give x = (0 + 12) / 4 = 3.
        Vector3 average = pointCenter / accumulatedWeights;
        Vector3 offsetAverage = pointOffset / accumulatedWeights;

        lookAtPos = average;
        camPos = average + offsetAverage;
    }

    public PointOfInterest GeneratePoiForLessonStructureComponent(LessonStructureComponent structure)
    {
        Vector3 lookAt;
        Vector3 camPos;
        FindPoints(structure.transform.position, out lookAt, out camPos);

        Vector3 cameraTargetDir = lookAt - camPos;
        // Crossing world up with the view direction gives a horizontal sideways vector. Its length
        // is a quarter of the look distance, so 8 m between camera and target gives 2 m.
        Vector3 perpendicularCameraOffset = Vector3.Cross(Vector3.up, cameraTargetDir.normalized).normalized * (cameraTargetDir.magnitude / 4);

        // The PointOfInterest sits on a child. Its parent is the root that gets renamed and moved
        // here and destroyed in RemoveRunTimePoi.
        PointOfInterest newPoi = Instantiate(poiPrefab).GetComponentInChildren<PointOfInterest>();
        newPoi.transform.parent.name = "RunTimePoi";
        newPoi.transform.parent.position = structure.transform.position;
        newPoi.BaseCameraPositionTrans.position = camPos;
        newPoi.CentreTrans.position = structure is LessonNode ? lookAt + perpendicularCameraOffset : lookAt;
        // The huge range keeps this POI in range from anywhere, so it always takes part in the
        // blend.
        newPoi.MaxRange = 1000000;
        points.Add(newPoi);
        return newPoi;
    }

    public void RemoveRunTimePoi(PointOfInterest poi)
    {
        // Only POIs held in the list are destroyed; destroying the parent removes the whole prefab
        // instance.
        if(points.Contains(poi))
        {
            points.Remove(poi);
            Destroy(poi.transform.parent.gameObject);
        }
    }
}
