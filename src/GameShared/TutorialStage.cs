using System.Linq;
using Turbine;
using GameShared.ClientLogic;
using Turbine.Logging;

namespace GameShared
{
	public partial class TutorialStage : StaticDataObject
	{
		public enum ActionType
		{
			Invalid = 0,
			Log = 1, // Parameters: Message - the message that will be logged to channel 'Information'.
			ShowPanel = 2, // Parameters: name of the top-level control to be shown.
			/// <summary>
			/// Parameter order must match what the action logic reads; stage verification checks
			/// only the subtype name and, for highlights, the "hide" rule.
			/// </summary>
			CameraLock = 3, // Parameters: name of the entity whose location to lock too, radius of action
			CameraFocus = 4, // Parameters: name of the entity whose location to focus.
			/// <summary>
			/// The last HighlightElement in a module must have "hide" as its first parameter, or
			/// table verification reports an error.
			/// </summary>
			HighlightElement = 5, // Parameters: [0] name of the widget to highlight, [1] direction of the arrow for highlight,
							// [2] X value for offsetting, [3] Y value for offsetting
			ShowDialog = 6, // Parameters: panel name, portrait name, dialog title, dialog message, and option name
			HideDialog = 7, // Parameters: the Key of the dialogue to hide. See ShowDialog
			RequireClick = 8, // Parameters: the frame which to click inside of.
			SendAnalytics = 9, // Parameters: event id to log
			ButtonPress = 10, // Parameters: [0] name of button.
			Delay = 11, // Parameters: How many seconds to wait before completing this action. Does not stop subsequent actions from running.
			CompleteModule = 12,
			CompleteQuest = 13, // Parameters: quest id of the quest to complete.
		};
	}
}
