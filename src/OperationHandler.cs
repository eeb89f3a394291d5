/// <summary>
/// Signature for handlers that receive a sender and validation cancel event arguments.
/// </summary>
public delegate void OperationHandler(object sender, ValidationCancelEventArgs e);
