using TORLAVAN.UMA;
using UnityEngine;

public class UMATypeGameObjectDisabler : MonoBehaviour
{
    #region Unity Inspector Lookup
    /// <summary>
    /// Game objects to hide for the monster UMA type.
    /// </summary>
    [SerializeField] private GameObject[] MonsterGameObjects = null;
    #endregion

    /// <summary>
    /// Disable the monster game objects when the UMA type is Monster
    /// </summary>
    /// <param name="umaType"></param>
    public void Switch(UMAType umaType)
    {
        // Only Monster does anything. Other types leave the objects as they are, so this never
        // re-enables them.
        switch (umaType)
        {
            case UMAType.Monster:
                foreach (var g in MonsterGameObjects)
                {
                    g.SetActive(false);
                }
                break;
        }
    }
}
