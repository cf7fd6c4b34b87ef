/*
 * Renders map objects the client has no specific renderer for. Each one gets the same fallback
 * prefab, is placed at terrain height and fades in, and its pooled instances sit under a dedicated
 * parent object.
 */
using System.Collections.Generic;
using GameShared.Map;
using UnityEngine;

namespace GameClient.Map
{
    /// <summary>
    /// The renderer responsible for the things that aren't identified by the client
    /// </summary>
    public class UnknownRenderer : InterruptibleMultiStepRenderer
    {
        public UnknownRenderer() : base(unknownSettings, null)
        {
        }

        protected override UnityEngine.GameObject CreatePoolingParent()
        {
            var result = new UnityEngine.GameObject("Unknown Pool");
            // Pooled instances are kept under this renderer's own GameObject.
            result.transform.SetParent(gameObject.transform);
            return result;
        }

        protected override System.Collections.Generic.IList<IMapObjectRenderStep> InitSteps()
        {
            return new System.Collections.Generic.List<IMapObjectRenderStep>()
            {

                new GetTerrainHeightStep(),
                new FadeStep()
            };
        }

        protected override string GetPrefabName(IMapObject mapObject)
        {
            // Every object gets this prefab, whatever its TypeID.
            return FALLBACK_PREFAB;
        }

        /// <summary>
        /// Static, so it is initialized before any instance constructor passes it to base().
        /// </summary>
        private static readonly InterruptiblePooledRenderer.Settings unknownSettings = new InterruptiblePooledRenderer.Settings
        (
            5,
            1.25f,
            10,
            10,
            2.0f,
            900,
            90,
            1f,
            180,
            "unknown"
        );
    }
}
