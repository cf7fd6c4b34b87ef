/*
 * Holds the terrain generation settings edited in the Unity inspector and exposes them through
 * ITerrainLayerMapGenSettings. The inspector writes the serialized fields directly, so there only
 * the Range attributes bound them. Code that uses the property setters gets its own clamping
 * instead: each setter stores the value, then pulls an out-of-range result back to the nearest
 * allowed value. Because comparisons with NaN are false, NaN passes every setter unchanged. The
 * file paths are fixed and read-only.
 */
using System;
using System.Linq;

using UnityEngine;

using GameShared;
using GameShared.Map;

namespace GameClient.MapGeneration
{
	public class TerrainSettingsInputComponent : MonoBehaviour, GameShared.MapGeneration.ITerrainLayerMapGenSettings
	{
		#region Local Parameters
		/** This is the filepath to the terrain generation settings to use. It is a constant path currently. */
		private static readonly string TERRAIN_FILEPATH = "Assets/SharedData/Combat/MapGeneration/Terrain/";
		private static readonly string TERRAIN_CHUNK_FILENAME_PREFIX = "terrain";
		private static readonly string TERRAIN_CHUNK_FILENAME_EXTENSION = ".bytes";
		#endregion // Local Parameters

		#region Unity Editor exposed settings

		[SerializeField]
		[Tooltip("If true, will use Simplex noise to generate the basic terrain. If false, will use Perlin noise. Simplex noise has a less obviously square-based shape, and is a bit faster to compute. It also is more likely to get values near the edges of its range, so you cna set TerrainEdgeTypesMultiplier to a lower value, near 1.0, if you use Simplex noise.")]
		private bool m_useSimplexNoise = true;

		/// <summary>
		/// float.Epsilon as the lower bound keeps the radius above zero, even though it is only
		/// about 1.4e-45.
		/// </summary>
		[SerializeField]
		[Range(float.Epsilon, 1000.0f)]
		[Tooltip("The (approximate) distance between changing terrain types. Values should be in the range 1-1000, but reasonable values are around 5-30. The lower this value, the more noisy the terrain, and the longer it will take to generate.")]
		private float m_averageTerrainTypeRadius = 16.0f;

		[SerializeField]
		[Range(float.Epsilon, 3.0f)]
		[Tooltip("Scales the chance of getting the less common terrain types, compared to the more common 'central' ones. The higher the value, the more common it will be to see terrain types near the edges of the terrain type list for the biome (i.e. terrain 0 and 3 within a biome).")]
		private float m_terrainEdgeTypesMultiplier = 1.5f;

		[SerializeField]
		[Range(1, 10)]
		[Tooltip("How many octaves of frequency should we use for noise? Should be between 2 and 6. The more noise frequencies we generate, the more complex and noisy the terrain will look, but it will take longer to generate.")]
		private int m_numNoiseOctaves = 5;

		[SerializeField]
		[Range(1.0f, 10.0f)]
		[Tooltip("The multiplication of the initial noise frequency at each octave. Should be > 1.0f. The higher this Lacunarity value, the higher the frequency increase for higher octaves of noise, so you will end up with more small, detailed noise areas.")]
		private float m_noiseLacunarity = 2.0f;

		[SerializeField]
		[Range(float.Epsilon, 1.0f)]
		[Tooltip("The multiplication of the initial noise amplitude at each octave. Should be < 1.0f. The lower this Persistence value, the less high-frequency octaves will contribute to the terrain. So, lower values will reduce the noisiness and make larger, smoother areas of terrain.")]
		private float m_noisePersistence = 0.7f;

		[SerializeField]
		[Range(1, 1000)]
		private int m_chunkSizeX = 100;
		[SerializeField]
		[Range(1, 1000)]
		private int m_chunkSizeY = 100;

		[SerializeField]
		[Range(1, 1000)]
		[Tooltip("The maximum number of iterations we are allowed to do to optimize the map.")]
		private int m_maxOptimizationIterations = 50;

		[SerializeField]
		[Range(float.Epsilon, 1)]
		[Tooltip("The step size for multiplying the gradients at each step while optimizing the map. Increasing this will possibly optimize more quickly, but you risk going too far and causing uncontrolled swings in values.")]
		private float m_initialOptimizationSize = 0.15f;

		[SerializeField]
		[Range(0, 2)]
		[Tooltip("The change in optimization step size when not enough progress is being made. Generally, you want to change slowly, around 0.05 to 0.3 (5% to 30%).")]
		private float m_optimizationStepSizeIncrease = 0.1f;

		[SerializeField]
		[Range(0, 1)]
		[Tooltip("The change in optimization step size when the step size is too large and causes an increase in cost. Generally, you want to decrease step size slowly, around 0.1 to 0.5 (10% to 50%)")]
		private float m_optimizationStepSizeDecrease = 0.2f;

