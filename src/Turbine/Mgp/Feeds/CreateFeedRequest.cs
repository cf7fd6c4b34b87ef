/*
 * Describes a request to create a feed with a name and an expiry string. Under opt-in
 * serialization only the two annotated fields are written to JSON, as "name" and "expiry". Clone
 * builds a new instance through the protected copy constructor, which a subclass can reuse by
 * overriding Clone.
 */
namespace Turbine.Mgp.Feeds
{
    using System;
    using ComponentModel;
    using Json;
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public class CreateFeedRequest : SealableObject, ICloneable
    {
        [JsonProperty("name")]
        string name;

        public string Name
        {
            get => name;
            // Writes go through SealableObject's SetProperty rather than assigning the field
            // directly.
            set => SetProperty(ref name, value);
        }

        [JsonProperty("expiry")]
        string expiry;

        public string Expiry
        {
            get => expiry;
            set => SetProperty(ref expiry, value);
        }

        public CreateFeedRequest()
        {

        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copy"></param>
        protected CreateFeedRequest(CreateFeedRequest copy)
        {
            Turbine.Guard.Argument.IsNotNull(copy, nameof(copy));

            // Copying through the setters sends the new instance's values through SetProperty like
            // any other write.
            this.Name = copy.Name;
            this.Expiry = copy.Expiry;
        }

        /// <summary>
        /// For ICloneable interface.
        /// </summary>
        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Returns a mutable copy.
        /// </summary>
        public virtual CreateFeedRequest Clone() => new CreateFeedRequest(this);
    }
}
