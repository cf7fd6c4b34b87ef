using GameClient;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps a single boot-music player alive across the startup scenes and removes it once a different
/// scene is active.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class ToggleBootMusic : MonoBehaviour {

    /// <summary>
    /// List of Scene names where the BootMusic should continue playing. There are currently 3 scenes that are
    /// always active and some of these things still occur after OnSceneUnloaded
    /// </summary>
    private static readonly string[] KeepPlayingScenes = new string[] { "PreBootstrap", "Bootstrap", "Disconnected" };
    
    /// <summary>
    /// Static, so it is shared by every copy of the object loaded from later scenes.
    /// </summary>
    private static bool isMusicPlaying = false;

    #region Inspector Variables

    public AudioService.AudioType AudioType;

    #endregion

    void Awake()
    {
        if(isMusicPlaying == true)
        {  
            // Nuking the second instance of this object ensures the music only plays once
            Destroy(this.gameObject);
        }
        else
        {
            AudioSource audioSource = GetComponent<AudioSource>();

            // The music plays only when the type is not muted.
            bool muted = AudioService.IsMuted(AudioType);

            if(muted == false)
            {
                audioSource.Play();

                // While muted, the flag stays false and nothing persists, so a later copy will try
                // again.
                isMusicPlaying = true;

                // Subscribing to these events ensures this object doesn't get Destroyed when 
                // scenes are loaded/unloaded.
                // However, a Listener is needed to ensure this object does get Destroyed when 
                // it is no longer in scope.
                DontDestroyOnLoad(this.gameObject);
                SceneManager.sceneUnloaded += this.SceneManager_sceneUnloaded;
            }
        }
    }

    void SceneManager_sceneUnloaded (Scene scene)
    {
        // The check uses the active scene, not the unloaded one, since startup scenes may still be
        // unloading.
        Scene currentScene = SceneManager.GetActiveScene();

        // Check to see if the current scene is one where you don't want
        // the boot music to destory itself.
        if (System.Array.IndexOf<string>(KeepPlayingScenes, currentScene.name) == -1)
        {
            isMusicPlaying = false;
            // Remove the unload listener since we don't want to destroy it
            // each time a scene unloads.
            SceneManager.sceneUnloaded -= this.SceneManager_sceneUnloaded;
            Destroy(this.gameObject);
        }
    }
}
