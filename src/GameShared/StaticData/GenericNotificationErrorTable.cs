/*
 * Looks up a notification error's title and message by its error id. When the table has no row for
 * that id, it returns fixed unhandled-error string ids.
 */
using GameShared.Error;
using Newtonsoft.Json;

namespace GameShared.StaticData
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GenericNotificationErrorTable : StaticDataObjectTable<GenericNotificationErrorData>
    {

        private static readonly string UNKNOWN_ERROR_TITLE_ID =  "ID_ERR_UNHANDLED_TITLE";
        private static readonly string UNKNOWN_ERROR_MESSAGE_ID = "ID_ERR_UNHANDLED_DESC";



        /// <summary>
        /// Returns the row's Title as stored. An empty cell is read into a string member as null,
        /// so the result can be null even when a row exists.
        /// </summary>
        public string GetTitle(GenericNotificationErrorStatus error)
        {
            GenericNotificationErrorData data;
            if( !TryGet( error.ErrorID, out data ) )
            {
                return UNKNOWN_ERROR_TITLE_ID;
            }

            return data.Title;
        }

        public string GetMessage(GenericNotificationErrorStatus error)
        {
            GenericNotificationErrorData data;
            if( !TryGet( error.ErrorID, out data ) )
            {
                return UNKNOWN_ERROR_MESSAGE_ID;
            }
            
            return data.Message;
        }
        
    }
}
