/*
 * Paints a minimap texture of the generated terrain. Start registers OnMapGenerated with the
 * generator. That callback asks the terrain for the whole map area, colours one pixel per tile
 * from s_colors, and applies the texture. The finished texture is then placed on this object's
 * material.
 */
using System.Collections.Generic;
using UnityEngine;

using GameShared;
using GameShared.Map;
using Turbine.Threading.Deferrable;

namespace GameClient.MapGeneration
{
	[RequireComponent(typeof(MeshRenderer))]
	public class TerrainMinimapVisualizer : MonoBehaviour
	{
		/// <summary>
		/// Must be assigned in the inspector; if it is null, Start throws.
		/// </summary>
		[SerializeField]
		private CombatMapGenerator _mapGenerator;

		private Texture MainTexture
		{
			set
			{
				// Renderer.material returns this renderer's own material instance, so other
				// objects sharing the material keep their texture.
				this.gameObject.GetComponent<MeshRenderer>().GetComponent<Renderer>().material.mainTexture = value;
			}
		}

		private static readonly Color GRASS = new Color(0.31f, 0.298f, 0.173f);

		/// <summary>
		/// Every GrassN type uses the same GRASS colour, so grass looks the same in all biomes.
		/// </summary>
		static Dictionary<TerrainType, Color> s_colors = new Dictionary<TerrainType, Color>()
		{
			{TerrainType.Grass, GRASS},
			{TerrainType.BiomeOneA, new Color(0.306f, 0.337f, 0.333f)},
			{TerrainType.BiomeOneB, new Color(0.278f, 0.294f, 0.306f)},
			{TerrainType.BiomeOneC, new Color(0.212f, 0.224f, 0.231f)},

			{TerrainType.Grass2, GRASS},
			{TerrainType.BiomeTwoA, new Color(0.392f, 0.404f, 0.373f)},
			{TerrainType.BiomeTwoB, new Color(0.475f, 0.490f, 0.451f)},
			{TerrainType.BiomeTwoC, new Color(0.541f, 0.561f, 0.514f)},

			{TerrainType.Grass3, GRASS},
			{TerrainType.BiomeThreeA, new Color(0.298f, 0.298f, 0.251f)},
			{TerrainType.BiomeThreeB, new Color(0.243f, 0.231f, 0.200f)},
			{TerrainType.BiomeThreeC, new Color(0.216f, 0.204f, 0.176f)},

			{TerrainType.Grass4, GRASS},
			{TerrainType.BiomeFourA, new Color(0.337f, 0.255f, 0.149f)},
			{TerrainType.BiomeFourB, new Color(0.459f, 0.294f, 0.169f)},
			{TerrainType.BiomeFourC, new Color(0.376f, 0.235f, 0.173f)},

			{TerrainType.Grass5, GRASS},
			{TerrainType.BiomeFiveA, new Color(0.239f, 0.224f, 0.137f)},
			{TerrainType.BiomeFiveB, new Color(0.298f, 0.247f, 0.149f)},
			{TerrainType.BiomeFiveC, new Color(0.231f, 0.196f, 0.141f)}
		};

		public void Start()
		{
			// OnMapGenerated runs only when the generator invokes the callback, not on Start
			// itself.
			_mapGenerator.RegisterOnMapGenerated(OnMapGenerated);
		}

		public void OnMapGenerated()
		{
			var terrain = GetGeneratedTerrain();
			GenerateMapTexture(terrain).Then((texture) => MainTexture = texture);
		}

		private IDeferredTerrain GetGeneratedTerrain()
		{
			return _mapGenerator.GetGeneratedTerrain();
		}

		private IPromise<Texture2D> GenerateMapTexture(IDeferredTerrain terrainLayer)
		{
			var mapMaxCoords = terrainLayer.MaxCoords;
			// MaxCoords is inclusive, hence the +1. For example, MaxCoords (99, 49) gives a 100 by
			// 50 texture.
			var mapWidth = (int)(mapMaxCoords.x) + 1;
			var mapHeight = (int)(mapMaxCoords.y) + 1;

			var mapTexture = new Texture2D(mapWidth, mapHeight);
			InitTexture(mapTexture);

			var mapRect = new MapRect(0, 0, mapWidth, mapHeight);
			// The texture is returned only after every pixel has been set and applied, so
			// MainTexture never shows a half-filled map.
			return terrainLayer.GetTerrainInAreaDeferred(mapRect).Then((mapTerrainTypes) =>
			{
				var position = new MapCoord();
				for (var y = 0; y < mapHeight; ++y)
				{
					position.y = y;

					for (var x = 0; x < mapWidth; ++x)
					{
						position.x = x;

						// The terrain array is indexed x first, then y.
						var terrainType = mapTerrainTypes[x, y];
						// Pixel writes are mirrored on both axes. In a 100 by 50 map, tile (0, 0)
						// lands on pixel (99, 49) and tile (99, 49) on pixel (0, 0).
						SetPixelForTerrain(mapTexture, mapWidth - 1, mapHeight - 1, position, GetTerrainColor(terrainType));
					}
				}
				// Apply uploads the pixels set above to the GPU; without it the texture keeps its
				// initial contents.
				mapTexture.Apply();
				return mapTexture;
			});
		}

		private void SetPixelForTerrain(Texture2D texture, int maxX, int maxY, MapCoord coord, Color color)
		{
			texture.SetPixel(maxX - (int)coord.x, maxY - (int)coord.y, color);
		}

		private Color GetTerrainColor(TerrainType type)
		{
			// A terrain type missing from s_colors throws KeyNotFoundException and stops the
			// texture build.
			return s_colors[type];
		}

		private void InitTexture(Texture2D texture)
		{
			texture.name = "Minimap";
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.filterMode = FilterMode.Trilinear;
			// Clamp wrapping keeps edge pixels from bleeding across the opposite border when
			// sampled.
			texture.anisoLevel = 9;
		}
	}
}
