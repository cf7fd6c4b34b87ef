/*
 * Tutorial panel that places its pointer by anchoring pointerRT to the viewport-fraction edges
 * given by a tutorial stage.
 */
using UnityEngine;
using Turbine;

using GameClient;
using Turbine.Threading.Deferrable;
using Turbine.Logging;

using GameShared;

public class ScreenPointer : PanelView
{
    [SerializeField]
    private RectTransform pointerRT;

    public void Initialize(TutorialStage_V1 stage)
    {
        // The min anchor is the bottom-left corner and the max is the top-right, so the pointer
        // stretches over that box.
        pointerRT.anchorMin = new Vector2(stage.LeftEdge, stage.BottomEdge);
        pointerRT.anchorMax = new Vector2(stage.RightEdge, stage.TopEdge);
    }
}
