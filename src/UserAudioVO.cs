using TORLAVAN.Model;
using UnityEngine;

public class UserAudioVO
{
    private const string KEY_AUDIO_MUSIC_VOLUME = "keyAudioMusicVolume";
    private const string KEY_AUDIO_MUSIC_VOLUME_LAST_SELECTED = "keyAudioMusicVolumeLastSelected";
    private const string KEY_AUDIO_SFX_VOLUME = "keyAudioSFXVolume";

    private string _id;
    private AudioProxy _audioProxy;
    private float SFXVolume { get; set; }
    private float MusicVolume { get; set; }
    private int LastSelectedMusicVolume { get; set; }

    public UserAudioVO() { }

    /// <summary>
    /// Creates an instance of UserAudioVO that can be saved for each user.
    /// </summary>
    /// <param name="id">Unique key that is associated with the user.</param>
    public UserAudioVO(string id)
    {
        _id = id;
        // Keys are prefixed with the user id, giving each user separate settings. Defaults when
        // nothing is saved: music 0.7, effects 1, last selected 3.
        MusicVolume = PlayerPrefs.GetFloat(id + KEY_AUDIO_MUSIC_VOLUME, 0.7f);
        SFXVolume = PlayerPrefs.GetFloat(id + KEY_AUDIO_SFX_VOLUME, 1f);
        LastSelectedMusicVolume = PlayerPrefs.GetInt(id + KEY_AUDIO_MUSIC_VOLUME_LAST_SELECTED, 3);
        // No proxy is attached yet, so this call writes nothing.
        SaveMusicSettings();
    }

    /// <summary>
    /// Save the user's music settings to PlayerPrefs.
    /// </summary>
    public void SaveMusicSettings()
    {
        // Nothing is saved until UpdateInstance has attached a proxy.
        if (_audioProxy == null)
        {
            return;
        }

        // Saves the proxy's current values rather than this object's fields, so changes made
        // through the proxy are what get stored.
        PlayerPrefs.SetFloat(_id + KEY_AUDIO_SFX_VOLUME, _audioProxy.SFXVolume);
        PlayerPrefs.SetFloat(_id + KEY_AUDIO_MUSIC_VOLUME, _audioProxy.MusicVolume);
        PlayerPrefs.SetInt(_id + KEY_AUDIO_MUSIC_VOLUME_LAST_SELECTED, _audioProxy.LastSelectedVolume);
    }

    /// <summary>
    /// Updates the AudioProxy instance with the values saved previously in PlayerPrefs (sound options).
    /// </summary>
    /// <param name="audioProxy"></param>
    public void UpdateInstance(AudioProxy audioProxy)
    {
        _audioProxy = audioProxy;
        audioProxy.SFXVolume = SFXVolume;
        audioProxy.MusicVolume = MusicVolume;
        audioProxy.LastSelectedVolume = LastSelectedMusicVolume;
    }
}
