/*
 * Scales guide elements in proportion to the content area's height, and scales them again whenever
 * that height changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Product_Student;
using UView;
using UnityEngine.UI;

public class ResizeGuideView : MonoBehaviour
{
    [SerializeField]
    float _baseContentHeight = 282;
    [SerializeField]
    Vector2 _baseScale = new Vector2(120, 110);

    [SerializeField]
    RectTransform _contentRect;

    [SerializeField]
    List<RectTransform> _guidePrefabRects = new List<RectTransform>();
 
    float height = -1;

    void Start()
    {
        height = _contentRect.rect.height;
        StartCoroutine(UpdateView());
    }

    IEnumerator UpdateView()
    {
        Canvas.ForceUpdateCanvases();
        // Recorded before the yield, so Update sees a matching height next frame and does not
        // start another pass.
        height = _contentRect.rect.height;
        yield return null;
        // With the 282 base, a 564-unit content height gives ratio 2 and a scale of 240 by 220.
        float ratio = _contentRect.rect.height / _baseContentHeight;
        for (int i = 0; i < _guidePrefabRects.Count; i++)
        {
            _guidePrefabRects[i].localScale = new Vector3(_baseScale.x * ratio, _baseScale.y * ratio, _guidePrefabRects[i].localScale.z);
        }
    }

    void Update()
    {
        if (height != _contentRect.rect.height)
        {
            StartCoroutine(UpdateView());
        }
    }
}
