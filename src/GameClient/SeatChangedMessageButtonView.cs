/*
 * Keeps a message-list button's subject and preview text in step with a seat-of-power owner-change
 * message. Setting Message subscribes to MessageUpdated and refreshes at once. Each refresh looks
 * up the seat's localized name and picks the abdicated template when Owner is Guid.Empty, or the
 * new-owner template otherwise. It then formats the seat name into that template and writes the
 * result back onto the message's Preview.
 */
using GameShared;
using Turbine.Bindings;
using Turbine.Net;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    public class SeatChangedMessageButtonView : NotificationMonoBehaviour
    {
        SoPOwnerChangedMessage message;

        string subjectText = string.Empty;
		string previewText = string.Empty;

        public SeatChangedMessageButtonView() {}

        public SoPOwnerChangedMessage Message
        {
            set 
            { 
                // The subscription and the refresh happen only when SetProperty reports a new
                // value, so assigning the same message twice does not subscribe twice.
                if (SetProperty(ref message, value))
                {
                    this.Message.MessageUpdated += Message_MessageUpdated;
                    Refresh();
                }
            }
            get { return message; }
        }

        private void Message_MessageUpdated(object sender,System.EventArgs e)
        {
            Refresh();
        }

        public string SubjectText
        {
            get { return subjectText; }
            set { if (SetProperty(ref subjectText, value, "Title")) { } }
        }

        public string PreviewText
        {
            get { return previewText; }
            set { SetProperty(ref previewText, value); }
        }

        void Refresh()
        {
			SubjectText = "SEAT_CHANGED_MESSAGE_SUBJECT";

            var metadata = (GameShared.StaticDataProvider.Get<SeatOfPowerTable>()).Get((long)Message.EventData.SeatID);

			// get localized name
			string seatName = LocalizationService.Current.Get(metadata.FriendlyName);
			// This placeholder is always overwritten by one of the two branches below.
			string previewString = "{0}";
			if (Message.EventData.Owner == System.Guid.Empty)
			{
				previewString = LocalizationService.Current.Get("SEAT_CHANGED_MESSAGE_ABDICATED");
			}
			else
			{
				previewString = LocalizationService.Current.Get("SEAT_CHANGED_MESSAGE_PREVIEW");
			}
			
			PreviewText = string.Format(previewString, seatName);
			
			// Copies the text onto the message itself, so the message carries the same preview the
			// button shows.
			Message.Preview = PreviewText;
        }
    }
}
