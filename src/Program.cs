using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;

using ADCRLib;
using ADCRLib.ConfigFileEngine;

/// <summary>
/// The program's start. With no argument it opens the configuration dialog on the stored task;
/// the scheduled task's command line runs the collection; one-word arguments open the other windows.
/// </summary>
public static class Program
{
	/// <summary>Names of the three reports (directory, group policy, mail server); also their database folders.</summary>
	public static readonly string DirectoryProductName = "Directory Changes";
	public static readonly string GroupPolicyProductName = "Group Policy Changes";
	public static readonly string MailServerProductName = "Mail Server Changes";

	/// <summary>Name of the scheduled task of a domain; {0} is the encoded domain name.</summary>
	public static readonly string TaskNameFormat = "Security change collection {0}";

	/// <summary>Database ids of the three reports and the database version they need.</summary>
	public const int DirectoryProductId = 1;
	public const int GroupPolicyProductId = 2;
	public const int MailServerProductId = 3;
	public const int DatabaseVersion = 1;

	private static EllaVanLib.LicenseHelper license;

	/// <summary>The licence read from the licence store (stubs/License: no key is installed, so it refuses).</summary>
	public static EllaVanLib.LicenseHelper License
	{
		get
		{
			if (license == null)
				license = new EllaVanLib.LicenseHelper();
			return license;
		}
	}

	/// <summary>The full edition runs only under a valid licence.</summary>
	public static bool IsFullVersion
	{
		get { return License.IsValid; }
	}

	/// <summary>Module flags: the directory, mail-server and group-policy reports each need the licence.</summary>
	public static bool IsAdcrEnabled
	{
		get { return License.IsValid; }
	}

	public static bool IsEcrEnabled
	{
		get { return License.IsValid; }
	}

	/// <summary>More detail in the trace: the appSetting HighTraceLevel of the program's .config.</summary>
	public static bool HighTraceLevel
	{
		get
		{
			bool value;
			return bool.TryParse(ConfigurationManager.AppSettings["HighTraceLevel"], out value) && value;
		}
	}

	/// <summary>The task in use: the one the dialog edits or the scheduled run collects.</summary>
	public static CTaskInfo CurrentTaskInfo;

	/// <summary>The domains that have a stored task.</summary>
	public static List<string> TaskNames
	{
		get { return TaskInfoXMLManager.GetTaskNames(); }
	}

	/// <summary>The stored task of a domain; a new task for that domain when none is stored.</summary>
	public static CTaskInfo GetTaskInfo(string taskName)
	{
		return TaskInfoUpgradeManager.LoadTask(taskName);
	}

	[STAThread]
	public static int Main(string[] args)
	{
		if (args.Length > 0 && CmdLineParser.GetTaskFile(args[0]) != null)
		{
			// ---- The scheduled task's command line (CmdLineParser.GenerateCmdLine): the collection run.
			// It needs no display.
			Trace.TraceInformation("Collection run for " + CmdLineParser.GetTaskFile(args[0]));
			ReportCoordinator coordinator = new ReportCoordinator();
			coordinator.RunCollection(TaskArguments(args[0]));
			coordinator.CloseConnections();
			return 0;
		}

		// ---- The licence modes need no display either: licensecheck mails the licence-status report
		// of a task (the task argument, else the stored task); licensememory is the background run's
		// licence check, which mails it when it is due.
		if (args.Length > 0 && (args[0].ToLowerInvariant() == "licensecheck" || args[0].ToLowerInvariant() == "licensememory"))
			return RunLicenseMode(args, args[0].ToLowerInvariant() == "licensememory");

		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);

		if (args.Length == 0)
		{
			// The configuration dialog on the stored task (defaults on the first start).
			CurrentTaskInfo = TaskInfoUpgradeManager.LoadCurrentTask();
			Application.Run(new MainForm(CurrentTaskInfo));
			return 0;
		}

