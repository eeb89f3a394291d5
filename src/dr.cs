/// <summary>
/// The base of the wizard pages that run a background job and show its progress (SavingChangesPage,
/// GpoComparisonProgressForm): a BaseForm3 page.
/// </summary>
public class dr : BaseForm3
{
}
