/*
 * Builds one tutorial stage from an imported TutorialData row and runs its action. The constructor
 * turns the row's subtype string into an ActionType and copies its parameters. The matching action
 * logic is looked up on first use, and RunAction and Cleanup forward the stored parameters and
 * callbacks to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using GameShared.ClientLogic;
using Turbine.Logging;

namespace GameShared
{
	public partial class TutorialStage : StaticDataObject
	{
		internal string[] parameters;

		/// <summary>
		/// The logic is fetched once, keyed by the parsed type, and cached. The locator is only
		/// consulted when RunAction or Cleanup is first called, not at construction.
		/// </summary>
		private IClientActionLogic ActionLogic
		{
			get
			{
				if (actionLogic == null)
				{
					var conditionLogicLocator = ServiceProvider.Current.GetService<IConditionGameLogicLocator>();
					actionLogic = conditionLogicLocator.Actions[type];
				}
				return actionLogic;
			}
		}
		internal ActionType type = ActionType.Invalid;
		private IClientActionLogic actionLogic = null;

		internal TutorialStage(TutorialData data)
		{
			ParseSubtype(data.SubTypeString);
			ParseParameter(data.Parameters);
		}

		internal void RunAction(IDependencyRegistration dependencyRegistration, Action finishCallback)
		{
			ActionLogic.Run(parameters, dependencyRegistration, finishCallback);
		}

		internal void Cleanup(Action finishCleanup)
		{
			ActionLogic.Cleanup(finishCleanup);
		}

		private void ParseSubtype(string typeString)
		{
			type = (ActionType)Enum.Parse(typeof(ActionType), typeString);
		}

		private void ParseParameter(List<string> parameters)
		{
			this.parameters = parameters.ToArray();
		}
	}
}
