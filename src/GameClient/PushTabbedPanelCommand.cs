/*
 * Pushes a configured panel onto the registered panel stack and, once that push settles, asks the
 * pushed panel to show a configured tab. The two serialized option sets are exposed as properties
 * that raise change notifications.
 */
using UnityEngine;
using Turbine.Unity;
using Turbine.Threading.Deferrable;
using Turbine.ComponentModel;


namespace GameClient
{
	public class PushTabbedPanelCommand : NotificationMonoBehaviour
	{
		private ICommand pushCommand;
		[UnityEngine.SerializeField]
		protected PanelOptions panelOptions = new PanelOptions();
		[UnityEngine.SerializeField]
		protected PanelOptions tabPanelOptions = new PanelOptions();
		public virtual PanelOptions PanelOptions
		{
			get
			{
				return this.panelOptions;
			}
			set
			{
				this.SetProperty<PanelOptions>(ref this.panelOptions, value, "PanelOptions");
			}
		}

		public virtual PanelOptions TabPanelOptions
		{
			get
			{
				return this.tabPanelOptions;
			}
			set
			{
				this.SetProperty<PanelOptions>(ref this.tabPanelOptions, value, "TabPanelOptions");
			}
		}


		public ICommand PushCommand
		{
			get
			{
				// The command is created on first read and then reused, so every binding shares
				// one instance.
				if (this.pushCommand == null)
					this.pushCommand = new PromiseCommand((arg) => PushTabbedPanel());
				return this.pushCommand;
			}
		}

		/// <summary>
		/// Pushes the panel and then selects the given tab. The pushed panel is expected to be a
		/// PanelViewTabbed, or the cast yields null.
		/// </summary>
		private IPromise PushTabbedPanel()
		{
			// The stack refuses a push while another is pending, so a second press mid-push yields
			// a failed promise.
			return PanelViewService.Current.PanelViewStack.PushPanelDeferred(this.panelOptions)
				.ThenWaitFor((panelView) =>
				{
					var tabbedPanel = (panelView as PanelViewTabbed);
					return tabbedPanel.ShowTab(this.tabPanelOptions);
				});
		}
	}
}
