/*
 * Camera director for one FTUE mode; it adds itself to the FTUE manager's camera collection on
 * initialize and removes itself on destroy.
 */
using GameClient;
using GameShared;
using UnityEngine;

public class FTUECameraDirector : GameCameraDirector
{
	public FTUEMode FTUEMode;

	protected override void Initialize()
	{
		base.Initialize();
		FTUEManager.Current.CameraCollection.RegisterCamera(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		FTUEManager.Current.CameraCollection.UnregisterCamera(this);
	}
}
