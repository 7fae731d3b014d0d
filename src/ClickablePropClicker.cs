/*
 * Reports whether the pointer is over a prop on the "ClickableProps" layer and plays that prop's
 * tap animation on the press frame. UpdateProps returns false until AssignCamera supplies a
 * camera, and while any popup is open.
 */
using UnityEngine;
using TORLAVAN.Model;

public class ClickablePropClicker : MonoBehaviour
{
    private const float MAX_RAYCAST_DIST = 100;

    private Camera mainCamera;

    private LayerMask targetLayer;

    public void AssignCamera(Camera camera)
    {
        this.mainCamera = camera;
    }

    private void Awake()
    {
        this.targetLayer = LayerMask.GetMask("ClickableProps");
    }

    public bool UpdateProps()
    {
        if(this.mainCamera == null)
        {
            return false;
        }

        if (InputBlockerProxy.instance.HasActivePopups == true)
        {
            return false;
        }

        // Held, pressed and released frames all count, so the whole press is claimed for the prop,
        // but Tap fires only on the press-down frame.
        return (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0)) && CheckForClickableProps();
    }

    private bool CheckForClickableProps()
    {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit raycastHit;
        // Only colliders on the cached layer mask within 100 units are hit.
        if (Physics.Raycast(ray, out raycastHit, MAX_RAYCAST_DIST, targetLayer))
        {
            // Searches upward, so the collider can sit on any child of the object that carries
            // PlayAnimationWhenTapped.
            PlayAnimationWhenTapped playAnimationWhenTapped = raycastHit.collider.gameObject.GetComponentInParent<PlayAnimationWhenTapped>();
            if (playAnimationWhenTapped)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    playAnimationWhenTapped.Tap();
                }

                return true;
            }
        }
        return false;

    }

}
