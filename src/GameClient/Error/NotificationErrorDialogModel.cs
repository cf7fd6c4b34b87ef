/*
 * Declares no members of its own beyond those of NotificationModel.
 */
using GameShared;

namespace GameClient.Error
{
    public class NotificationErrorDialogModel : NotificationModel
    {
    }
}
