/*
 * Contract for a category that exposes its messages as a notifying list.
 */
using Turbine.Collections;

public interface IMessageCategory {
    NotifyList<GameClient.Message> Messages { get; set; }
}
