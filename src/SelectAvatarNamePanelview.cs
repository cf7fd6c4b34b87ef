/*
 * Backs a panel where the player sees an avatar model and enters a name. Each time the panel is
 * shown it selects the default avatar, and each avatar change loads that avatar's prefab under
 * avatarPrefabParent. RenameCommand is enabled only for a non-empty name. Running it sends the
 * name to the player info service, mirrors the result in the local player model, and closes the
 * panel whether or not the request succeeded.
 */
using System;
using Turbine;
using GamePlayerInfoServiceClient;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameClient;
using GameShared;
using Turbine.Logging;
using UnityEngine;
using Turbine.ComponentModel;


    public class SelectAvatarNamePanelview : PanelView
    {
        [SerializeField]
        private Transform avatarPrefabParent;

        private GameObject avatarInstantiated;

        private GameShared.Avatar selectedAvatar;
        public GameShared.Avatar SelectedAvatar
        {
            get
            {
                return selectedAvatar;
            }
            // Every assignment, even of the same avatar, goes on to UpdateAvatarPrefab, which
            // decides whether a new model is needed.
            set
            {
                SetProperty(ref selectedAvatar, value);
                UpdateAvatarPrefab();
            }
        }

        private string playerName;
        public string PlayerName
        {
            get
            {
                return playerName;
            }
            set
            {
                SetProperty(ref playerName, value);
                // Re-evaluates CanRename so the rename control enables or disables as the name is
                // typed.
                RenameCommand.SafeUpdate();
            }
        }

        /// <summary>
        /// Compares the current instance's name with the avatar's prefab name, ignoring case, and
        /// keeps the instance on a match. Otherwise the old instance is destroyed before the asset
        /// is fetched. The new instance appears only when the deferred fetch completes, parented
        /// under avatarPrefabParent with worldPositionStays false.
        /// </summary>
        private void UpdateAvatarPrefab()
        {
            // Skips asset loading while editing outside play mode.
            if ( Application.isEditor && !Application.isPlaying)
            {
                return;
            }

            if (null != avatarInstantiated)
            {
                if (avatarInstantiated.name.Equals(SelectedAvatar.Prefab, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                Destroy(avatarInstantiated);
            }

            AssetBundleUtils.FetchAssetDeferred<GameObject>(SelectedAvatar.Prefab)
                .Then(go => {
                    avatarInstantiated = (GameObject)Instantiate(go, avatarPrefabParent, false);
                 });
        }

        public override void WillShow(){
			base.WillShow();
            // Resets on every show, so a reopened panel starts again from the default avatar.
            SelectedAvatar = StaticDataProvider.Get<AvatarTable>().GetDefaultAvatar();
		}

        private ICommand selectAvatarCommand;
        public ICommand SelectAvatarCommand
        {
            get
            {
                if (selectAvatarCommand == null)
                {
                    selectAvatarCommand = new RelayCommand(arg => SelectAvatar());
                }
                return selectAvatarCommand;
            }
        }

        private void SelectAvatar()
        {
        }

        private ICommand renameCommand;

        public ICommand RenameCommand
        {
            get
            {
                if (renameCommand == null)
                {
                    renameCommand = new PromiseCommand(arg => Rename(), arg => CanRename());
                }
                return renameCommand;
            }
        }

        /// <summary>
        /// After the service call succeeds, the local updates run through the Unity task scheduler;
        /// on failure only an error is logged. Always closes the panel in both cases, so a failed
        /// rename still dismisses it.
        /// </summary>
        IPromise Rename()
        {
            var gamePlayerInfoService = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
            var unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            return gamePlayerInfoService.SetNameDeferred(PlayerName, true, false)
                .Then(unityTaskScheduler, () => {
                    AnalyticEventUtils.Rename(PlayerName, true);
                    // must set player name locally because the network message does not go through right away.
                    ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.name = PlayerName;
                    // One rename token is deducted locally for each successful request.
                    ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.rename_tokens--;
                }).Catch(exc => {
                    Logger.Error("Rename Failed: {0}", exc);
                }).Always(ex => {
				    // close the open UI
				    ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.ClosePanel();
                });
        }

        /// <summary>
        /// Null and empty names are rejected; whitespace-only names pass this check.
        /// </summary>
        bool CanRename()
        {
            if(string.IsNullOrEmpty(PlayerName)){
                return false;
            }
            return true;
        }
		
    }
