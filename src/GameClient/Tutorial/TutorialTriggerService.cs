/*
 * Reruns tutorial evaluation whenever relevant client state changes, by queueing
 * tutorialService.Evaluate on the feedback priority queue. Initialize only subscribes to
 * GameModeTransitionComplete. The first transition into City removes that handler, then attaches
 * handlers to the panel stack, building model, building selection, quest model and map selection.
 * It also binds the current panel's selected tab to CurrentTab. Every handler leads to Evaluate,
 * which skips queueing while a tutorial entry is already running. Dispose removes handlers and
 * disposes the bindings.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Services.City;

using GameClient;
using GameClient.Map;
using GameShared;
using GameShared.ClientLogic;
using Turbine;
using Turbine.Bindings;
using Turbine.Logging;

namespace GameClient.Tutorial
{
	/// <summary>
	/// This is the class that watches for game state transitions that would impact tutorials.
	/// If the game is waiting for a game state change to happen before progressing to the next tutorial step,
	/// attach a custom delegate to the appropriate service/model in this class
	/// </summary>
	public class TutorialTriggerService : IInitializeService
	{
		/// <summary>
		/// Registers CurrentTab as a public instance binding target; CreateBindings points it at
		/// the current panel's selected tab, so each value the binding pushes runs the setter and
		/// therefore Evaluate.
		/// </summary>
		public static readonly IBindingTarget CurrentTabBinding = Turbine.Bindings.PropertyBindingTarget.Register<TutorialTriggerService>("CurrentTab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

		private Turbine.Bindings.BindingsCollection bindingsCollection;
		private BuildingModel buildingModel;
		private BuildingSelectionService buildingSelectionService;
		private QuestModel questModel;
		private MapSelectionModel mapSelectionModel;
		private GameShared.TutorialService tutorialService;
		private FeedbackPriorityQueue feedbackPriorityQueue;
		private ILogger logger = LogManager.GetLogger<TutorialTriggerService>();

		public TutorialTriggerService(BuildingModel buildingModel,
			BuildingSelectionService buildingSelectionService,
			QuestModel questModel,
			MapSelectionModel mapSelectionModel,
			GameShared.TutorialService tutorialService,
			FeedbackPriorityQueue feedbackPriorityQueue)
		{
			this.buildingModel = buildingModel;
			this.buildingSelectionService = buildingSelectionService;
			this.questModel = questModel;
			this.mapSelectionModel = mapSelectionModel;
			this.tutorialService = tutorialService;
			this.feedbackPriorityQueue = feedbackPriorityQueue;
		}

		public void Initialize()
		{
			// Handle final game mode registrations post curtain
			HandlePostCurtainRegistration();
		}

		public void Dispose()
		{
			try
			{
				// The catch-all below swallows anything thrown during unregistering or disposal,
				// so Dispose never throws.
				this.RegisterDelegates(false);

				if (bindingsCollection != null)
				{
					bindingsCollection.Dispose();
				}
			}
			catch
			{
			}
		}

		private void HandlePostCurtainRegistration()
		{
			GameModeManager.Current.GameModeTransitionComplete += GameModeManager_GameModeTransitionComplete;
		}

		private void GameModeManager_GameModeTransitionComplete(object sender, GameModeTransitionEventArgs e)
		{
			// Transitions into any other mode keep this handler attached, so registration waits
			// for the first City transition.
			if (e.GameMode != eGameMode.City) { return; }

			// The handler detaches itself before registering, so a later City transition does not
			// add every delegate and binding a second time.
			GameModeManager.Current.GameModeTransitionComplete -= GameModeManager_GameModeTransitionComplete;
			this.PostCurtainRegistration();
		}

		private void PostCurtainRegistration()
		{
			this.RegisterDelegates(true);
			this.CreateBindings();
		}

		private void CreateBindings()
		{
			// Reuses an existing collection, so SetBinding below replaces the CurrentTab binding
			// instead of creating a second collection.
			if (bindingsCollection == null)
			{
				bindingsCollection = new Turbine.Bindings.BindingsCollection(this);
			}

			// The source is read through this dotted property path, starting from the panel view
			// stack and ending at the current panel's selected tab.
			var currentChatChannelBinding = Turbine.Bindings.Binding.Create(PanelViewService.Current.PanelViewStack, "CurrentPanelView.InstancePanelOptions.CurrentlySelectedTab");

			bindingsCollection.SetBinding(CurrentTabBinding, currentChatChannelBinding);
		}

		private void RegisterDelegates(bool register)
		{
			// With no service provider, this returns without touching any handler, for both
			// registering and unregistering.
			if (ServiceProvider.Current == null)
			{
				return;
			}

			if (register)
			{
				try
				{
					// Each subscription has its own try block, so a null source only logs an error
					// and the remaining subscriptions still go ahead.
					PanelViewService.Current.PanelViewStack.PropertyChanged += PanelViewStack_PropertyChanged;
				}
				catch (NullReferenceException)
				{
					logger.Error("Tutorial Service attempted to register to PanelViewService's Panel View Stack, but it does not exist.");
				}

				try
				{
					buildingModel.BuildingUpgraded += BuildingModel_BuildingUpgraded;
				}
				catch (NullReferenceException)
				{
					logger.Error("Tutorial Service attempted to register to BuildingModel's BuildingUpgraded, but it does not exist.");
				}

				try
				{
					buildingSelectionService.SelectionChanged += BuildingSelectionService_SelectionChanged;
				}
				catch (NullReferenceException)
				{
					logger.Error("Tutorial Service attempted to register to BuildingSelectionService's SelectionChanged, but it does not exist.");
				}

				try
				{
					questModel.QuestCompleted += QuestModel_QuestCompleted;
				}
				catch (NullReferenceException)
				{
					logger.Error("Tutorial Service attempted to register to QuestModel's QuestCompleted, but it does not exist.");
				}

				try
				{
					mapSelectionModel.SelectionChanged += MapSelectionModel_SelectionChanged;
				}
				catch (NullReferenceException)
				{
					logger.Error("Tutorial Service attempted to register to MapSelectionModel's SelectionChanged, but it does not exist.");
				}

				try
				{
					// QuestModel is resolved from the service provider here instead of using the
					// injected questModel field.
					Turbine.ServiceProvider.Current.GetService<QuestModel>().RecommendedQuestChanged += QuestModel_CurrentRecommendedQuestChanged;
				}
				catch (NullReferenceException)
				{
					logger.Error("Tutorial Service attempted to register to QuestModel's RecommendedQuestChanged, but it does not exist.");
				}
			}
			else
			{
				PanelViewService.Current.PanelViewStack.PropertyChanged -= PanelViewStack_PropertyChanged;
				buildingModel.BuildingUpgraded -= BuildingModel_BuildingUpgraded;
				buildingSelectionService.SelectionChanged -= BuildingSelectionService_SelectionChanged;
				questModel.QuestCompleted -= QuestModel_QuestCompleted;
				mapSelectionModel.SelectionChanged -= MapSelectionModel_SelectionChanged;
			}
		}


		/// <summary>
		/// Write-only property: the binding sets it, the value is discarded, and only the Evaluate
		/// call matters.
		/// </summary>
		public PanelOptions CurrentTab
		{
			set
			{
				Evaluate();
			}
		}

		private void QuestModel_CurrentRecommendedQuestChanged(QuestModelEntry quest)
		{
			Evaluate();
		}

		void PanelViewStack_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only CurrentPanelType changes lead to an evaluation; other stack property changes
			// are ignored. The InvariantCulture comparison is case-sensitive.
			if (e.PropertyName.Equals("CurrentPanelType", StringComparison.InvariantCulture))
			{
				Evaluate();
			}
		}

		void BuildingModel_BuildingUpgraded(BuildingModelEntry obj)
		{
			Evaluate();
		}

		void BuildingSelectionService_SelectionChanged(PlatformBase obj)
		{
			Evaluate();
		}

		void QuestModel_QuestCompleted(QuestModelEntry obj)
		{
			Evaluate();
		}

		void MapSelectionModel_SelectionChanged()
		{
			Evaluate();
		}

		void Evaluate()
		{
			// Changes that arrive while a tutorial entry runs are dropped rather than queued; only
			// a later change after it finishes triggers another evaluation.
			if (feedbackPriorityQueue.IsCurrentlyRunningOfType<TutorialV2PriorityQueueEntry>())
			{
				// Return without doing anything for now, lets keep the check going
				return;
			}

			// Queues tutorialService.Evaluate at tutorial priority and passes eGameMode.Invalid as
			// the mode argument; the queue decides what that mode means for scheduling.
			feedbackPriorityQueue.AddActionPriorityQueueEntry<TutorialV2PriorityQueueEntry>(tutorialService.Evaluate, FeedbackPriority.Tutorial, eGameMode.Invalid);
		}
	}
}
