using System;
using FeedServiceClient;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	/// <summary>
	/// This message panel view is used by messages that are sent from the feed server.
	/// </summary>
    public class SystemNoticeMessagePanelView : PanelView
    {
		/// <summary>
		/// Feed server notice. Opening it marks it read and asks the server for its full text.
		/// </summary>
		private IMessage message;

		public SystemNoticeMessagePanelView ()
		{
		}

		public IMessage Message
		{
			get { return this.message; }
			set 
			{
				// Null is ignored, so the view always keeps the last message it was given.
				if (value == null)
					return;

				IMessage oldMessage = message;
				// The handler moves from the old message to the new one so that only the current
				// message refreshes this view.
				if (SetProperty(ref this.message, value))
				{
					if (oldMessage != null)
						oldMessage.MessageUpdated -= Message_MessageUpdated;
					
					this.Message.MessageUpdated += Message_MessageUpdated;
					Refresh();
				}
			}
		}

		private void Message_MessageUpdated(object sender, EventArgs e)
		{
			Refresh();
		}
		
		public override void WillShow ()
		{
			base.WillShow ();

			//Asynchronously request any long data we need from the server.
			ServiceProvider.Current.GetRequiredService<FeedService>().RequestLongDataDeferred(this.Message.FeedEventData)
				          .Catch(ex => Logger.Error("Error requesting long data: {0}", ex));
		}
		
		public override void DidShow ()
		{
			base.DidShow ();

			//Mark the message as read when it opens.
			if (this.Message != null)
				this.Message.Unread = false;
		}

		private void Refresh()
		{
			// An update after the view has opened keeps the message marked as read.
			if (this.Message != null)
				this.Message.Unread = false;
		}
    }
}
