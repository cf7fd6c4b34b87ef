/*
 * Lists FTUE stage kinds. Values jump from CameraFocus at 3 to SetEnabledState at 6, leaving 4 and
 * 5 unnamed.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region FTUEStageType enumeration

    public enum FTUEStageType
    {
		Default,
		ModeChange,
		CharacterText,
		CameraFocus,
		SetEnabledState = 6,
		SetText = 7,
		SetScreenHighlight = 8,
		SetAnchors = 9,
		ButtonPress = 10,
		Analytics = 11,
		PlayVideo = 12,
    }

    #endregion
}
