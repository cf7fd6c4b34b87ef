/*
 * Runs a phase once per deco type, in the order returned by the metadata table's
 * GetTypesByPriority. One inputs object is reused, and its DecoType is overwritten before each
 * call, so each call sees only the current type.
 */
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using System;
using Turbine;

namespace ToolsShared.MapGeneration
{
    public abstract class PerTypeDecoGenerationPhase : IDecoGenerationPhase
    {
        public virtual void Run(DecoGenerationInputs inputs)
        {
            RunAllTypes(inputs);
        }

        protected void RunAllTypes(DecoGenerationInputs inputs)
        {
            DecoObjectMetadataTable allMetadata = StaticDataProvider.Get<DecoObjectMetadataTable>();
            // With no deco object metadata table loaded, the phase fails before any type runs.
            if (allMetadata == null)
            {
                throw new Exception("Error: no Deco Object metadata table loaded?");
            }

            foreach (DataID decoTypeID in allMetadata.GetTypesByPriority())
            {
                inputs.DecoType = decoTypeID;
                RunPhaseForDecoType(inputs);
            }
        }

        protected abstract void RunPhaseForDecoType(DecoGenerationInputs inputs);
    }
}
