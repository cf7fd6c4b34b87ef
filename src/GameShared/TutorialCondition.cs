/*
 * Wraps one tutorial condition row. The constructor parses the row's subtype into a ConditionType
 * and copies its parameters. On first use, the matching condition logic is fetched from the
 * service locator and cached. Checks pass the stored parameters to that logic, using the triggered
 * form when the logic supports it.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.ClientLogic;
using Turbine;

namespace GameShared
{
    public class TutorialCondition : StaticDataObject
    {
        public enum ConditionType
        {
            /// <summary>
            /// Values after Invalid number upward from 1 in declaration order.
            /// </summary>
            Invalid = 0,
            PanelOpen,
            QuestComplete,
            QuestRecommended,
            QuestCollectable,
            QuestAvailable,
            CurrentGameMode,
            KeepLevelEqual,
            KeepLevelUnder,
            KeepLevelAtLeast,
            MarchesAvailable,
            UnreadMessages,
            Triggered,
            MapSelected,
            QuestUnavailable,
            HasFollowerOrLiege,
            SelectedPlayer
        }

        public IEnumerable<string> Parameters
        {
            get { return parameters; }
        }

        IClientConditionLogic conditionLogic;
        public IClientConditionLogic ConditionLogic
        {
            get
            {
                // Looked up once on first access by the parsed type and reused afterwards.
                if (conditionLogic == null)
                {
                    IConditionGameLogicLocator service = ServiceProvider.Current.GetService<IConditionGameLogicLocator>();
                    conditionLogic = service.Conditions[ type ];
                }

                return conditionLogic;
            }
        }

        ConditionType type = ConditionType.Invalid;
        string[] parameters = new string[0];
        
        public TutorialCondition(TutorialData data)
        {
            ParseSubtype(data.SubTypeString);
            ParseParameter(data.Parameters);
        }

        // Return true if this condition is ok to trigger the action

        internal bool DoesMeetCondition()
        {
            return ConditionLogic.MeetsCondition( parameters );
        }

        internal bool DoesMeetCondition(string triggeredBy, string triggeredWith)
        {
            IClientTriggeredLogic triggeredLogic = ConditionLogic as IClientTriggeredLogic;
            // Logic that does not implement IClientTriggeredLogic ignores the trigger arguments
            // and is evaluated as a plain condition.
            if(triggeredLogic == null){ return DoesMeetCondition(); }

            return triggeredLogic.MeetsCondition( triggeredBy,triggeredWith,parameters );
        }

        private void ParseSubtype(string typeString )
        {
            // Enum.Parse is case-sensitive here and throws when SubTypeString names no
            // ConditionType member.
            type = (ConditionType)Enum.Parse( typeof( ConditionType ) ,typeString );
        }

    	private void ParseParameter(List<string> parameters)
        {
            // ToArray copies the list, so later changes to the row's Parameters list do not affect
            // this condition.
            this.parameters = parameters.ToArray();
        }
    } //End TutorialCondition class
} //End GameShared Namespace
