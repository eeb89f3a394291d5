using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A page of the restore wizard. It passes the wizard's calls on to the handlers that the page
/// registers: Entered when it is shown, Leaving on Next, Entering on Back, Finishing on Finish and
/// Closing when the wizard is closed before its end.
/// </summary>
public class BaseForm : UserControl, IPluginPage
{
	private WizardForm wizard = null;

	/// <summary>
	/// Pages scale with their font as the wizard around them does, so a page laid out for one
	/// font keeps its place beside the wizard's logo under another.
	/// </summary>
	public BaseForm()
	{
		AutoScaleMode = AutoScaleMode.Font;
	}

	public event CancelEventHandler Entered;
	public event NotificationHandler Leaving;
	public event NotificationHandler Entering;
	public event CancelEventHandler Finishing;
	public event CancelEventHandler Closing;

	/// <summary>
	/// The wizard that shows this page: the form it sits in, found the first time it is asked for
	/// (pages ask once they are shown), so worker threads get it without touching the controls.
	/// </summary>
	public WizardForm GetWizard()
	{
		if (wizard == null)
			wizard = FindForm() as WizardForm;
		return wizard;
	}

	public void SetButtons(ButtonFlags flags)
	{
		GetWizard().ApplyButtonFlags(flags);
	}

	/// <summary>
	/// Runs the page's Next handlers; they may cancel the move or rename its target.
	/// </summary>
	public virtual void FireOnNext(MessageCancelEventArgs eventargs)
	{
		if (Leaving != null)
			Leaving(this, eventargs);
	}

	public void OnActivate(CancelEventArgs e)
	{
		if (Entered != null)
			Entered(this, e);
	}

	public void OnNext(MessageCancelEventArgs e)
	{
		FireOnNext(e);
	}

	public void OnBack(MessageCancelEventArgs e)
	{
		if (Entering != null)
			Entering(this, e);
	}

	public void OnFinish(CancelEventArgs e)
	{
		if (Finishing != null)
			Finishing(this, e);
	}

	public void OnClosing(CancelEventArgs e)
	{
		if (Closing != null)
			Closing(this, e);
	}
}
