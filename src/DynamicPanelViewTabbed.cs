/*
 * Extends a tabbed panel so that a tab whose DataContext implements ILoadingDataContext finishes
 * or fails its loading before the switch, after which the new panel gets its Bindings, DataContext
 * and ModelInitArg. Once the transition completes, the previous tab's loader is cancelled and
 * cleared if its DataContext is a different object. Hiding the panel also cancels and clears the
 * current tab's loader, and showing it starts loading again.
 */
using GameShared;
using GameClient;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

using Turbine.Unity.Bindings;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine;
using Turbine.Logging;

public class DynamicPanelViewTabbed : PanelViewTabbed
{
	/// <summary>
	/// Static and assigned in Awake, so the trace in ShowTab needs Awake to have run on some
	/// instance first.
	/// </summary>
	private static ILogger logger;
	
	/// <summary>
	/// Showing the same options object again is refused by reference comparison; otherwise the tab
	/// is allowed only if a panel of that type exists.
	/// </summary>
	protected override bool CanShowTab(PanelOptions options)
	{
		// Return false if the panel is already showing
		if(currentTabPanelOptions == options)
			return false;
		
		return HasPanel(options.panelType); //validate panelOptions
	}
	
	public override IPromise ShowTab(PanelOptions options)
	{
		var imageProgressiveLoader = options.DataContext as ILoadingDataContext;
		if(imageProgressiveLoader == null)
		{
			return FinishShowTab(options);
		}
		
		logger.Trace("Beginning async load of activity image data for tab type {0}.", options.panelType);
		var taskScheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();
		// A failed load is logged and the tab is still shown, so the returned promise completes
		// through FinishShowTab either way.
		return imageProgressiveLoader.BeginLoad()
			.ThenWaitFor(taskScheduler, () => FinishShowTab(options))
			.CatchAndWaitFor(exception => 
			{
				Debug.LogException(exception);
				return FinishShowTab(options);
			});
	}
	
	private IPromise FinishShowTab(PanelOptions options)
	{
		// Kept because currentTabPanelOptions is replaced before the transition ends; this method
		// expects a current tab to exist already.
		var oldPanelOptions = currentTabPanelOptions;
		
		// Find old panel
		var oldPanel = GetPanel(currentTabPanelOptions.panelType);

		// Find new Panel
		var newPanel = GetPanel(options.panelType);
		
		//Show tab
		currentTabPanelOptions = options;
		var tabPromise = TransitionPanel(oldPanel, newPanel, options)
		.Then(() => 
		{
			// Tabs sharing one DataContext keep its loaded data; only a different model is
			// cancelled and cleared.
			if (oldPanelOptions.DataContext != options.DataContext)
			{
				var oldLoadingViewModel = oldPanelOptions.DataContext as ILoadingDataContext;
				if(oldLoadingViewModel != null)
				{
					oldLoadingViewModel.CancelLoadingData();
					oldLoadingViewModel.ClearLoadedData();
				}
			}
			
			showTabCommand.SafeUpdate();
		});

		// Bindings for 'dynamically created' views are not set up on non-dynamic-panel setups, so we do it manually
		var bindings = newPanel.gameObject.GetOrAddComponent<Bindings>();
		bindings.Initialize(); 
		
		// Pass the Activity to the DataContext, if provided
		if (options.DataContext != null && bindings != null)
		{
			bindings.DataContext = options.DataContext;
		}
		
		if(options.ModelInitArg != null)
		{
			// Pass.InitArg to IInitializable.Initialize method of the new model(i.e.: DataContext)
			var maybeInitializable = bindings.DataContext as IInitializable;
			// If options.DataContext was null, this is whatever context the Bindings already held.
			if(maybeInitializable != null)
			{
				maybeInitializable.Initialize(options.ModelInitArg, options.panelType);
			}
		}
		return tabPromise;
	}

	public override void DidHide()
	{
		base.DidHide();

		if(currentTabPanelOptions != null)
		{
			var imageProgressiveLoader = currentTabPanelOptions.DataContext as ILoadingDataContext;
			if(imageProgressiveLoader != null)
			{
				imageProgressiveLoader.CancelLoadingData();
				imageProgressiveLoader.ClearLoadedData();
			}
		}
	}
	
	public override void WillShow()
	{
		base.WillShow();
		
		if (currentTabPanelOptions != null)
		{
			var imageProgressiveLoader = currentTabPanelOptions.DataContext as ILoadingDataContext;
			if(imageProgressiveLoader != null)
			{
				imageProgressiveLoader.BeginLoad();
			}
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		if (logger == null)
		{
			logger = LogManager.GetLogger(typeof(DynamicPanelViewTabbed).FullName);
		}
	}
}
