/*
 * Switches two avatar RectTransforms between two layouts. Start records the right avatar's x, y
 * and scale. AboutClicked puts both avatars back at those recorded values, and LogoutClicked
 * applies fixed values instead. In both layouts the left avatar mirrors the right one across x = 0
 * and keeps its own z, so Start must run before AboutClicked is used.
 */
using UnityEngine;

public class AdjustAvatar : MonoBehaviour
{

    public RectTransform leftAvatar;
    public RectTransform rightAvatar;

    private float rightAvatarXPos;
 
    /// <summary>
    /// Fixed layout used by LogoutClicked: with 2 and -1.85, the right avatar goes to (2, -1.85)
    /// and the left to (-2, -1.85).
    /// </summary>
    private float requiredRighttXvlaue = 2f;

    private float rightAvatarYPos;
    private float requiredRightYVlaue = -1.85f;

    private float actualScale;
    private float requiredScale = 0.004f;
    // Start is called before the first frame update
    void Start()
    {
        rightAvatarXPos = rightAvatar.anchoredPosition.x;
        rightAvatarYPos = rightAvatar.localPosition.y;
        actualScale = rightAvatar.localScale.y;
    }

    public void AboutClicked()
    {
        // Negating the recorded x places the left avatar at the mirror position; a recorded x of
        // 150 puts it at -150.
        leftAvatar.localPosition = new Vector3(-rightAvatarXPos, rightAvatarYPos, leftAvatar.localPosition.z);
        rightAvatar.localPosition = new Vector3(rightAvatarXPos, rightAvatarYPos, rightAvatar.localPosition.z);

        leftAvatar.localScale = new Vector3(actualScale, actualScale, actualScale);
        rightAvatar.localScale = new Vector3(actualScale, actualScale, actualScale);
    }

    public void LogoutClicked()
    {
        leftAvatar.localPosition = new Vector3(-requiredRighttXvlaue, requiredRightYVlaue, leftAvatar.localPosition.z);
        rightAvatar.localPosition = new Vector3(requiredRighttXvlaue, requiredRightYVlaue, rightAvatar.localPosition.z);

        leftAvatar.localScale = new Vector3(requiredScale, requiredScale, requiredScale);
        rightAvatar.localScale = new Vector3(requiredScale, requiredScale, requiredScale);
    }

   
    
}
