using TORLAVAN.Model;
using UnityEngine;


namespace TORLAVAN.Islands.FantasticFood {
/// <summary>
/// Fantastic Food island; adds water effects on top of the base scene.
/// </summary>
public class FantasticFoodController : IslandSceneController
{
    private WaterEffect[] _water;

    /// <summary>Scene has been added. Do any final setup (trigger intro animations etc).</summary>
    public override void OnSceneStart(bool lessonsComplete)
    {
        _water = FindObjectsByType<WaterEffect>(FindObjectsSortMode.None);
        ToggleEffects(true);
    }

    /// <summary>Scene is going to be removed. Do any clean up here.</summary>
    public override void OnSceneEnd()
    {
        base.OnSceneEnd();
        _water = null;
    }

    /// <summary>
    /// The effect flag is static and shared by all water. When disabling, each water object is
    /// refreshed before the flag flips.
    /// </summary>
    void ToggleEffects(bool enabled)
    {
        //Update water effect if now set to inactive
        if (enabled == false && _water != null) {
            var count = _water.Length;
            for (int i = 0, l = count; i < l; i++) {
                _water[i].UpdateWater();
            }
        }
        WaterEffect.enableEffect = enabled;
    }

}
}
