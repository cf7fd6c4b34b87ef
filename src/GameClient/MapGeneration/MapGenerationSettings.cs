using System.Collections.Generic;
using GameShared.MapGeneration;

namespace GameClient.MapGeneration
{
	/// <summary>
	/// The settings of each map layer for one map generation run; a layer's generator asks for its
	/// settings by the settings interface it needs.
	/// </summary>
	public class MapGenerationSettings : IMapGenerationSettings
	{
		private readonly List<IMapLayerGenerationSettings> layerSettings = new List<IMapLayerGenerationSettings>();

		public void AddLayerSettings<T>(T settings) where T : class, IMapLayerGenerationSettings
		{
			layerSettings.Add(settings);
		}

		/// <summary>
		/// The first added settings that are a T, or null.
		/// </summary>
		public T GetLayerSettings<T>() where T : class, IMapLayerGenerationSettings
		{
			foreach (IMapLayerGenerationSettings settings in layerSettings)
			{
				T found = settings as T;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
