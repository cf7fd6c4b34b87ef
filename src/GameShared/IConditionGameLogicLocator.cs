using System.Collections.Generic;

namespace GameShared {
	/// <summary>
	///	Maps tutorial enum types to data logic
	/// </summary>
	public interface IConditionGameLogicLocator {
		/// <summary>
		/// Maps the enum condition to logic
		/// </summary>
		Dictionary<TutorialCondition.ConditionType, ITutorialConditionLogic> Conditions { get; }
		/// <summary>
		/// Maps enum action to logic
		/// </summary>
		Dictionary<TutorialStage.ActionType, ITutorialActionLogic> Actions { get; }
	}

}
