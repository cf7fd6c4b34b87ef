/*
 * Gives the deco tree binary serializer a byte-valued ID atlas that is fixed at construction; the
 * base class reads it through the overridden IdAtlas property.
 */
using GameShared.Map;
using Turbine;

namespace GameShared.MapGeneration
{
    public class DirectAtlasDecoTreeBinarySerializer : DecoTreeBinarySerializer
    {
        protected override IDataIDAtlas<byte> IdAtlas
        {
            get
            {
                return idAtlas;
            }
        }
        private IDataIDAtlas<byte> idAtlas;

        public DirectAtlasDecoTreeBinarySerializer(IDataIDAtlas<byte> idAtlas) : base()
        {
            this.idAtlas = idAtlas;
        }
    }
}
