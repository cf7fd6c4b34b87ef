/*
 * Maps tutorial condition types and tutorial stage action types to client-side logic objects, and
 * exposes both maps through IConditionGameLogicLocator. Both dictionaries are filled in field
 * initializers, so each instance builds its logic objects once. Every lookup for a given type then
 * returns that same object. A type not added here is simply absent from the map, so indexing it
 * directly throws KeyNotFoundException, while TryGetValue reports false.
 */
using System.Collections.Generic;

using GameShared;
using GameShared.ClientLogic;
using Turbine.ComponentModel;

namespace GameClient.Tutorial
{
	[Service]
	public class TutorialLogicInjection : IConditionGameLogicLocator
	{
		/// <summary>
		/// Sixteen condition entries. Collection initializers call Add, so a repeated key here
		/// would throw ArgumentException when the service is constructed.
		/// </summary>
		private readonly Dictionary<TutorialCondition.ConditionType, IClientConditionLogic> conditionMapping = new Dictionary<TutorialCondition.ConditionType, IClientConditionLogic>()
		{
			{ TutorialCondition.ConditionType.PanelOpen, new ConditionPanelOpen() },
			{ TutorialCondition.ConditionType.QuestComplete, new ConditionQuestComplete() },
			{ TutorialCondition.ConditionType.QuestRecommended, new ConditionQuestRecommended() },
			{ TutorialCondition.ConditionType.QuestCollectable, new ConditionQuestCollectable() },
			{ TutorialCondition.ConditionType.CurrentGameMode, new ConditionCurrentGameMode() },
			{ TutorialCondition.ConditionType.KeepLevelEqual, new ConditionKeepLevelEqual() },
			{ TutorialCondition.ConditionType.KeepLevelUnder, new ConditionKeepLevelUnder() },
			{ TutorialCondition.ConditionType.MarchesAvailable, new ConditionMarchesAvailable() },
			{ TutorialCondition.ConditionType.UnreadMessages, new ConditionUnreadMessages() },
			{ TutorialCondition.ConditionType.KeepLevelAtLeast, new ConditionKeepLevelAtLeast() },
			{ TutorialCondition.ConditionType.MapSelected, new ConditionMapSelected() },
			{ TutorialCondition.ConditionType.Triggered, new ConditionTriggered()},
			{ TutorialCondition.ConditionType.QuestAvailable, new ConditionQuestAvailable()},
			{ TutorialCondition.ConditionType.QuestUnavailable, new ConditionQuestUnavailable()},
			{ TutorialCondition.ConditionType.HasFollowerOrLiege, new ConditionHasFollowerOrLiege()},
			{ TutorialCondition.ConditionType.SelectedPlayer, new ConditionSelectedPlayer()}
		};

		/// <summary>
		/// Thirteen action entries, keyed by TutorialStage.ActionType; the same duplicate-key rule
		/// applies.
		/// </summary>
		private readonly Dictionary<TutorialStage.ActionType, IClientActionLogic> stageMapping = new Dictionary<TutorialStage.ActionType, IClientActionLogic>()
		{
			{TutorialStage.ActionType.Log, new StageDebugLog()},
			{TutorialStage.ActionType.ShowPanel, new StageShowPanel()},
			{TutorialStage.ActionType.CameraLock, new StageCameraLock()},
			{TutorialStage.ActionType.CameraFocus, new StageCameraFocus()},
			{TutorialStage.ActionType.HighlightElement, new StageHighlightElement()},
			{TutorialStage.ActionType.ShowDialog, new StageShowDialog()},
			{TutorialStage.ActionType.HideDialog, new StageHideDialog()},
			{TutorialStage.ActionType.RequireClick, new StageRequireClick()},
			{TutorialStage.ActionType.SendAnalytics, new StageSendAnalytics()},
			{TutorialStage.ActionType.ButtonPress, new StageButtonPress()},
			{TutorialStage.ActionType.Delay, new StageDelay()},
			{TutorialStage.ActionType.CompleteModule, new StageCompleteModule()},
			{TutorialStage.ActionType.CompleteQuest, new StageCompleteQuest() }
		};

		/// <summary>
		/// Returns the live dictionary, not a copy, so any caller that adds or removes entries
		/// changes the mapping for every later lookup.
		/// </summary>
		public Dictionary<TutorialCondition.ConditionType, IClientConditionLogic> Conditions { get { return conditionMapping; } }
		/// <summary>
		/// Same as Conditions: callers receive the stored dictionary itself.
		/// </summary>
		public Dictionary<TutorialStage.ActionType, IClientActionLogic> Actions { get { return stageMapping; } }
	}
}
