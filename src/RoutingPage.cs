using System.ComponentModel;

/// <summary>
/// A wizard page whose Next handlers take LabelCancelEventArgs: the label is the name of the page
/// to go to, so a handler that sets it to its own page's name keeps the wizard there.
/// </summary>
public class RoutingPage : BaseForm
{
	private ChangeHandler nextHandlers;

	public void AddNextHandler(ChangeHandler handler)
	{
		nextHandlers += handler;
	}

	public void AddShowHandler(CancelEventHandler handler)
	{
		Entered += handler;
	}

	/// <summary>
	/// Runs the Next handlers with the target page's name as label.
	/// </summary>
	public virtual void ProcessRequest(LabelCancelEventArgs e)
	{
		if (nextHandlers != null)
			nextHandlers(this, e);
	}

	public override void FireOnNext(MessageCancelEventArgs eventargs)
	{
		LabelCancelEventArgs e = new LabelCancelEventArgs();
		e.SetLabel(eventargs.GetMessage());
		e.Cancel = eventargs.Cancel;
		ProcessRequest(e);
		eventargs.SetMessage(e.GetLabel());
		eventargs.Cancel = e.Cancel;
		base.FireOnNext(eventargs);
	}
}
