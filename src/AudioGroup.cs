using UnityEngine;

/// <summary>
/// ScriptableObject for creating audio group that can be used across multiple scenes.
/// </summary>

[CreateAssetMenu(fileName = "AudioGroup", menuName = "AudioGroup", order = 1)]
public class AudioGroup : ScriptableObject
{
    #region Properties
    [SerializeField] private AudioLookup[] audioLookups;
    #endregion

    #region Public Methods
    //get a random audioclip from a group
    public AudioClip GetRandomClip(string[] keys)
    {
        //init array
        AudioClip[] audioClips = new AudioClip[keys.Length];

        // Each key has an equal chance. A key with no match leaves a null slot, so the result can
        // be null. keys must not be empty.
        for (int i = 0; i < keys.Length; i++)
        {
            string key = keys[i];

            foreach (var item in audioLookups)
            {
                // With duplicate keys, the last match wins here, while GetClip returns the first.
                if (key == item.key)
                {
                    audioClips[i] = item.audioClip;
                }
            }
        }
        return audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
    }

    //get a single audioclip
    public AudioClip GetClip(string key)
    {
        // Returns null for a missing table or an unknown key.
        if (audioLookups == null)
        {
            return null;
        }

        foreach (var item in audioLookups)
        {
            if (item.key == key)
            {
                return item.audioClip;
            }
        }
        return null;
    }
    #endregion
}

[System.Serializable]
public class AudioLookup
{
    public string key;
    public AudioClip audioClip;
}
