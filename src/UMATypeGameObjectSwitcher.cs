using TORLAVAN.UMA;
using UnityEngine;

/// <summary>
/// Switch UMA game object class
/// </summary>
public class UMATypeGameObjectSwitcher : MonoBehaviour
{

    #region Unity Inspector Lookup

    /// <summary>
    /// UMA root game object
    /// </summary>
    [SerializeField]
    private GameObject DefaultRoot = null;
    /// <summary>
    /// Monster root game object
    /// </summary>
    [SerializeField]
    private GameObject MonsterRoot = null;

    #endregion
    /// <summary>
    /// Switch to GameObject based off of the UMA Type:
    /// hide both roots, then show the default root or the
    /// monster root depending on the type
    /// </summary>
    /// <param name="umaType"></param>
    public void Switch(UMAType umaType)
    {
        // Both roots are disabled first so at most one is active. A type not listed below leaves
        // both hidden.
        DefaultRoot.SetActive(false);
        MonsterRoot.SetActive(false);

        switch (umaType)
        {
            // The two young-adult types share the default root with Default.
            case UMAType.Default:
            case UMAType.YoungAdultLevel3n4:
            case UMAType.YoungAdultLevel5n6:
                DefaultRoot.SetActive(true);
                break;
            case UMAType.Monster:
                MonsterRoot.SetActive(true);
                break;
        }
    }
}
