/*
 * Static data row holding a notification error's title and message. Each is read from the
 * worksheet column named after its property.
 */
using GameShared.Error;
using Newtonsoft.Json;

namespace GameShared.StaticData
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GenericNotificationErrorData : StaticDataObject
    {

        [JsonProperty]
        [WorksheetField]
        public string Title { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Message { get; private set; }

    }
}
