/*
 * Fades the weight of the child PointOfInterest in and out, so a lesson node gains or loses camera
 * attention smoothly. Awake zeroes the weight and starts rising. Update moves blender by deltaTime
 * toward 1.5 or 0 and maps it through SmoothStep to a multiplier between 0 and 5. onComplete fires
 * once when the rise finishes. Dissapear starts the fall and calls its callback once when blender
 * reaches 0.
 */
using System;
using UnityEngine;

public class LessonNodePoiWeight : MonoBehaviour
{
    public PointOfInterest pointOfInterest { get; private set; }
    private float blender;
    private enum CurrentlyDoing { IsIncreasing, IsMaximum, IsDecreasing, IsMinimum }
    private CurrentlyDoing currentlyDoing;
    private Action<PointOfInterest> onDissapeared;
    public Action onComplete;
    

    public void SnapToFullFocus()
    {
        // 1.5 is the top of the range, so the next Update sets the multiplier to 5. The current
        // state is not changed.
        blender = 1.5f;
    }

    public void RemoveFullFocus()
    {
        blender = 0;
    }

    protected void Awake()
    {
        currentlyDoing = CurrentlyDoing.IsIncreasing;
        pointOfInterest = GetComponentInChildren<PointOfInterest>();
        pointOfInterest.WeigthMultiplier = 0;
    }

    protected void Update()
    {
        if(currentlyDoing == CurrentlyDoing.IsIncreasing)
        {
            if(blender < 1.5f)
            {
                blender += Time.deltaTime;
            }
            else if (onComplete != null)
            {
                onComplete();
                // If onComplete is null the state stays IsIncreasing, so a callback assigned later
                // still fires.
                currentlyDoing = CurrentlyDoing.IsMaximum;
            }
        }
        else if(currentlyDoing == CurrentlyDoing.IsDecreasing)
        {
            if (blender > 0)
            {
                blender -= Time.deltaTime;
            }
            else if(onDissapeared != null)
            {
                onDissapeared(pointOfInterest);
                currentlyDoing = CurrentlyDoing.IsMinimum;
            }
        }


        // SmoothStep clamps its input to 0..1, so full weight 5 is reached at blender 1. The last
        // half second up to 1.5 only delays onComplete. Example: blender 0.5 gives 2.5.
        pointOfInterest.WeigthMultiplier = Mathf.SmoothStep(0, 5, Mathf.Clamp(blender, 0, 1.5f));
    }

    public void Dissapear(Action<PointOfInterest> onDissapeared)
    {
        currentlyDoing = CurrentlyDoing.IsDecreasing;
        this.onDissapeared = onDissapeared;
    }
}
