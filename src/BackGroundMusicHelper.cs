using UnityEngine;

/// <summary>
/// The start scene's background music; the settings view pauses and resumes its AudioSource.
/// </summary>
public class BackGroundMusicHelper : MonoBehaviour
{
    private static BackGroundMusicHelper sInstance;

    void Awake()
    {
        sInstance = this;
    }

    public static BackGroundMusicHelper getInstanceGroundMusicHelper()
    {
        return sInstance;
    }

    public AudioSource getAudioSoucre()
    {
        return GetComponent<AudioSource>();
    }
}
