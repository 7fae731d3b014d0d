/*
 * Routes this object's AudioSource into one of the AudioProxy mixers on Awake, chosen by the
 * inspector field. It uses the first group in that mixer matching "Master", so AudioProxy's mixers
 * must be ready when this Awake runs.
 */
using UnityEngine;
using UnityEngine.Audio;
using TORLAVAN.Model;

public class UseAudioProxyMixer : MonoBehaviour
{
    public enum TargetMixer
    {
        Ambience,
        Master,
        Music,
        SFX,
        UI
    }

    public TargetMixer targetMixer;
    public AudioSource audioSource;

    protected void Awake()
    {
        // An empty match array would throw on index 0, and so would a null mixer.
        this.audioSource.outputAudioMixerGroup = GetTargetMixer(this.targetMixer).FindMatchingGroups("Master")[0];
    }

    private AudioMixer GetTargetMixer(TargetMixer mixer)
    {
        switch (mixer)
        {
            case TargetMixer.Ambience:
                return AudioProxy.instance.AmbienceMixer;
            case TargetMixer.Master:
                return AudioProxy.instance.MasterMixer;
            case TargetMixer.Music:
                return AudioProxy.instance.MusicMixer;
            case TargetMixer.SFX:
                return AudioProxy.instance.SfxMixer;
            case TargetMixer.UI:
                return AudioProxy.instance.UiMixer;
            // Reached only for values outside the enum, such as a cast integer.
            default:
                return null;
        }
    }

}
