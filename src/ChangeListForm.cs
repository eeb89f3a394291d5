/// <summary>
/// Program-wide switch of the wizards that process change lists.
/// </summary>
public static class ChangeListForm
{
	/// <summary>
	/// Set when the wizards are driven by code instead of a person: pages then neither take their
	/// values from their own controls nor move on by themselves, and workers are waited for.
	/// </summary>
	public static bool RunInTestMode = false;
}
