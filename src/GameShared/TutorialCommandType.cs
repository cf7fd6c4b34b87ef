/*
 * Lists tutorial command kinds with implicit values from Unspecified at 0 to SelectLiege at 20.
 * Names shared with FTUEStageType carry different numbers; SetText is 3 here and 7 there.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region TutorialCommandType enumeration

    public enum TutorialCommandType
    {
		Unspecified,
		CameraFocus,
		SetEnabledState,
		SetText,
		SetScreenHighlight,
		SetPointer,
		ButtonPress,
		Analytics,
		PushPanel,
		CharacterText,
		CharacterTextFinal,
		DoOrSkip,
		Delay,
		SetFilteredInputState,
		ModifyFilteredInputWhitelist,
		ClearFilteredInputWhitelist,
		EnqueuePanel,
		SetTab,
		CameraIgnoreInput,
		CombatMapIgnoreSelection,
		SelectLiege,
    }

    #endregion
}
