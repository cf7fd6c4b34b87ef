/*
 * Translates a DataID to a string by returning its Name.
 */
using Turbine;

namespace GameShared.Map
{
    public class SimpleDataIDNameTranslator : IStringIDTranslator<DataID>
    {
        public string Translate(DataID id)
        {
            return id.Name;
        }
    }
}