		[SerializeField]
		[Range(0, 1)]
		[Tooltip("The amount we want cost to decrease by per step. If we fail to reach this cost decrease, the OptimizationStepSizeIncrease will happen, to try to speed things up.")]
		private float m_desiredPercentCostChange = 0.1f;

		[SerializeField]
		[Range(1, 10)]
		[Tooltip("The maximum allowed multiplier of the initial cost change step. Prevents the desire for faster optimization from taking extremely large steps.")]
		private float m_maxCostChangeComparedToInitial = 1.5f;

		[SerializeField]
		[Range(float.Epsilon, 1)]
		[Tooltip("The minimum allowed multiplier of the initial cost change step. Prevents slowing the optimization down too much, even if costs are increasing a bit.")]
		private float m_minCostChangeComparedToInitial = 0.5f;

		[SerializeField]
		[Range(float.Epsilon, 100)]
		[Tooltip("The maximum allowed cost for constraints, per tile. Once the average cost per tile is lower than this, optimization will end. Generally, we want _all_ constraints satisfied, so this should be very, very small or 0.")]
		private float m_maxAcceptableConstraintViolation = float.Epsilon;

		#endregion // Unity Editor exposed settings

		#region ITerrainLayerMapGenSettings Implementation

		public bool UseSimplexNoise
		{
			get { return m_useSimplexNoise; }
			set { m_useSimplexNoise = value; }
		}

		public float AverageTerrainTypeRadius
		{
			get { return m_averageTerrainTypeRadius; }
			set
			{
				m_averageTerrainTypeRadius = value;

				// Zero or negative radii become float.Epsilon; for example, setting -3 stores
				// about 1.4e-45.
				if (m_averageTerrainTypeRadius <= 0.0f)
				{
					m_averageTerrainTypeRadius = float.Epsilon;
				}
			}
		}

		public float TerrainEdgeTypesMultiplier
		{
			get { return m_terrainEdgeTypesMultiplier; }
			set
			{
				m_terrainEdgeTypesMultiplier = value;

				// A zero or negative multiplier becomes float.Epsilon. There is no upper clamp, so
				// values above the inspector's 3.0 are kept.
				if (m_terrainEdgeTypesMultiplier <= 0.0f)
				{
					m_terrainEdgeTypesMultiplier = float.Epsilon;
				}
			}
		}

		public int NumNoiseOctaves
		{
			get { return m_numNoiseOctaves; }
			set
			{
				m_numNoiseOctaves = value;

				// Only the lower bound is enforced here. Setting 0 stores 1, while setting 20
				// stores 20 despite the inspector's upper limit of 10.
				if (m_numNoiseOctaves < 1)
				{
					m_numNoiseOctaves = 1;
				}
			}
		}

		public float NoiseLacunarity
		{
			get { return m_noiseLacunarity; }
			set
			{
				m_noiseLacunarity = value;

				// Values at or below 1.0 become exactly 1.0, so 0.5 stores 1.0. Larger values pass
				// through with no upper limit.
				if (m_noiseLacunarity <= 1.0f)
				{
					m_noiseLacunarity = 1.0f;
				}
			}
		}

		public float NoisePersistence
		{
			get { return m_noisePersistence; }
			set
			{
				m_noisePersistence = value;

				// Persistence is clamped to the range from float.Epsilon to 1.0. Setting 1.2
				// stores 1.0 and setting 0 stores float.Epsilon.
				if (m_noisePersistence >= 1.0f)
				{
					m_noisePersistence = 1.0f;
				}
				else if (m_noisePersistence <= 0.0f)
				{
					m_noisePersistence = float.Epsilon;
				}
			}
		}
		#endregion // ITerrainLayerMapGenSettings Implementation

		#region IChunkableMapLayerSettings Implementation

		public MapCoord ChunkSize
		{
			get
			{
				return new MapCoord(m_chunkSizeX, m_chunkSizeY);
			}
			set
			{
				// The casts truncate toward zero: 2.7 stores 2, and 0.5 stores 0, which the checks
				// below raise to 1.
				m_chunkSizeX = (int)value.x;
				m_chunkSizeY = (int)value.y;
				if (m_chunkSizeX < 1)
				{
					m_chunkSizeX = 1;
				}
				if (m_chunkSizeY < 1)
				{
					m_chunkSizeY = 1;
				}
			}
		}

		public int MaxOptimizationIterations
		{
			get { return m_maxOptimizationIterations; }
			set
			{
				m_maxOptimizationIterations = value;

				// At least one iteration is always allowed; setting 0 or a negative number stores
				// 1.
				if (m_maxOptimizationIterations < 1)
				{
					m_maxOptimizationIterations = 1;
				}
			}
		}

