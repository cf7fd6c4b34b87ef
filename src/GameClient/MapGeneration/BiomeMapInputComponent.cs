/*
 * Turns a biome texture set in the inspector into an IBiomeMap. Awake pairs m_colorList and
 * m_biomeList by index into a color-to-biome table and builds a TextureBiomeMapReader from it.
 * CreateBiomeMapFromInputs then hands m_biomeTexture to that reader, so Awake or InitReader must
 * have run first.
 */
using System.Collections.Generic;
using GameShared.MapGeneration;
using UnityEngine;

namespace GameClient.MapGeneration
{
    public class BiomeMapInputComponent : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField]
        private Color[] m_colorList;
        [SerializeField]
        private Biome[] m_biomeList;
        [SerializeField]
        private Texture2D m_biomeTexture;
        #endregion

        #region Private Fields
        TextureBiomeMapReader m_biomeTextureReader;
        #endregion

        #region Unity Methods
        public void Awake()
        {
            InitReader();
        }
        #endregion

        public void InitReader()
        {
            // A length mismatch is only logged and construction still goes ahead.
            if (m_colorList.Length != m_biomeList.Length)
            {
                Debug.LogError("Error: Color list and Biome list must have the same number of entries.");
            }

            m_biomeTextureReader = new TextureBiomeMapReader(ConstructBiomeMapping());
        }

        private KeyValuePair<Color, Biome>[] ConstructBiomeMapping ()
        {
            // The table has one entry per color, so color i maps to biome i, and any biomes beyond
            // the color count are not used.
            KeyValuePair<Color, Biome>[] mapping = new KeyValuePair<Color, Biome>[m_colorList.Length];

            for (int i = 0; i < m_colorList.Length; i++)
            {
                mapping[i] = new KeyValuePair<Color, Biome>(m_colorList[i], m_biomeList[i]);
            }

            return mapping;
        }

        #region Public Functions
        public IBiomeMap CreateBiomeMapFromInputs ()
        {
            return m_biomeTextureReader.MakeBiomeMapFromTexture(m_biomeTexture);
        }
        #endregion
    }
}
