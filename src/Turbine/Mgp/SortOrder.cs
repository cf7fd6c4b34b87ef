/*
 * Sort direction that JSON serializes as "ASC" or "DESC" through SortOrderConverter.
 */
namespace Turbine.Mgp
{
    using Newtonsoft.Json;
    using Turbine.Mgp.Converters;

    [JsonConverter(typeof(SortOrderConverter))]
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
