/// <summary>
/// Pages that pages jump to with WizardForm.NavigateToTarget. The value is the page's index in the
/// wizard's page list (see Program's restore start): the date range, the source and domain, the
/// change list progress, the change tree, the saving page and the summary.
/// </summary>
public enum NavigationTarget
{
	Start = 0,
	SourceAndDomain = 1,
	Summary = 5
}
