/*
 * Data context for the allegiance menu popup, exposing cached commands that open settings, open
 * the invite panel or queue a leave confirmation. Each action first requests the next panel and
 * then closes the top queued panel. Panel services are looked up from the service provider on
 * every access rather than stored.
 */
using Turbine;
using Turbine.ComponentModel;
using GameClient.Allegiance;

namespace GameClient
{
    public class AllegianceMenu : NotificationObject
    {
        /// <summary>
        /// Resolved on every read, so the service must be registered whenever a command runs.
        /// </summary>
        private PanelViewStack stack
        {
            get { return ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack; }
        }

        private PanelViewQueue queue
        {
            get { return ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue; }
        }

        protected ICommand openSettingsCommand;
        public ICommand OpenSettingsCommand
        {
            get {
                // Created on first read and reused afterwards.
                if (openSettingsCommand == null)
                {
                    openSettingsCommand = new RelayCommand(delegate(object arg)
                    {
                        OpenSettings();
                    });
                }
                return openSettingsCommand;
            }
        }

        protected ICommand openInviteMembersCommand;
        public ICommand OpenInviteMembersCommand
        {
            get
            {
                if (openInviteMembersCommand == null)
                {
                    openInviteMembersCommand = new RelayCommand(delegate(object arg)
                    {
                        OpenInviteMembers();
                    });
                }
                return openInviteMembersCommand;
            }
        }

        protected ICommand leaveAllegianceCommand;
        public ICommand LeaveAllegianceCommand
        {
            get {
                if (leaveAllegianceCommand == null)
                {
                    // Can-execute defers to the allegiance model, so the leave button's enabled
                    // state follows the model each time it is queried.
                    leaveAllegianceCommand = new RelayCommand(delegate(object arg)
                    {
                        OpenLeaveAllegiance();
                    }, delegate(object arg)
                    {
                        return CanLeaveAllegiance();
                    });
                }
                return leaveAllegianceCommand;
            }
        }

        public void OpenSettings()
        {
            stack.PushPanelDeferred(new PanelOptions { panelType = PanelType.AllegianceSettings });
            CloseAllegianceMenu();
        }

        public void OpenInviteMembers()
        {
            stack.PushPanelDeferred(new PanelOptions { panelType = PanelType.AllegianceInvite });
            CloseAllegianceMenu();
        }

        public void OpenLeaveAllegiance()
        {
            // The confirmation is enqueued rather than pushed onto the stack, unlike the settings
            // and invite panels.
            queue.EnqueuePanel(new PanelOptions { panelType = PanelType.LeaveAllegianceConfirm });
            CloseAllegianceMenu();
        }

        public bool CanLeaveAllegiance()
        {
            return AllegianceModel.Current.CanLeaveAllegiance();
        }

        public void CloseAllegianceMenu()
        {
            // Called right after each open request, so the menu is dismissed without waiting for
            // the next panel to finish loading.
            queue.ClosePanel();
        }
    }
}
