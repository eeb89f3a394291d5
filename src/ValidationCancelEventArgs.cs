using System.ComponentModel;

// The same class stands at the end of UI_Common_PB.cs, which is not in the build yet; when that
// file joins the build, this file goes.
/// <summary>
/// Navigation arguments: the message names the page to go to; a handler may rewrite it (to its own
/// page's name to stay) or set Cancel.
/// </summary>
public sealed class ValidationCancelEventArgs : CancelEventArgs
{
    private string message = null;
    public ValidationCancelEventArgs()
    {
    }

    public string GetValidationMessage() { return message; }
    public void SetValidationMessage(string value) { message = value; }

}
