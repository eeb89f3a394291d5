using EllaVanLib.DataBase.AD;

/// <summary>
/// The report generation that ReportFormatter runs in a progress window: a ChangeReportGenerator
/// BuildReport call for step firstMode of secondMode, with the generator reporting to the window.
/// After it ran, aij holds the data file path the report used, ail the directory changes, aip the
/// group policy report, and air() the directory report (empty while it failed or was cancelled).
/// </summary>
internal sealed class ax : EllaVanLib.ProgressTask
{
	private readonly ChangeReportGenerator generator;
	private readonly string oldSnapshot;
	private readonly string newSnapshot;
	private readonly string dataFilePath;
	private readonly string errorText;
	private readonly string gpErrorText;
	private readonly string domainName;
	private readonly bool isManual;
	private string report = string.Empty;

	public string aij;
	public ADChanges ail;
	public string aip;

	public ax(EllaVanLib.ProgressBarF progressForm, ChangeReportGenerator generator, int firstMode, int secondMode,
		string oldSnapshot, string newSnapshot, string dataFilePath, string errorText, string gpErrorText,
		ref string result, string domainName, ref ADChanges changes, ref string gpReport, bool isManual)
	{
		this.generator = generator;
		generator.ProgressBar = progressForm;
		generator.CurrentStep = firstMode;
		generator.StepCount = secondMode;
		this.oldSnapshot = oldSnapshot;
		this.newSnapshot = newSnapshot;
		this.dataFilePath = dataFilePath;
		this.errorText = errorText;
		this.gpErrorText = gpErrorText;
		this.domainName = domainName;
		this.isManual = isManual;
		aij = result;
		ail = changes;
		aip = gpReport;
	}

	public override void Run()
	{
		GPChangesHolder holder = new GPChangesHolder();
		ADChanges exchangeChanges = null;
		report = generator.BuildReport(oldSnapshot, newSnapshot, dataFilePath, errorText, gpErrorText, ref aij, domainName,
			ref ail, ref holder.changes, ref exchangeChanges, ref aip, isManual, string.Empty);
	}

	/// <summary>The directory report built by Run.</summary>
	public string air()
	{
		return report ?? string.Empty;
	}

	private sealed class GPChangesHolder
	{
		public EllaVanLib.DataBase.GP.GPChanges changes;
	}
}
