/*
 * Keeps a stack of PanelOptions that decides which panel is showing. A push fetches or creates the
 * panel through PanelViewService, binds it, pushes its options and animates from the previous
 * panel. Popping and clearing animate back to the panel below, or to defaultPanel. Only one push
 * runs at a time: PushPanelPromise stays set until the frame after the push settles, and
 * transitioningPromise covers the animation or screen-blocker wait. Each stack change raises
 * property-changed events and refreshes command states so that bound UI follows it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity.Styling;
using Turbine.Threading.Deferrable;
using Turbine.Threading;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
	public class PanelViewStack : PanelViewMenuBase, IPanelViewStack
	{
		private Camera _mainCam;
		public int StackSize
		{
			get
			{
				return panelOptionsStack.Count;
			}
		}

		[SerializeField]
		private PanelView defaultPanel;
		/// <summary>
		/// When non-empty, only these types and AdminCommand can be pushed, and popping is refused
		/// unless AdminCommand is on top.
		/// </summary>
		public List<PanelType> RestrictedPanels = new List<PanelType>();


		protected ICommand pushPanelCommand;
		private bool blockScreen;
		private bool showSpinner;
		private IPromise transitioningPromise;
		protected IPromise<GameObject> prefabPromise;
		private IPromise<PanelView> pushPanelPromise;
		protected ICommand popPanelCommand;
		protected ICommand clearPanelsCommand;
		protected Stack<PanelOptions> panelOptionsStack = new Stack<PanelOptions>();

		protected PanelViewService panelService
		{
			get
			{
				return ServiceProvider.Current.GetService<PanelViewService>();
			}
		}

		Turbine.Logging.ILogger Log { get; set; }

		protected virtual void Awake()
		{
			Log = LogManager.GetLogger<PanelViewStack>();

			// Registering here lets the service hand this stack to other components, such as
			// PanelViewStackShim in its Start.
			ServiceProvider.Current.GetRequiredService<PanelViewService>().RegisterPanelViewStack(this);
			ShowPanel(defaultPanel, new PanelOptions());
		}

		public PanelView CurrentPanelView
		{
			get
			{
				var panelType = this.CurrentPanelType;
				return panelType != PanelType.Empty ? this.panelService.GetShowingPanel(panelType) : null;
			}
		}

		/// <summary>
		/// Called after stack changes; the push and pop commands' CanExecute results depend on
		/// stack contents, so they are refreshed along with the bound properties.
		/// </summary>
		protected void RaiseChangedProperties()
		{
			this.RaisePropertyChanged("CurrentPanelType");
			this.RaisePropertyChanged("CurrentPanelView");
			this.RaisePropertyChanged("StackSize");
			popPanelCommand.SafeUpdate();
			PopPanelCommand.SafeUpdate();
			pushPanelCommand.SafeUpdate();
			PushPanelCommand.SafeUpdate();
		}

		public PanelType CurrentPanelType
		{
			get
			{
				// Empty stands for nothing pushed, and CurrentPanelView returns null in that case.
				return this.panelOptionsStack.Count > 0 ? this.panelOptionsStack.Peek().panelType : PanelType.Empty;
			}
		}

		public PanelOptions CurrentPanelOptions
		{
			get
			{
				// With an empty stack a fresh default PanelOptions is returned, so callers can
				// read panelType without a null check.
				return this.panelOptionsStack.Count > 0 ? this.panelOptionsStack.Peek() : new PanelOptions();
			}
		}

		public ICommand PushPanelCommand
		{
			get
			{
				// The command pushes the result of Clone() on its argument, not the bound argument
				// object itself.
				if (this.pushPanelCommand == null)
					this.pushPanelCommand = new RelayCommand(arg =>
						
						this.PushPanelDeferred((PanelOptions)((PanelOptions)arg).Clone()), arg => this.CanPushPanel((PanelOptions)arg));
					return this.pushPanelCommand;
			}
		}

		public bool BlockScreen
		{
			get
			{
				return this.blockScreen;
			}
			set
			{
				this.SetProperty<bool>(ref this.blockScreen, value, "BlockScreen");
			}
		}

		public bool ShowSpinner
		{
			get
			{
				return this.showSpinner;
			}
			set
			{
				this.SetProperty<bool>(ref this.showSpinner, value, "ShowSpinner");
			}
		}

		public bool ShouldShowBackButton
		{
			get
			{
				return true;
			}
		}

		public bool ShouldShowCloseButton
		{
			get
			{
				// One entry means only the first pushed panel is up, with defaultPanel beneath it.
				return panelOptionsStack.Count > 1;
			}
		}

		public bool PushPanelPromisePending
		{
			get
			{
				// True from the start of a push until its promise is cleared, and while a
				// transition or screen-blocker wait is running.
				return this.PushPanelPromise != null || this.transitioningPromise != null;
			}
		}

		private IPromise<PanelView> PushPanelPromise
		{
			get
			{
				return this.pushPanelPromise;
			}
			// Once the promise settles either way, the handler releases the UI block, refreshes
			// bindings and schedules clearing; PushPanelDeferred rejects new pushes until then.
			set
			{
				this.pushPanelPromise = value;
				this.RaiseChangedProperties();
				if (PushPanelPromise != null)
				{
					pushPanelPromise.Always(
						(panel, ex) =>
						{
							UIEventManager.Unblock(this);
							this.RaiseChangedProperties();

							StartCoroutine(ClearPushPanelPromiseRoutine());
						});
				}
			}
		}

		IEnumerator ClearPushPanelPromiseRoutine()
		{
			// The promise is cleared one frame after it settles, so pushes made in the rest of
			// that frame are still rejected.
			yield return new WaitForEndOfFrame();
			PushPanelPromise = null;

		}

		public virtual IPromise<PanelView> PushPanelDeferred(PanelOptions panelOptions)
		{
			// A second push while one is in flight fails at once with a rejected promise; it is
			// not queued.
			if (this.PushPanelPromise != null)
				return Promise<PanelView>.FromException(new Exception("Failure to push panel: Panel push already in progress."));
			if (panelOptions.debugging)
				this.Logger.Debug("Panel Push: " + panelOptions.debugMessage);
			AnalyticEventUtils.UIPanelOpen(panelOptions.panelType, this.CurrentPanelOptions.panelType);

			// transitioning succeeds whether the push resolves or fails, and clearing
			// transitioningPromise follows from that.
			Deferred transitioning = new Deferred();
			this.transitioningPromise = transitioning.Promise.Always((ex) => this.transitioningPromise = null);
			// A panel already hidden in the service is pushed directly. Otherwise input is blocked
			// while the service finds or creates the panel under this transform.
			if (this.panelService.GetHiddenPanel(panelOptions.panelType) != null)
			{
				this.PushPanelPromise = this.PushPanelInternalDeferred(panelOptions).Always((result, ex) => transitioning.Succeed());
				return this.PushPanelPromise;
			}
			UIEventManager.Block(this);
			this.PushPanelPromise = PanelViewService.Current.GetHiddenOrCreatePanelViewDeferred(panelOptions.panelType, this.transform)
				.ThenWaitFor(panelView =>
				{
					this.RaiseChangedProperties();
					return PushPanelInternalDeferred(panelOptions);
				}).Always((result, ex) => transitioning.Succeed())
				.Catch((exception) =>
				{
					Log.Error("{0}", exception);
					throw exception;
				});
			return this.PushPanelPromise;
		}

		/// <summary>
		/// Shows the block screen and spinner during the push. With no screenBlockerPromise they
		/// are hidden once the push settles. Otherwise they stay up, and a new transitioning
		/// promise keeps PushPanelPromisePending true until the blocker settles.
		/// </summary>
		public virtual IPromise<PanelView> PushPanelDeferred(PanelOptions panelOptions, IPromise screenBlockerPromise)
		{
			this.BlockScreen = true;
			this.ShowSpinner = true;
			return this.PushPanelDeferred(panelOptions).Always((panelView, pushException) =>
			{
				if (screenBlockerPromise == null)
				{
					this.BlockScreen = false;
					this.ShowSpinner = false;
					return;
				}
				Deferred transitioning = new Deferred();
				this.transitioningPromise = transitioning.Promise.Always((ex) => this.transitioningPromise = null);
				screenBlockerPromise.Always((blockingException) =>
				{
					this.BlockScreen = false;
					this.ShowSpinner = false;
					transitioning.Succeed();
				});
			});
		}

		protected virtual IPromise<PanelView> PushPanelInternalDeferred(PanelOptions options)
		{
			var newPanel = PanelService.GetHiddenPanel(options.panelType);
			// The current panel must be read before Push, because afterwards CurrentPanelView
			// returns the new panel.
			var currentPanel = CurrentPanelView;
			InitPanelBindings(newPanel, options);
			this.panelOptionsStack.Push(options);
			RaiseChangedProperties();

			if (currentPanel == null) {
				currentPanel = defaultPanel;
			}

			return TransitionPanel(currentPanel, newPanel, options).Then(() =>
			{
				// Camera state is applied only after the transition completes.
				this.SetCameraEnabledState(options);
				return newPanel;
			});
		}

		public ICommand PopPanelCommand
		{
			get
			{
				if (this.popPanelCommand == null)
					this.popPanelCommand = new RelayCommand(arg => this.PopPanel(), arg => this.CanPopPanel());
				return this.popPanelCommand;
			}
		}

		/// <summary>
		/// Logs and returns when CanPopPanel is false. The popped entry's showing panel transitions
		/// to the new top's hidden panel, or to defaultPanel with default options when the stack
		/// becomes empty. Camera state follows the new top before the animation starts.
		/// </summary>
		public void PopPanel()
		{
			if (!CanPopPanel())
			{
				this.Log.Error("PanelViewStack was told to PopPanel, but PanelViewStack doesn't have anything to pop.");
				return;
			}

			var popPanelType = this.panelOptionsStack.Pop();
			var poppedPanel = this.panelService.GetShowingPanel(popPanelType.panelType);

			var newActivePanelType = this.CurrentPanelType;
			PanelView newActivePanel = null;
			PanelOptions options = null;

			if (newActivePanelType != PanelType.Empty) {
				options = this.panelOptionsStack.Peek();
				newActivePanel = this.panelService.GetHiddenPanel(newActivePanelType);
			} else {
				options = new PanelOptions();
			}
			// Records the newly active type, with the popped type as its source.
			AnalyticEventUtils.UIPanelOpen(options.panelType, popPanelType.panelType);

			if(newActivePanel != null)
			{
				InitPanelBindings(newActivePanel, options);
			}
			else
			{
				newActivePanel=defaultPanel;
			}

			SetCameraEnabledState(options);
			TransitionPanel(poppedPanel, newActivePanel, options).Then(() =>
			{

				this.RaiseChangedProperties();
				this.RaiseChangedProperties();
			});
		}


		public ICommand ClearPanelsCommand
		{
			get
			{
				if (this.clearPanelsCommand == null)
					this.clearPanelsCommand = new RelayCommand(arg => this.ClearPanels(), arg => this.CanPopPanel());
				return this.clearPanelsCommand;
			}
		}

		/// <summary>
		/// Only the top panel animates; lower entries are dropped without a transition. Passing
		/// null options re-enables the camera through the restore branch.
		/// </summary>
		public void ClearPanels()
		{
			if (this.CanPopPanel())
			{
				var currentPanelOptions = this.panelOptionsStack.Pop();
				var poppedPanel = this.panelService.GetShowingPanel(currentPanelOptions.panelType);

				this.panelOptionsStack.Clear();
				AnalyticEventUtils.UIPanelOpen(this.CurrentPanelOptions.panelType, currentPanelOptions.panelType);

				this.SetCameraEnabledState(null);

				PanelOptions newActivepPanelOptions = new PanelOptions();
				// The return to defaultPanel reuses the top panel's animateShow setting as its
				// animateHide.
				newActivepPanelOptions.animateHide = currentPanelOptions.animateShow;

				TransitionPanel(poppedPanel, this.defaultPanel, newActivepPanelOptions).Then(() =>
				{

					this.RaiseChangedProperties();
					
				});
			}
		}

		protected bool CanPushPanel(PanelOptions panelOptions)
		{
			if (!panelOptions.panelEnabled)
				return false;
			// With RestrictedPanels holding one type T, pushing T or AdminCommand passes and any
			// other type warns and fails; with an empty list every type passes this check.
			if (!(panelOptions.panelType == PanelType.AdminCommand || (this.RestrictedPanels.Count <= 0 || this.RestrictedPanels.Contains(panelOptions.panelType))))
			{
				Log.Warn("Cannot Push Panel {0} because restricted", panelOptions.panelType);
				return false;
			}

			if (!PanelViewService.Current.PanelConfigExists(panelOptions.panelType)) {
				Log.Warn("Cannot Push Panel {0} because panel config does not exist", panelOptions.panelType);
				return false;
			}
			return true;
		}

		protected bool CanPopPanel()
		{
			// With RestrictedPanels non-empty and a non-AdminCommand panel on top, popping is
			// refused even though the stack has entries.
			var canPop = this.panelOptionsStack.Count > 0;
			if (canPop  && this.panelOptionsStack.Peek().panelType != PanelType.AdminCommand && this.RestrictedPanels.Count > 0)
				return false;
			return canPop;
		}

		/// <summary>
		/// Reads DisablesCamera from the PanelConfigTable entry. The camera is kept in _mainCam
		/// because Camera.main no longer returns it once disabled, and that field is what lets the
		/// restore branch turn it back on.
		/// </summary>
		private void SetCameraEnabledState(PanelOptions options)
		{
			if (options != null && options.panelType != PanelType.Empty
				&& StaticDataProvider.Get<PanelConfigTable>().GetPanelConfigForPanelType(options.panelType.ToString()).DisablesCamera)
			{
				// Disabling requires at least one stacked panel; otherwise it logs and leaves the
				// camera on.
				if (panelOptionsStack.Count == 0)
				{
					Log.Error("Error: tried to disable the main camera but there are no UI Panels on the PanelViewStack.");
					return;
				}

				if (null != Camera.main)
				{
					_mainCam = Camera.main;
					_mainCam.enabled = false;
				}
			}
			else
			{
				if (_mainCam != null)
				{
					_mainCam.enabled = true;
					_mainCam = null;
				}
			}
		}

		#region blockscreen
		/// <summary>
		/// Sets both flags at once; the spinner stays off unless requested.
		/// </summary>
		public void ShowBlockScreen(bool screenOn, bool spinnerOn = false)
		{
			BlockScreen = screenOn;
			ShowSpinner = spinnerOn;
		}
		#endregion
	}
}