		public float InitialOptimizationStepSize
		{
			get { return m_initialOptimizationSize; }
			set
			{
				m_initialOptimizationSize = value;

				// A zero or negative step size becomes float.Epsilon, so the step is never exactly
				// zero.
				if (m_initialOptimizationSize <= 0.0f)
				{
					m_initialOptimizationSize = float.Epsilon;
				}
			}
		}

		public float OptimizationStepSizeIncrease
		{
			get { return m_optimizationStepSizeIncrease; }
			set
			{
				m_optimizationStepSizeIncrease = value;

				// Negative increases become 0. There is no upper clamp, so values above the
				// inspector's limit of 2 are kept.
				if (m_optimizationStepSizeIncrease < 0.0f)
				{
					m_optimizationStepSizeIncrease = 0.0f;
				}
			}
		}

		public float OptimizationStepSizeDecrease
		{
			get { return m_optimizationStepSizeDecrease; }
			set
			{
				m_optimizationStepSizeDecrease = value;

				// Clamped to the range 0 to 1; for example, 1.5 stores 1.0 and -0.2 stores 0.
				if (m_optimizationStepSizeDecrease < 0.0f)
				{
					m_optimizationStepSizeDecrease = 0.0f;
				}
				else if (m_optimizationStepSizeDecrease > 1.0f)
				{
					m_optimizationStepSizeDecrease = 1.0f;
				}
			}
		}

		public float DesiredPercentCostChange
		{
			get { return m_desiredPercentCostChange; }
			set
			{
				m_desiredPercentCostChange = value;

				// Clamped to the range 0 to 1, matching the inspector Range; for example, 1.5
				// stores 1.0.
				if (m_desiredPercentCostChange < 0.0f)
				{
					m_desiredPercentCostChange = 0.0f;
				}
				else if (m_desiredPercentCostChange > 1.0f)
				{
					m_desiredPercentCostChange = 1.0f;
				}
			}
		}

		/**
		 * The factor to use to prevent too large steps when the desired percent cost change step is too large.
		 * Must be >= 1.0
		 * So, this is the multiplication factor on OptimizationStepSize at each optimizing step, after (OptimizationStepSize * (1-DesiredPercentCostChange))
		 */
		public float MaxCostChangeComparedToInitial
		{
			get { return m_maxCostChangeComparedToInitial; }
			set
			{
				m_maxCostChangeComparedToInitial = value;

				// Values below 1.0 become 1.0. There is no upper clamp, so values above the
				// inspector's 10 are kept.
				if (m_maxCostChangeComparedToInitial < 1.0f)
				{
					m_maxCostChangeComparedToInitial = 1.0f;
				}
			}
		}

		/**
		 * The factor to use to prevent too small steps when the desired percent cost change step is too large.
		 * Must be <= 1.0, and > 0.
		 * So, this is the multiplication factor on OptimizationStepSize at each optimizing step, after (OptimizationStepSize * (1-DesiredPercentCostChange))
		 */
		public float MinCostChangeComparedToInitial
		{
			get { return m_minCostChangeComparedToInitial; }
			set
			{
				m_minCostChangeComparedToInitial = value;

				// Clamped to the range from float.Epsilon to 1.0; for example, 0 stores
				// float.Epsilon and 2 stores 1.0.
				if (m_minCostChangeComparedToInitial <= 0.0f)
				{
					m_minCostChangeComparedToInitial = float.Epsilon;
				}
				else if (m_minCostChangeComparedToInitial > 1.0f)
				{
					m_minCostChangeComparedToInitial = 1.0f;
				}
			}
		}

		/**
		 * The maximum allowed value of the average constraint cost per tile, before terminating the optimization attempt.
		 * Must be >= 0
		 */
		public float MaxAcceptableConstraintViolation
		{
			get { return m_maxAcceptableConstraintViolation; }
			set
			{
				m_maxAcceptableConstraintViolation = value;

				// Zero is also replaced by float.Epsilon, so an exact zero cannot be stored even
				// though the property's comment allows it.
				if (m_maxAcceptableConstraintViolation <= 0.0f)
				{
					m_maxAcceptableConstraintViolation = float.Epsilon;
				}
			}
		}

		public string Filepath
		{
			// This is a fixed relative path under Assets, and setting it through the interface is
			// not possible.
			get { return TERRAIN_FILEPATH; }
		}
		public string ChunkFilenamePrefix
		{
			get { return TERRAIN_CHUNK_FILENAME_PREFIX; }
		}
		public string ChunkFilenameExtension
		{
			get { return TERRAIN_CHUNK_FILENAME_EXTENSION; }
		}
		#endregion // IChunkableMapLayerSettings Implementation
	}
}
