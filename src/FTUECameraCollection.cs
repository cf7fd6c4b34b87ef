using System.Collections.Generic;
using GameClient;
using GameShared;
using UnityEngine;

public class FTUECameraCollection
{
	/// <summary>
	/// One director per tutorial mode, with no split by type.
	/// </summary>
	private Dictionary<FTUEMode, FTUECameraDirector> gameModeToCameraType;

	public FTUECameraCollection()
	{
		this.gameModeToCameraType = new Dictionary<FTUEMode, FTUECameraDirector>();
	}

	public FTUECameraDirector GetActiveCamera()
	{
		return GetCamera(FTUEManager.Current.CurrentMode);
	}

	public FTUECameraDirector GetCamera(FTUEMode gameMode)
	{
		FTUECameraDirector cameraDirector;
		if (!this.gameModeToCameraType.TryGetValue(gameMode, out cameraDirector))
			return null;

		return cameraDirector;
	}

	public void RegisterCamera(FTUECameraDirector cameraDirector)
	{
		gameModeToCameraType[cameraDirector.FTUEMode] = cameraDirector;
	}

	public void UnregisterCamera(FTUECameraDirector cameraDirector)
	{
		// Keeps the key and stores null, so GetCamera then returns null for that mode; a newer
		// director that replaced this one stays registered.
		if (ReferenceEquals(GetCamera(cameraDirector.FTUEMode), cameraDirector))
			gameModeToCameraType[cameraDirector.FTUEMode] = null;
	}
}
