/*
 * Builds a grayscale texture of fractal noise and shows it on this object's mesh. Start creates
 * the texture and runs the steps in a fixed order: set sampling options, fill every pixel from a
 * freshly seeded multi-octave simplex noise, then assign the texture to the renderer's material.
 * Each pixel's brightness is the noise value at that pixel's integer coordinate.
 */
using UnityEngine;
using GameShared.Map;
using GameShared.MapGeneration;

namespace GameClient.CombatMapGeneration {
    [RequireComponent(typeof(MeshRenderer))]
    public class NoiseVisualizer : MonoBehaviour {
        private const int TEXTURE_RESOLUTION = 256;

        [SerializeField] private float m_frequency = 10f;

        public void Start() {
            // The last argument asks for mipmaps, which the trilinear filter set in InitTexture
            // blends between.
            Texture2D texture = new Texture2D(TEXTURE_RESOLUTION, TEXTURE_RESOLUTION, TextureFormat.ARGB32, true);
            InitTexture(texture);
            CreateNoise(texture);
            SetTexture(texture);
        }

        private void InitTexture(Texture2D texture) {
            texture.name = "Noise Texture";
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 9;
        }

        private void CreateNoise(Texture2D texture) {
            var noise = GetNoiseImplementation();

            var height = texture.height;
            var width = texture.width;
            for(int y = 0; y < height; ++y) {
                for(int x = 0; x < width; ++x) {
                    texture.SetPixel(x, y, GetPixelColor(x, y, noise));
                }
            }
            // SetPixel only edits the CPU-side copy, so Apply uploads the pixels to the GPU; it
            // also rebuilds the mipmaps.
            texture.Apply();
        }

        private INoise GetNoiseImplementation() {
            var noiseMaker = new MultiOctaveNoise<SimplexNoise>(5, m_frequency, lacunarity: 2f, persistence: 0.5f);
            // A new random seed on each Start gives a different pattern every run.
            noiseMaker.SetSeed(UnityEngine.Random.Range(0, int.MaxValue));
            return noiseMaker;
        }

        private Color GetPixelColor(int x, int y, INoise noise) {
            var power = noise.GetNoise(new MapCoord(x, y), 1f);
            return new Color(power, power, power);
        }

        private void SetTexture(Texture2D texture) {
            var renderer = GetComponent<MeshRenderer>();
            // Reading renderer.material gives this renderer its own material instance, so other
            // objects sharing the material keep their texture.
            renderer.material.mainTexture = texture;
        }
    }
}
