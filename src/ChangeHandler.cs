/// <summary>
/// Signature for handlers that receive a sender and label cancel event arguments.
/// </summary>
public delegate void ChangeHandler(object sender, LabelCancelEventArgs e);
