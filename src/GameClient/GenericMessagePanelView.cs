using System;
using GameShared;
using UnityEngine;

namespace GameClient
{
	/// <summary>
	/// Base of the inbox report panels. The panel is initialized with its message; whenever the
	/// message changes or updates, Refresh fills the panel from it, and the message is marked read
	/// once the panel shows it. Location is the map position the report is about.
	/// </summary>
	public class GenericMessagePanelView : PanelView, IInitializable
	{
		protected IMessage message;

		private Vector2 location;

		public virtual void Initialize(object arg, object panelType)
		{
			this.Message = arg as IMessage;
		}

		public IMessage Message
		{
			get { return this.message; }
			set
			{
				IMessage oldMessage = this.message;
				if (this.SetProperty(ref this.message, value))
				{
					if (oldMessage != null)
					{
						oldMessage.MessageUpdated -= this.Message_MessageUpdated;
					}
					if (this.message != null)
					{
						this.message.MessageUpdated += this.Message_MessageUpdated;
					}
					this.Refresh();
				}
			}
		}

		public Vector2 Location
		{
			get { return this.location; }
			set { this.SetProperty(ref this.location, value); }
		}

		private void Message_MessageUpdated(object sender, EventArgs e)
		{
			this.Refresh();
		}

		public override void DidShow()
		{
			base.DidShow();

			// Opening the report marks it read.
			if (this.message != null)
			{
				this.message.Unread = false;
			}
		}

		protected virtual void Refresh()
		{
			// An update while the report is open keeps it marked read.
			if (this.message != null && this.IsShowing)
			{
				this.message.Unread = false;
			}
		}
	}
}
