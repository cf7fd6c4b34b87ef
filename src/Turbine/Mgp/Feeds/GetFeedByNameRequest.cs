/*
 * Request that carries a feed name, serialized as JSON "name" under opt-in serialization. Clone
 * returns an independent copy built by the protected copy constructor, which subclasses can reuse
 * when they override Clone.
 */
namespace Turbine.Mgp.Feeds
{
    using System;
    using ComponentModel;
    using Json;
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public class GetFeedByNameRequest : SealableObject, ICloneable
    {
        [JsonProperty("name")]
        string name;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
}

        public GetFeedByNameRequest()
        {

        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copy"></param>
        protected GetFeedByNameRequest(GetFeedByNameRequest copy)
        {
            Turbine.Guard.Argument.IsNotNull(copy, nameof(copy));

            // Assigning through the setter sends the copied name through SetProperty, the same
            // path as any other write.
            this.Name = copy.Name;
        }

        /// <summary>
        /// For ICloneable interface.
        /// </summary>
        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Returns a mutable copy.
        /// </summary>
        public virtual GetFeedByNameRequest Clone() => new GetFeedByNameRequest(this);
    }
}
