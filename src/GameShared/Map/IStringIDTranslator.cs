/*
 * Converts an ID of type K into a string.
 */
using Newtonsoft.Json;

namespace GameShared.Map
{
    public interface IStringIDTranslator<K>
    {
        string Translate(K id);
    }
}
