using Opencoding.CommandHandlerSystem;
using UnityEngine;

public class InitializeUserAudioSetting : MonoBehaviour
{
    /// <summary>Use this for initialization.</summary>
    private void Start()
    {
        // From Start on, every change of active user pushes that user's audio settings into the
        // shared AudioProxy instance.
        TORLAVAN.Model.UserProxy.OnChangingActiveUser += UpdateUserAudioInstance;
    }

    /// <summary>Updates the user audio instance.</summary>
    /// <param name="userAudioVO">The user audio(UserAudioVO).</param>
    private void UpdateUserAudioInstance(UserAudioVO userAudioVO)
    {
        userAudioVO.UpdateInstance(TORLAVAN.Model.AudioProxy.instance);
    }
}
