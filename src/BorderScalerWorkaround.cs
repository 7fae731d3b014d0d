using UnityEngine;

public class BorderScalerWorkaround : MonoBehaviour
{
    [SerializeField]
    private RectTransform[] borderPieces;

    /// <summary>
    /// A 650 pixel high screen gives 0.5; 1300 gives 1.
    /// </summary>
    public static float Multiplier => Screen.height / 1300f;

    /// <summary>
    /// This class exists because a fixed area I drew in 1600*900 shrunk just fine when the scale with screen size function was on, but not when it was off.
    /// Both Android and WebGL get a similar sized area, so no need to be tested on either right now.
    /// </summary>
    public void Start()
    {
        foreach (var piece in borderPieces)
        {
            piece.anchoredPosition = new Vector2(piece.anchoredPosition.x * Multiplier, piece.anchoredPosition.y * Multiplier);
            piece.sizeDelta = new Vector2(piece.sizeDelta.x * Multiplier, piece.sizeDelta.y * Multiplier);
        }
    }
    
}
