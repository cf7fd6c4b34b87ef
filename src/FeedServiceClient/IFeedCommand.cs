/*
 * Contract for a command sent over the feed connection, serialized as the required keys command,
 * command_id and data. TData needs a parameterless constructor, and HandleResponse processes the
 * server's reply.
 */
using System;
using Newtonsoft.Json;
using Turbine.Threading.Deferrable;

namespace FeedServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public interface IFeedCommand<TData> where TData : new()
    {
        [JsonProperty(PropertyName = "command", Required = Required.Always)]
        string CommandString { get; }
        [JsonProperty(PropertyName = "command_id", Required = Required.Always)]
        Guid CommandID { get; }
        [JsonProperty(PropertyName = "data", Required = Required.Always)]
        TData Data { get; }
        IPromise HandleResponse(CommandResponse response);
    }
}
