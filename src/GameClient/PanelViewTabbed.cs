/*
 * Switches among panels owned by PanelTab entries inside a menu panel, animating from the current
 * tab's panel to the chosen one. The chosen options are stored in
 * InstancePanelOptions.CurrentlySelectedTab. Each time the component is enabled, ShowDefaultTab
 * restores that tab or falls back to defaultPanelOptions. Awake deactivates every tab object
 * before any is shown.
 */
using System.Collections.Generic;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	public class PanelViewTabbed : PanelViewMenuBase
	{
		public PanelTab[] tabs;

		public Dictionary<PanelType, PanelView> panelDictionary = new Dictionary<PanelType, PanelView>();
		protected ICommand showTabCommand;
		[UnityEngine.SerializeField]
		protected PanelOptions defaultPanelOptions = new PanelOptions();
		protected PanelOptions currentTabPanelOptions = new PanelOptions();

		public ICommand ShowTabCommand
		{
			get
			{
				if (this.showTabCommand == null)
					this.showTabCommand = new RelayCommand(arg => this.ShowTab((PanelOptions)arg), arg => this.CanShowTab((PanelOptions)arg));
				return this.showTabCommand;
			}
		}

		public virtual IPromise ShowTab(PanelOptions options)
		{
			// Both panels are looked up before currentTabPanelOptions is replaced; either may be
			// null if no tab has that type.
			var previousPanelView = GetPanel(currentTabPanelOptions.panelType);
			var newPanelView = GetPanel(options.panelType);
			this.currentTabPanelOptions = options;
			if(this.InstancePanelOptions != null)
				this.InstancePanelOptions.CurrentlySelectedTab = options;

			// A failing analytics call is logged as a warning and does not stop the tab change.
			try
			{
				AnalyticEventUtils.UIPanelOpen(this.InstancePanelOptions.panelType, this.InstancePanelOptions.panelType, this.currentTabPanelOptions.panelType.ToString());
			}
			catch (System.Exception ex)
			{
				LogManager.Current.GetLogger<PanelViewTabbed>().Warn("Failed to send Analytic Event UIPanelOpen.\n{0}", ex);
			}

			return TransitionPanel(previousPanelView, newPanelView, options).Then(() => this.PanelTransitioned());
		} 

		protected virtual void PanelTransitioned()
		{
			showTabCommand.SafeUpdate();
		}

		/// <summary>
		/// Refuses disabled options, the tab already showing, and types with no matching tab.
		/// </summary>
		protected virtual bool CanShowTab(PanelOptions options)
		{
			if (!options.panelEnabled)
				return false;
			if (this.currentTabPanelOptions.panelType == options.panelType)
				return false;
			return this.HasPanel(options.panelType);
		}

		protected virtual void Awake()
		{
			for (var i = 0; i < tabs.Length; ++i)
			{
				if (this.tabs[i] != null)
					this.tabs[i].gameObject.SetActive(false);
			}
		}

		protected virtual void OnEnable()
		{
			this.ShowDefaultTab();
		}

		protected void ShowDefaultTab()
		{
			if (this.InstancePanelOptions == null)
				return;
			PanelOptions tabOptions = this.InstancePanelOptions.CurrentlySelectedTab;
			if (tabOptions == null)
				this.InstancePanelOptions.CurrentlySelectedTab = tabOptions = this.defaultPanelOptions;
			// Re-enabling while the remembered tab is already current does nothing.
			if (tabOptions.panelType == this.currentTabPanelOptions.panelType)
				return;
			this.ShowTab(tabOptions);
		}

		/// <summary>
		/// Returns the Panel of the first tab whose TabPanelType matches, or null.
		/// </summary>
		protected PanelView GetPanel(PanelType type)
		{
			for (var i = 0; i < tabs.Length; ++i)
				if (tabs[i].TabPanelType == type)
					return tabs[i].Panel;
			return null;
		}

		protected bool HasPanel(PanelType type)
		{
			for (var i = 0; i < tabs.Length; ++i)
				if (tabs[i].TabPanelType == type)
					return true;
			return false;
		}

		public override void WillShow()
		{
			base.WillShow();
			// Refreshes whether each tab button can execute before the panel appears.
			this.showTabCommand.SafeUpdate();
		}

		public override void DidShow()
		{
			base.DidShow();
		}

		public override void WillHide()
		{
			base.WillHide();
		}

		public override void DidHide()
		{
			base.DidHide();
		}


	}
}
