using Turbine.Logging;
using UnityEngine;

namespace Turbine.Game
{
   /// <summary>
   /// Used to wrap a game in a <see cref="MonoBehaviour"/>, so Unity can control the game lifecycle.
   /// </summary>
   /// <typeparam name="T">The type fo game to create.</typeparam>
   public class GameComponent<T> : MonoBehaviour where T : GameBase, new()
   {
      #region Static Properties

      /// <summary>
      /// Shared per closed generic type, so each distinct T gets its own single instance.
      /// </summary>
      public static GameComponent<T> Instance { get; private set; }

      #endregion

      #region Static Fields

      private static Turbine.Logging.ILogger Log = LogManager.GetLogger<GameComponent<T>>();

      #endregion

      public T Game { get; private set; }

      public void Start()
      {
         Log.Trace("Starting \"{0}\" ({1}).", name, GetType());

         // A duplicate component destroys its whole game object, so put nothing else on that
         // object that should outlive it.
         if (Instance != null)
         {
            Log.Error("A game instance \"{0}\" already exist. The new game instance \"{1}\" will be destroyed.", Instance.name, name);
            Destroy(gameObject);
            return;
         }

         Instance = this;
         // The game survives scene loads, which lets scene dependencies keep using its services.
         DontDestroyOnLoad(gameObject);

         // The game is created in Start rather than Awake, so scripts running in Awake cannot see
         // it yet.
         Game = new T();
         OnStart();
      }

      protected virtual void OnStart()
      {
         Game.Initialize();
      }

      public void OnDestroy()
      {
         // A duplicate destroyed in Start never set Game, so it leaves Instance and the running
         // game untouched.
         if (Game != null)
         {
            Game.Dispose();
            Game = null;

            Instance = null;
         }
      }
   }
}
