using Turbine.Game;
using UnityEngine;

/// <summary>
/// The monobehavior that begins and ends a game instance in Unity
/// </summary>
public class GameHost : MonoBehaviour
{
    public GameObject GamePrefab; //Prefab containing at least a RoninGame instance.

    private GameObject gameInstance; //Instance within the scene
    private static int count;

    // Use this for initialization
    private void Start()
    {
        // Turns off stack traces for ordinary Log messages only; warnings and errors keep theirs.
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);

        if (GameComponent<GameClient.RoninGame>.Instance == null)
		{
			Instantiate();
		}
		else
		{
			// Destroy is deferred to the end of the frame, so the new game is started on a later
			// call instead of right away.
			Destroy (GameComponent<GameClient.RoninGame>.Instance.gameObject);
			// Project TouchUp - Invokes a delayed game start to stop the current game instance from being
			// destroyed erroneously due to scene loads running async with the plugins Initialize loop
			Invoke ("Instantiate", 0f);
		}
	}

	private void Instantiate()
	{
		// Refuses to start while a GameBase instance still exists, to avoid running two games at
		// once.
		if (GameBase.Instance != null)
		{
            Debug.LogError("ATTEMPTING TO START GAME BUT GAMEBASE.INSTANCE IS NOT NULL");
			return;
		}

        gameInstance = Instantiate (GamePrefab);
        // Format index 0, the prefab name, is not used by the pattern; only the running count
        // appears in the name.
        gameInstance.name = string.Format ("RoninGame #{1}", GamePrefab.name, ++count);
    }
}
