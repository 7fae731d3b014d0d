/*
 * Once at Start, sets this object's width to its child fitter's width plus 40 (e.g. 200 becomes
 * 240) and keeps its height.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorFullScreenButtonUI : MonoBehaviour 
{
    protected void Start()
    {
        RectTransform myRectTransform = GetComponent<RectTransform>();
        Vector2 newSize = myRectTransform.sizeDelta;

        newSize.x = GetComponentInChildren<ContentSizeFitter>().GetComponent<RectTransform>().rect.width + 40;

        myRectTransform.sizeDelta = newSize;
    }
}
