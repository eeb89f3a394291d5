/// <summary>
/// The base of the wizard pages that run a background job and show its progress (SavingChangesPage,
/// GpoComparisonProgressForm): a RoutingPage.
/// </summary>
public class BackgroundJobPage : RoutingPage
{
	private GpoWizardSettings settings;

	/// <summary>The GPO comparison's settings and state (GpoComparisonProgressForm).</summary>
	public GpoWizardSettings GetSettings()
	{
		return settings;
	}

	public void SetSettings(GpoWizardSettings value)
	{
		settings = value;
	}

	/// <summary>Sets the wizard's buttons after what the page waits for (when the page is in a wizard).</summary>
	public void SetWizardState(WizardState state)
	{
		if (GetWizard() != null)
			SetButtons(state == WizardState.PreProcessGPO_wait ? ButtonFlags.BackNextCancel : ButtonFlags.Cancel);
	}
}