		// ---- One-word arguments: each mode or window that nothing else opens adds its case here
		// (and a row in the README).
		switch (args[0].ToLowerInvariant())
		{
			case "policy":
				// The group-policy wizard's pages on the task's domain in the Group Policy stand-in.
				return PolicyWizardForm.Run(PolicyWizardForm.TaskDomain());
			case "gpocompare":
				// The GPO comparison: a new group-policy snapshot compared with the previous one.
				return GpoChangesPage.Run();
			case "selection":
				// The SelectionDialog example: two customizations, the choice printed.
				return SelectionDialogExample.Run();
			case "restore":
				// The restore wizard: roll back directory changes between two snapshots.
				Application.Run(CreateRestoreWizard());
				return 0;
			case "scheduler":
				// The scheduler window on the stored task: domain, snapshot folder, months kept and
				// account; OK creates or updates the job in the Task Scheduler stand-in (named for the
				// task's domain while none is set up).
				CurrentTaskInfo = TaskInfoUpgradeManager.LoadCurrentTask();
				CurrentTaskInfo.strSavePath = CurrentTaskInfo.StrCurrentSavePath;
				if (string.IsNullOrEmpty(EllaVanLib.TaskScheduler.CScheduledTaskMaster.GetJobName()))
					EllaVanLib.TaskScheduler.CScheduledTaskMaster.SetJobName(string.Format(TaskNameFormat, sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(CurrentTaskInfo.strDomainName)));
				Application.Run(new SchedulerForm(CurrentTaskInfo));
				return 0;
			case "compare":
				// The snapshot comparison window on the stored tasks: Generate writes the report of two
				// of a task's snapshots beside them.
				SnapshotComparisonForm comparison = new SnapshotComparisonForm(TaskNames);
				if (comparison.CanProceed)
					Application.Run(comparison);
				return 0;
			default:
				Console.Error.WriteLine("Unknown argument: " + args[0]);
				return 1;
		}
	}

	/// <summary>The group-policy report shows who, when and where (its module needs the licence).</summary>
	public static bool buf
	{
		get { return License.IsValid; }
	}

	/// <summary>Resolves the SIDs that reports show as account names.</summary>
	public static EllaVanLib.ADChangeSecure ChangeSecureHelper = new EllaVanLib.ADChangeSecure();

	/// <summary>
	/// The stored task of a domain with its snapshot folder in use filled in (the default folder
	/// while none is set), as the restore wizard reads snapshots with it.
	/// </summary>
	public static CTaskInfo GetSnapshotSettings(string taskName)
	{
		CTaskInfo taskInfo = GetTaskInfo(taskName);
		taskInfo.strSavePath = taskInfo.StrCurrentSavePath;
		return taskInfo;
	}

	/// <summary>The product the licence counts items for (the directory report's code).</summary>
	public static string bus
	{
		get { return sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spAdcr); }
	}

	/// <summary>The collection argument of a task file, as ReportCoordinator reads it (switch, then path, unquoted).</summary>
	static string[] TaskArguments(string argument)
	{
		return new string[] { CmdLineParser.TaskSwitch + CmdLineParser.GetTaskFile(argument) };
	}

	/// <summary>
	/// The licence modes: the task is the second argument (a collection argument) or else the
	/// stored task of the configuration dialog, which must have been saved.
	/// </summary>
	static int RunLicenseMode(string[] args, bool sharedMemory)
	{
		string argument;
		if (args.Length > 1 && CmdLineParser.GetTaskFile(args[1]) != null)
		{
			argument = args[1];
		}
		else
		{
			string taskFile = TaskInfoXMLManager.GetTaskFilePath(TaskInfoUpgradeManager.LoadCurrentTask().strDomainName);
			if (!System.IO.File.Exists(taskFile))
			{
				Console.Error.WriteLine("No saved task: save one in the configuration dialog first.");
				return 1;
			}
			argument = CmdLineParser.TaskSwitch + taskFile;
		}
		ReportCoordinator coordinator = new ReportCoordinator();
		if (sharedMemory)
			coordinator.CheckLicenseAndSharedMemory(TaskArguments(argument));
		else
			coordinator.RunLicenseCheck(TaskArguments(argument));
		return 0;
	}

	/// <summary>
	/// The restore wizard with its pages in the order their navigation counts them
	/// (NavigationTarget, WizardForm's Back): period, source and domain, building the list of
	/// changes, the changes to roll back, rolling them back, summary.
	/// </summary>
	public static WizardForm CreateRestoreWizard()
	{
		return new WizardForm(new List<IPluginPage>
		{
			new DateRangeForm(),
			new RestoreForm(),
			new RestoreProgressPanel(),
			new ADChangesForm(),
			new SavingChangesPage(),
			new SummaryPage()
		});
	}
}
