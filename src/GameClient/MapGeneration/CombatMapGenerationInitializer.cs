/*
 * Gathers the inputs for map generation from three components set in the inspector: a seed, a
 * biome map read through BiomeMapInputComponent, and layer settings from the terrain and deco
 * components. ConstructInputs runs Init on each call, so each call can draw a new random seed and
 * builds a new MapGenToolInputs object. RegisterLoggerMethod and UnregisterLoggerMethod act on the
 * most recent MapGenToolInputs, so ConstructInputs or Init must have run first. A later
 * ConstructInputs replaces the object that holds those registrations.
 */
using GameShared.MapGeneration;
using System;
using UnityEngine;

namespace GameClient.MapGeneration
{
    public class CombatMapGenerationInitializer : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField]
        private BiomeMapInputComponent m_biomeMapInput;
        [SerializeField]
        private TerrainSettingsInputComponent m_terrainSettingsInput;
        [SerializeField]
        private DecoSettingsInputComponent m_decoSettingsInput;
        #endregion

        #region Private Fields
        private MapGenToolInputs m_genInputs;
        #endregion

        #region Serialized Fields
        /// <summary>
        /// The seed to use if m_useRandomSeed is false!
        /// </summary>
        [SerializeField]
        private int m_seed = -1;
        /// <summary>
        /// True if the MapGenTool should use a random seed at generation-time.
        /// </summary>
        [SerializeField]
        private bool m_useRandomSeed = true;
        #endregion

        #region Unity Methods
        public void Start()
        {
        }
        #endregion

        #region Initialization Methods
        public void Init()
        {
            int seed = CreateSeed();
            IBiomeMap biomeMap = m_biomeMapInput.CreateBiomeMapFromInputs();

            MapGenerationSettings mapSettings = new MapGenerationSettings();
            mapSettings.AddLayerSettings<TerrainSettingsInputComponent>(m_terrainSettingsInput);
            mapSettings.AddLayerSettings<DecoSettingsInputComponent>(m_decoSettingsInput);

            // Both input components are stored as layer settings keyed by their own types, next to
            // the seed and the biome map.
            m_genInputs = new MapGenToolInputs(seed, biomeMap, mapSettings);
        }

        private int CreateSeed()
        {
            int useSeed = m_seed;
            // When m_useRandomSeed is true, m_seed is ignored; its default of -1 takes effect only
            // when the flag is cleared in the inspector.
            if (m_useRandomSeed)
            {
                useSeed = GetRandomSeed();
                UnityEngine.Debug.Log("Random seed generated: " + useSeed);
            }
            return useSeed;
        }

        private int GetRandomSeed()
        {
            // The integer overload of Range excludes its maximum, so seeds run from 0 to
            // int.MaxValue - 1 and are never negative.
            return UnityEngine.Random.Range(0, int.MaxValue);
        }
        #endregion

        #region Public Functions
        public void RegisterLoggerMethod(Action<string> logMethod)
        {
            m_genInputs.RegisterLoggerMethod(logMethod);
        }

        public void UnregisterLoggerMethod(Action<string> logMethod)
        {
            m_genInputs.UnregisterLoggerMethod(logMethod);
        }

        public IMapGenerationInputs ConstructInputs()
        {
            Init();
            return m_genInputs;
        }
        #endregion
    }
}
