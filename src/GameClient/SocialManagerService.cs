/*
 * Builds the list of social plugins for the running platform and merges each plugin's bind state
 * into one combined BindableAccountState. InitializeDeferred must run first, because it creates
 * Plugins. It subscribes this service to each plugin's bind-status change, and every change
 * re-folds all plugins from Unbound. Each fold also refreshes a colored rich-text status label and
 * a sprite name for display. The two recovery commands forward to the matching command on the
 * plugin passed as their argument.
 */
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.GameCenter;
using Turbine.Mgp.Accounts.GooglePlay;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Owns the social plugins for this platform and combines their bind states into one status for
    /// display.
    /// </summary>
    [Service]
    public class SocialManagerService : NotificationObject
    {
        /// <summary>
        /// Both commands are created lazily on first read of their property and then reused.
        /// </summary>
        protected ICommand accountRecoverConfirmCommand;
        protected ICommand accountRecoverWithoutLoginCommand;

        private NotifyList<AbstractSocialPlugin> plugins;
        public NotifyList<AbstractSocialPlugin> Plugins
        {
            get { return plugins; }
            set { SetProperty(ref plugins, value); }
        }

        private BindableAccountState boundState;
        public BindableAccountState BoundState
        {
            get { return boundState; }
            private set { SetProperty(ref boundState, value); }
        }

        private string boundStatusString = string.Empty;
        public string BoundStatusString
        {
            get { return boundStatusString; }
            protected set { SetProperty(ref boundStatusString, value); }
        }

        private string boundStatusSpriteName = string.Empty;
        public string BoundStatusSpriteName
        {
            get { return boundStatusSpriteName; }
            protected set { SetProperty(ref boundStatusSpriteName, value); }
        }

        /// <summary>
        /// Looked up through the service provider on every access rather than cached here.
        /// </summary>
        public static SocialManagerService Current
        {
            get{ return ServiceProvider.Current.GetRequiredService<SocialManagerService>(); }
        }
#region SocialManager

        public ICommand AccountRecoverConfirmCommand
        {
            get
            {
                if(accountRecoverConfirmCommand == null)
                {
                    // Forwards to the plugin passed as the argument; a non-plugin argument yields
                    // null and a NullReferenceException.
                    accountRecoverConfirmCommand = new RelayCommand(arg => 
                        {
                            (arg as AbstractSocialPlugin).AccountRecoverConfirmCommand.Execute(arg);                        
                        },
                        arg => {
                            // Enablement comes from the plugin's own command, so the button state
                            // follows whichever plugin is passed in.
                            return (arg as AbstractSocialPlugin).AccountRecoverConfirmCommand.CanExecute(arg);
                        });
                }
                
                return accountRecoverConfirmCommand;
            }
        }

        public ICommand AccountRecoverWithoutLoginCommand
        {
            get
            {
                if(accountRecoverWithoutLoginCommand == null)
                {
                    // Same forwarding pattern as the confirm command; a non-plugin argument fails
                    // the same way in both Execute and CanExecute.
                    accountRecoverWithoutLoginCommand = new RelayCommand(arg => 
                        {
                            (arg as AbstractSocialPlugin).AccountRecoverWithoutLoginCommand.Execute(arg);                        
                        },
                        arg =>{
                            return (arg as AbstractSocialPlugin).AccountRecoverWithoutLoginCommand.CanExecute(arg);
                        });
                }
                
                return accountRecoverWithoutLoginCommand;
            }
        }

#endregion

        public IPromise InitializeDeferred()
        {
            // Facebook is always added; the other plugins depend on the runtime platform.
            Plugins = new NotifyList<AbstractSocialPlugin>();
            Plugins.Add(new FaceboookPlugin());
            // Chosen from the platform the app is actually running on; a platform not listed
            // leaves only the Facebook plugin.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    Plugins.Add(new GameCenterPlugin());
                    break;
                case RuntimePlatform.Android:
                    if ( GooglePlayPlugin.IsEnabledByRipcord() )
                    {
                        Plugins.Add(new GooglePlayPlugin());
                    }
                    break;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    // The editor registers Game Center, and Google Play when the remote switch is
                    // enabled, so both can be tried there.
                    Plugins.Add(new GameCenterPlugin());
                    if ( GooglePlayPlugin.IsEnabledByRipcord() )
                    {
                        Plugins.Add(new GooglePlayPlugin());
                    }
                    break;
                default:
                    break;
            }
            // Each plugin is initialized, subscribed to, and then folded into the combined state,
            // in that order.
            foreach(var plugin in Plugins)
            {
                // The returned promise is not awaited; the plugin is wired up and read right away.
                plugin.InitializeDeferred();
                plugin.OnBindStatusChanged += new AbstractSocialPlugin.BindStatusChangedDelegate(OnPluginBoundStatusUpdated);
                UpdateBoundStatus(plugin);
            }
            // The label and sprite are computed once, after every plugin has been folded in, so
            // they reflect the combined state.
            BoundStatusString = GetBoundStatusString(BoundState);
            BoundStatusSpriteName = GetBoundStatusSpriteName();
            return Promise.FromSuccess();
        }

        private void OnPluginBoundStatusUpdated(AbstractSocialPlugin plugin)
        {
            // Reset before re-folding so that a plugin that became unbound can drop the combined
            // state.
            BoundState = BindableAccountState.Unbound;
            // Example with plugins reporting Unbound, Unknown, Bound: the combined state goes
            // Unbound, then Unknown, then Bound.
            for (int i = 0; i < Plugins.Count; ++i)
            {
                UpdateBoundStatus(Plugins[i]);
            }
            BoundStatusString = GetBoundStatusString(BoundState);
            BoundStatusSpriteName = GetBoundStatusSpriteName();
        }

        /// <summary>
        /// Fold step with precedence Bound over Unknown over Unbound. For example Unbound + Unknown
        /// gives Unknown, and Unknown + Bound gives Bound.
        /// </summary>
        private void UpdateBoundStatus(AbstractSocialPlugin plugin)
        {
            // The combined state is an input too, so each step depends on every plugin folded so
            // far. Once it reaches Bound it stays Bound for the rest of the loop, whatever later
            // plugins report.
            if (plugin.BoundState == BindableAccountState.Bound || BoundState == BindableAccountState.Bound)
                BoundState = BindableAccountState.Bound;
            else if (plugin.BoundState == BindableAccountState.Unknown || BoundState == BindableAccountState.Unknown)
                BoundState = BindableAccountState.Unknown;
            else
                BoundState = plugin.BoundState;
        }

        private string GetBoundStatusSpriteName()
        {
            // Unknown and any other unlisted state share the plain sprite.
            switch (BoundState)
            {
                case BindableAccountState.Bound:
                    return "texture_distressed_small_green.png";
                case BindableAccountState.Unbound:
                    return "texture_distressed_small_red.png";
                default:
                    return "texture_distressed_small.png";
            }
        }

        public static string GetBoundStatusString(BindableAccountState state)
        {
            switch(state)
            {
                case BindableAccountState.Bound:
                    // Bound and Unbound show the enum name wrapped in a green or red Unity
                    // rich-text color tag. Because the method is static and takes the state as an
                    // argument, it can label any state, not only the combined one.
                    return string.Format("<color=#00FF00FF>{0}</color>", state.ToString());
                case BindableAccountState.Unbound:
                    return string.Format("<color=#FF0000FF>{0}</color>", state.ToString());
                default:
                    // Any other state, including Unknown, is shown as "Checking...".
                    return "<color=#FFF40AC3>Checking...</color>";
            }
        }
    }
}
