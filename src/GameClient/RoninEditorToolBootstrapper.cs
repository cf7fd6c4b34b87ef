/*
 * Keeps some scene objects inactive and a loading screen visible until the editor tool's bootstrap
 * completes, then reverses both.
 */
using GameClient;
using Turbine.Game;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;



namespace GameClient
{
    public class RoninEditorToolBootstrapper : GameComponent<RoninEditorTool>
	{
        [SerializeField] private GameObject[] m_dependentGameObjects;
        [SerializeField] private GameObject m_loadingScreen;

		protected override void OnStart()
		{
			foreach(GameObject dependentGameObject in m_dependentGameObjects)
			{
				dependentGameObject.SetActive(false);
			}
			
			// The loading screen is optional, and an unassigned reference is skipped.
			if(m_loadingScreen)
			{
				m_loadingScreen.SetActive(true);
			}

			base.Game.RegisterOnBootstrapComplete(OnBootstrapComplete);

			base.OnStart();
		}
		

		private void OnBootstrapComplete()
		{
			foreach(GameObject dependentGameObject in m_dependentGameObjects)
			{
				dependentGameObject.SetActive(true);
			}
			
			if(m_loadingScreen)
			{
				m_loadingScreen.SetActive(false);
			}

			// Unregistering here makes the swap happen only once.
			base.Game.UnregisterOnBoostrapComplete(OnBootstrapComplete);
		}
	}
}
