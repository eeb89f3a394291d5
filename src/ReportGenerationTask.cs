using EllaVanLib.DataBase.AD;

/// <summary>
/// The report generation that ReportFormatter runs in a progress window: a ChangeReportGenerator
/// BuildReport call for step currentStep of stepCount, with the generator reporting to the window.
/// After it ran, OutputPath holds the data file path the report used, AdChanges the directory
/// changes, GpReport the group policy report, and GetReport() the directory report (empty while it
/// failed or was cancelled).
/// </summary>
internal sealed class ReportGenerationTask : EllaVanLib.ProgressTask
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

	public string OutputPath;
	public ADChanges AdChanges;
	public string GpReport;

	public ReportGenerationTask(EllaVanLib.ProgressBarF progressForm, ChangeReportGenerator generator, int currentStep, int stepCount,
		string oldSnapshot, string newSnapshot, string dataFilePath, string errorText, string gpErrorText,
		ref string outputPath, string domainName, ref ADChanges changes, ref string gpReport, bool isManual)
	{
		this.generator = generator;
		generator.ProgressBar = progressForm;
		generator.CurrentStep = currentStep;
		generator.StepCount = stepCount;
		this.oldSnapshot = oldSnapshot;
		this.newSnapshot = newSnapshot;
		this.dataFilePath = dataFilePath;
		this.errorText = errorText;
		this.gpErrorText = gpErrorText;
		this.domainName = domainName;
		this.isManual = isManual;
		OutputPath = outputPath;
		AdChanges = changes;
		GpReport = gpReport;
	}

	public override void Run()
	{
		EllaVanLib.DataBase.GP.GPChanges gpChanges = null;
		ADChanges exchangeChanges = null;
		report = generator.BuildReport(oldSnapshot, newSnapshot, dataFilePath, errorText, gpErrorText, ref OutputPath, domainName,
			ref AdChanges, ref gpChanges, ref exchangeChanges, ref GpReport, isManual, string.Empty);
	}

	/// <summary>The directory report built by Run.</summary>
	public string GetReport()
	{
		return report ?? string.Empty;
	}
}
