/// <summary>
/// Signature for handlers that receive a sender and message cancel event arguments.
/// </summary>
public delegate void NotificationHandler(object sender, MessageCancelEventArgs e);
