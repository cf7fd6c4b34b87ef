/*
 * A deco tree serializer that reads its ID atlas from the generation inputs' deco layer each time
 * the atlas is needed, so the layer can be assigned after construction.
 */
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class GeneratedDecoTreeBinarySerializer : DecoTreeBinarySerializer
    {
        protected override IDataIDAtlas<byte> IdAtlas => genInputs.DecoLayer.IDAtlas;

        private DecoGenerationInputs genInputs;
        
        public GeneratedDecoTreeBinarySerializer(DecoGenerationInputs genInputs)
        {
            this.genInputs = genInputs;
        }

    }
}
