/*
 * On an orientation change, applies portrait or landscape left and right padding to each
 * horizontal layout group. The listed objects are shown only in the two landscape orientations.
 * LayoutGroupInfo holds one padding pair set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenOrientationChangeActivityButtonUpdater : ScreenOrientationChangeHandlerBase
{
    [SerializeField]
    HorizontalLayoutGroup[] horizontalLayoutGroups;

    [SerializeField]
    GameObject[] objectsToToggleView;

    [SerializeField]
    LayoutGroupInfo layoutGroupLandscapeRef;

    [SerializeField]
    LayoutGroupInfo layoutGroupPortraitRef;

    protected override void HandleOrientationChange(RectTransform referenceRect, ScreenOrientation screenOrientation)
    {
        // Landscape padding is the default, so orientations other than the four listed keep it.
        LayoutGroupInfo targetInfo = layoutGroupLandscapeRef;

        if (Equals(screenOrientation, ScreenOrientation.Portrait) ||
            Equals(screenOrientation, ScreenOrientation.PortraitUpsideDown))
        {
            targetInfo = layoutGroupPortraitRef;
        }
        else if (Equals(screenOrientation, ScreenOrientation.LandscapeLeft) ||
                 Equals(screenOrientation, ScreenOrientation.LandscapeRight))
        {
            targetInfo = layoutGroupLandscapeRef;
        }

        for (int i = 0; i < objectsToToggleView.Length; i++)
        {
            // Any orientation other than LandscapeLeft or LandscapeRight hides these objects, even
            // when it still gets landscape padding.
            objectsToToggleView[i].SetActive(Equals(screenOrientation, ScreenOrientation.LandscapeLeft) ||
                                             Equals(screenOrientation, ScreenOrientation.LandscapeRight));
        }

        for (int i = 0; i < horizontalLayoutGroups.Length; i++)
        {
            targetInfo.UpdateLayoutGroup(horizontalLayoutGroups[i]);
        }
    }
}

//Used to set up the layout groups
[System.Serializable]
public class LayoutGroupInfo
{
    [SerializeField]
    private int leftPadding;

    [SerializeField]
    private int rightPadding;

    public void UpdateLayoutGroup(LayoutGroup layoutGroup)
    {
        // Only left and right padding are replaced; top and bottom keep their values.
        layoutGroup.padding.left = leftPadding;
        layoutGroup.padding.right = rightPadding;
    }
}
