using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A page of the policy wizard (PolicyWizardForm). It reaches the wizard's shared data, names the
/// page to follow it, and holds the handlers that the wizard raises on navigation: activation when
/// the page is shown, next and validate when the user moves on, back when the user goes back. Each
/// handler registered adds to the list the wizard raises.
/// </summary>
public class PolicyWizardPage : UserControl
{
	private PolicyWizardData wizardData;
	private PageId nextPage = PageId.Finish;
	private OperationHandler nextHandlers;
	private OperationHandler validateHandlers;
	private OperationHandler backHandlers;
	private CancelEventHandler activateHandlers;

	public PolicyWizardPage()
	{
	}

	/// <summary>The wizard's shared data (set by the wizard before the page is shown).</summary>
	public PolicyWizardData GetWizardData() { return wizardData; }
	public void SetWizardData(PolicyWizardData value) { wizardData = value; }

	/// <summary>The page that Next leads to unless a handler names another.</summary>
	public void SetNextPage(PageId page) { nextPage = page; }
	public PageId GetNextPage() { return nextPage; }

	public void RegisterValidateHandler(OperationHandler handler) { validateHandlers += handler; }
	public void RegisterNextHandler(OperationHandler handler) { nextHandlers += handler; }
	public void RegisterBackHandler(OperationHandler handler) { backHandlers += handler; }
	public void RegisterActivateHandler(CancelEventHandler handler) { activateHandlers += handler; }

	/// <summary>Raised when the page is shown; false when a handler cancelled.</summary>
	public bool RaiseActivate()
	{
		CancelEventArgs e = new CancelEventArgs();
		if (activateHandlers != null)
			activateHandlers(this, e);
		return !e.Cancel;
	}

	/// <summary>Raised on Next: the next handlers, then the validate handlers, unless one cancelled.</summary>
	/// <param name="target">The name of the page the wizard would show; handlers may rename it.</param>
	public ValidationCancelEventArgs RaiseNext(string target)
	{
		ValidationCancelEventArgs e = new ValidationCancelEventArgs();
		e.SetValidationMessage(target);
		if (nextHandlers != null)
			nextHandlers(this, e);
		if (!e.Cancel && validateHandlers != null)
			validateHandlers(this, e);
		return e;
	}

	/// <summary>Raised on Back.</summary>
	public ValidationCancelEventArgs RaiseBack(string target)
	{
		ValidationCancelEventArgs e = new ValidationCancelEventArgs();
		e.SetValidationMessage(target);
		if (backHandlers != null)
			backHandlers(this, e);
		return e;
	}
}
