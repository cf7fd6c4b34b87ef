using ChatServiceClient;
using Turbine;

namespace GameClient
{
	/// <summary>
	/// For Admin GMs - allows GMs to send messages to a Kingdom from within the game.
	/// </summary>
	class ChatAdminCommand : TopLevelAdminCommand
    {
        public override string CommandName
        {
            get { return "kchat"; }
        }

        public override bool ExecuteCommand(string command, AdminInputBox i_ui)
        {
            ChatService chatService = ServiceProvider.Current.GetRequiredService<ChatService>();
            // Strips the name plus one separator character; a bare "kchat" with nothing after it
            // makes Remove throw.
            command = command.Remove(0, this.CommandName.Length + 1);
            chatService.PostKingdomChatMessageDeferred(command);
            // Reports success as soon as the post is queued, without waiting for the deferred
            // result.
            return true;
        }
    }
}
