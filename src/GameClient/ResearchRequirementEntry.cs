/*
 * A view model for one research requirement row. Setting the required level formats the label and
 * checks the player's current research level to decide whether the requirement is met. Its command
 * opens the details panel for that research, closing the current panel first unless the row sits
 * in a chain panel.
 */
using Turbine;
using Turbine.ComponentModel;
using GameShared;
using GameShared.Error;
using Turbine.Logging;

namespace GameClient
{	
	/// <summary>
	/// Research requirement entry.
	/// </summary>
	public class ResearchRequirementEntry : NotificationObject
	{
		#region Member variables
		protected string requiredValue = string.Empty;
		protected int requiredLevel;
		protected Tech researchStaticData;
		protected BuildingModelEntry reqModelEntry;
		protected bool isMet;
		protected bool highlightRow;

		/// <summary>
		/// When true, GoToResearch leaves the current panel open and pushes the details panel on
		/// top of it.
		/// </summary>
		private bool currPanelIsMaesterChain;
		#endregion

		#region Properties
		public virtual string RequiredValue
		{
			get{return requiredValue;}
			set{SetProperty(ref requiredValue, value);}
		}
		
		public virtual int RequiredLevel
		{
			get{return requiredLevel;}
			set
			{
				SetProperty(ref requiredLevel, value);

				// The localized LEVEL text is a format string that takes the level as its first
				// argument.
				RequiredValue = string.Format(LocalizationService.Current.Get("LEVEL"), RequiredLevel);

				ResearchModelEntry tempResearchModelEntry;
				ResearchModel rm = ResearchModel.Current;
				// ResearchStaticData must be set before this setter runs, because it is the key
				// for the lookup; research the player has no entry for counts as not met.
				if(!rm.TryGetResearchEntry(ResearchStaticData, out tempResearchModelEntry))
				{
					IsMet = false;
				}
				else
				{
					// For example, an entry at level 3 with RequiredLevel 4 gives false, and at
					// level 4 or above gives true.
					IsMet = (tempResearchModelEntry.Level >= RequiredLevel);
				}
			}
		}

		public Tech ResearchStaticData
		{
			get{return researchStaticData;}
			set{SetProperty(ref researchStaticData, value);}
		}
		
		public BuildingModelEntry ReqModelEntry
		{
			get{return reqModelEntry;}
			set{SetProperty(ref reqModelEntry, value);}
		}
		
		public bool IsMet
		{
			get{return isMet;}
			set{SetProperty(ref isMet, value);}
		}
		
		public bool HighlightRow
		{
			get{return highlightRow;}
			set{SetProperty(ref highlightRow, value);}
		}

		public bool CurrPanelIsMaesterChain
		{
			get{return currPanelIsMaesterChain;}
			set{SetProperty(ref currPanelIsMaesterChain, value);}
		}
		#endregion

		#region Commands
		private ICommand goToResearchCommand = null;
		public ICommand GoToResearchCommand
		{
			// Created on first access and reused after that.
			get{if(goToResearchCommand == null){goToResearchCommand = new RelayCommand(obj => this.GoToResearch());} return goToResearchCommand;}
		}
		#endregion
		
		#region Command Functions

		/// <summary>
		/// Go the research that is required
		/// </summary>
		private void GoToResearch()
		{
			ResearchModelEntry researchModelEntry;
			ResearchModel rm = ResearchModel.Current;
			// An unknown research is logged and shown as a generic error, and no panel is changed.
			if(!rm.TryGetResearchEntry(ResearchStaticData, out researchModelEntry))
			{
				ILogger log = ServiceProvider.Current.GetRequiredService<ILogManager>().GetLogger<ResearchRequirementEntry>();
				log.Error("Could not find research static data for data ID "+ResearchStaticData.DID);

				new GameException<ServiceClients.CommonError>(ServiceClients.CommonError.Unhandled).AsGenericNotificationError().Handle();
				return;
			}


			if(!CurrPanelIsMaesterChain)
			{
				// Pops the current panel so the details panel replaces it rather than stacking on
				// it.
				ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>().PanelViewStack.PopPanel();
			}

			PanelOptions options = new PanelOptions();
			options.panelType = PanelType.ResearchDetailsPanel;
			// The found research entry becomes the details panel's init argument.
			options.ModelInitArg = researchModelEntry;

			ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>().PanelViewStack.PushPanelDeferred(options);
		}

		#endregion
	}
}
