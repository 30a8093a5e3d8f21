using UnityEngine;

/// <summary>
/// Plays the looping music. One copy survives scene loads, so the music goes on between scenes; a
/// copy created when a scene is loaded again destroys itself in Awake.
/// </summary>
public class SoundManager : MonoBehaviour {

    public static SoundManager instance;
    public AudioSource music;

    private void Awake()
    {
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            music.Play();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
