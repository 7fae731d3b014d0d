/*
 * A Text that, in play mode, shortens any assigned string wider than its rectangle and ends it
 * with three dots. Width is measured by attaching a temporary ContentSizeFitter and forcing a
 * layout rebuild; afterwards the rectangle's layout values are put back. When the estimated cut is
 * too small, Update retries every frame until a cut succeeds.
 */
using UnityEngine;
using UnityEngine.UI;

public class EllipsisText : Text
{
    const string c_Ellipsis = "...";
    bool m_TryAgain = false;

    public override string text
    {
        get
        {
            return base.text;
        }
        set
        {
            if (Application.isPlaying)
            {
                // Saved because the temporary fitter resizes the rectangle. They are restored
                // before the final text is set.
                var anchoredPosition = this.rectTransform.anchoredPosition;
                var anchorMax = this.rectTransform.anchorMax;
                var anchorMin = this.rectTransform.anchorMin;
                var sizeDelta = this.rectTransform.sizeDelta;

                var newString = value;
                var originalWidth = this.rectTransform.rect.width;

                base.text = newString;

                var sizeFitter = this.rectTransform.gameObject.AddComponent<ContentSizeFitter>();
                sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);

                var actualWidth = this.rectTransform.rect.width;
                if (actualWidth > originalWidth)
                {
                    base.text = newString + c_Ellipsis;
                    UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);
                    var ellipsisWidth = this.rectTransform.rect.width - actualWidth;

                    // The cut point is the share of characters that fits, scaled down to make room
                    // for the dots. Example: originalWidth 100, actualWidth 200, ellipsisWidth 20
                    // and 40 characters give floor(100 / 220 * 40) = 18, which keeps the first 17
                    // characters plus "...".
                    var estimatedIndex = Mathf.FloorToInt(originalWidth / (actualWidth + ellipsisWidth) * newString.Length);
                    // An index of 1 or less would leave nothing to show, so the full string is
                    // kept and Update tries again.
                    if (estimatedIndex <= 1)
                    {
                        m_TryAgain = true;
                    }
                    else
                    {
                        m_TryAgain = false;
                        newString = newString.Substring(0, estimatedIndex - 1).TrimEnd() + c_Ellipsis;
                    }

                    DestroyImmediate(sizeFitter);
                }
                else
                {
                    DestroyImmediate(sizeFitter);
                }
                this.rectTransform.anchoredPosition = anchoredPosition;
                this.rectTransform.anchorMax = anchorMax;
                this.rectTransform.anchorMin = anchorMin;
                this.rectTransform.sizeDelta = sizeDelta;
                base.text = newString;
            }
            else
            {
                base.text = value;
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        text = base.text; // Call the setter above to compute the ellipsis

        if (horizontalOverflow == HorizontalWrapMode.Wrap)
        {
            Debug.LogWarning("EllipsisText will remove HorizontalWrapMode.Wrap settings");
            horizontalOverflow = HorizontalWrapMode.Overflow;
        }
    }

    void Update()
    {
        if (m_TryAgain)
        {
            this.text = base.text;
        }
    }
}
