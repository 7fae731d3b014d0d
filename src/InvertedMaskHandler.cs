/*
 * Adds a large hidden child behind an annotation's RawImage and switches both between masked and
 * normal display. SetInverted(true) swaps in the loaded mask material and shows the background;
 * false restores the original material and hides it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mask object to enable rendering of Transparancy image objects with an individual (unmasked) texture, thus dimming the sides of the image.
/// </summary>
public class InvertedMaskHandler
{
    Material normalAnnotationMat;

    Material invertedAnnotationMat;

    RawImage annotationImage;

    GameObject backgroundObject;

    public InvertedMaskHandler(RectTransform annotationRect, Color maskColor)
    {
        // The object is created with a RectTransform so it can be sized and anchored under the
        // annotation.
        backgroundObject = new GameObject("invertedBackground", new[] {typeof(RectTransform)});

        backgroundObject.transform.SetParent(annotationRect.transform);

        var objTransform = backgroundObject.GetComponent<RectTransform>();
        objTransform.anchorMax = new Vector2(0.5f, 0.5f);
        objTransform.anchorMin = new Vector2(0.5f, 0.5f);
        objTransform.anchoredPosition = Vector2.zero;
        // Centred on the annotation and 5000 units on each side, so it reaches far past the
        // annotation's own bounds.
        objTransform.sizeDelta = new Vector2(5000, 5000);

        var rawImg = backgroundObject.AddComponent<RawImage>();
        rawImg.color = maskColor;
        rawImg.material = Resources.Load("Materials/InvertedMask/CustiMasked") as Material;
        // Not a raycast target, so the background never takes clicks meant for other objects.
        rawImg.raycastTarget = false;

        backgroundObject.transform.SetAsFirstSibling();
        // Starts hidden until SetInverted(true).
        backgroundObject.SetActive(false);


        invertedAnnotationMat = Resources.Load("Materials/InvertedMask/CustiMask") as Material;
        annotationImage = annotationRect.GetComponent<RawImage>();
        // Stores the image's material at construction so SetInverted(false) can put it back; the
        // annotation must already have a RawImage.
        normalAnnotationMat = annotationImage.material;
    }


    public void SetInverted(bool value)
    {
        if (value)
        {
            annotationImage.material = invertedAnnotationMat;
            backgroundObject.SetActive(true);
        }
        else
        {
            annotationImage.material = normalAnnotationMat;
            backgroundObject.SetActive(false);
        }
    }


}
