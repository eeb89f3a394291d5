/*
 * Tests the reporting chain, both whole and in parts. Scheduled runs start the program as a
 * separate mono process and mail their reports through a local SMTP server that keeps .eml files.
 * Other tests cover report generation from snapshot files, filtering of change lists, HTML report
 * assembly, loading of error files and mail sending. Helpers build a saved task, start the program
 * and read the mails back by recipient; a random recipient and a fresh temp folder keep one run's
 * results apart from another's. Several tests set the static Program.CurrentTaskInfo before
 * calling report code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using ADCRLib.Reporting;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using sessioninterfaces.ErrorProcessing;
using Xunit;

public class ReportTests
{
	static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "reporttest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	static string MailFolder()
	{
		// The mail folder is found in this order: the path stored in smtp.maildir under the stubs
		// folder, if that file exists, and otherwise its mail subfolder. The stubs folder comes
		// from SECURITY_STUBS_DIR, or /tmp/security-stubs when the variable is empty.
		string stubs = Environment.GetEnvironmentVariable("SECURITY_STUBS_DIR");
		if (string.IsNullOrEmpty(stubs))
			stubs = "/tmp/security-stubs";
		string saved = Path.Combine(stubs, "smtp.maildir");
		return File.Exists(saved) ? File.ReadAllText(saved).Trim() : Path.Combine(stubs, "mail");
	}

	/// <summary>The mails the stand-in kept for a recipient, oldest first.</summary>
	static List<string> MailsTo(string recipient)
	{
		List<string> mails = new List<string>();
		string[] files = Directory.GetFiles(MailFolder(), "*.eml");
		// The list follows the ordinal order of the file names; the scheduled-run test reads
		// mails[0] as the first run's mail.
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string file in files)
		{
			string text = File.ReadAllText(file);
			// A plain substring match on the X-Rcpt-To header; the random part of each recipient
			// keeps other tests' mails from matching.
			if (text.Contains("X-Rcpt-To: " + recipient))
				mails.Add(text);
		}
		return mails;
	}

	/// <summary>A task saved as the configuration dialog saves it, and its scheduled command line.</summary>
	static string SaveTask(string folder, string recipient)
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = Path.Combine(folder, "save");
		task.strSmtpServer = "127.0.0.1";
		task.nSmtpPort = 2525;
		task.strSmtpUser = "security@test.local";
		task.lstAdminAddrs.Add(recipient);
		string file = Path.Combine(folder, "test.local.xml");
		new TaskInfoXMLManager().SaveTaskInfo(file, task);
		// The switch and the path are joined without a space; Start passes them as one quoted
		// argument.
		return CmdLineParser.TaskSwitch + file;
	}

	static void Start(params string[] args)
	{
		// Runs the assembly that holds Program under mono, wrapping each argument in double quotes
		// so paths stay single arguments.
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
		start.UseShellExecute = false;
		using (Process process = Process.Start(start))
		{
			// Waits at most 180000 ms (three minutes), then requires exit code 0.
			Assert.True(process.WaitForExit(180000));
			Assert.Equal(0, process.ExitCode);
		}
	}

	static void SetPhone(string value)
	{
		using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry("test.local", "cn=Carol Clerk,ou=Users,dc=test,dc=local"))
		{
			entry.Properties["telephoneNumber"].Value = value;
			entry.CommitChanges();
		}
	}

	[Fact]
	public void ScheduledRunTwiceMailsTheChangedAttributeWithOldAndNewValue()
	{
		string folder = NewFolder();
		string recipient = "run-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.local";
		string argument = SaveTask(folder, recipient);
		// Random values, so that a match in the mail text can only come from this run.
		string before = "phone " + Guid.NewGuid().ToString("N");
		string after = "phone " + Guid.NewGuid().ToString("N");
		SetPhone(before);
		Start(argument);
		SetPhone(after);
		// Makes the second run start more than a second after the first, so its snapshot time
		// differs.
		System.Threading.Thread.Sleep(1100);
		Start(argument);

		List<string> mails = MailsTo(recipient);
		Assert.Equal(2, mails.Count);
		// The first run has no earlier snapshot to compare against, so its mail must not carry the
		// old value.
		Assert.DoesNotContain(before, mails[0]);
		Assert.Contains("test.local/Users/Carol Clerk", mails[1]);
		Assert.Contains("telephonenumber", mails[1]);
		// The second mail lists the old value ahead of the new one.
		Assert.True(mails[1].IndexOf(before) >= 0 && mails[1].IndexOf(before) < mails[1].IndexOf(after));
		Directory.Delete(folder, true);
	}

	[Fact]
	public void LicenceArgumentsEachMailTheLicenceStatus()
	{
		string folder = NewFolder();
		string recipient = "licence-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.local";
		string argument = SaveTask(folder, recipient);
		// Each licence argument is a separate run, and each run has to send one mail with the
		// licence status text.
		Start("licensecheck", argument);
		Start("licensememory", argument);

		List<string> mails = MailsTo(recipient);
		Assert.Equal(2, mails.Count);
		foreach (string mail in mails)
			Assert.Contains(MessageText.bks() + MessageText.bku(), mail);
		Directory.Delete(folder, true);
	}

	static string WriteSnapshot(string folder, DateTime time, string phone)
	{
		// A minimal snapshot: one user object with one telephoneNumber value, named from its time
		// like any other snapshot file.
		string file = Path.Combine(folder, ADSnapshot.ConstructFileName(time));
		File.WriteAllText(file, "<ADSnapshot domain=\"test.local\"><Object dn=\"cn=Dan,ou=Users,dc=test,dc=local\" guid=\"g1\" class=\"user\">"
			+ "<Property name=\"telephoneNumber\"><Value>" + phone + "</Value></Property></Object></ADSnapshot>");
		return file;
	}

	[Fact]
	public void GenerateReportInItsProgressWindowListsTheSnapshotChange()
	{
		string folder = NewFolder();
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = folder;
		Program.CurrentTaskInfo = task;
		string older = WriteSnapshot(folder, new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), "111");
		string newer = WriteSnapshot(folder, new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc), "222");
		string output = null;
		string gpReport = null;
		ADChanges changes = null;

		// The report text is returned, the changes argument is filled with the one changed object,
		// and gpReport is set even though no policy data was given.
		string report = ReportFormatter.GenerateReport(new ChangeReportGenerator(), older, newer, newer, string.Empty, string.Empty, ref output, "test.local", ref changes, ref gpReport, false);

		Assert.Contains("test.local/Users/Dan", report);
		Assert.True(report.IndexOf("111") >= 0 && report.IndexOf("111") < report.IndexOf("222"));
		Assert.Single(changes.changes);
		Assert.NotNull(gpReport);
		Directory.Delete(folder, true);
	}

	static ADChangeElem Change(string path, ChangeType type, string property, string oldValue, string newValue, bool fromAuditLog)
	{
		ADChangeElem change = new ADChangeElem();
		change.strObjectPath = path;
		change.strObjectType = "user";
		change.ctChangeType = type;
		// fromAuditLog sets bIsExchangeAAL, the flag the filtering tests check against.
		change.bIsExchangeAAL = fromAuditLog;
		ADChangeDetails detail = new ADChangeDetails();
		// The short and full property names are the same, so checks on either one match.
		detail.strPropName = detail.strPropName_Full = property;
		detail.strOldVal = oldValue;
		detail.strNewVal = newValue;
		change.arrDetails.Add(detail);
		return change;
	}

	[Fact]
	public void CompareAdChangesReportsTheDirectoryChangesWithoutTheAuditLogOnes()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = NewFolder();
		Program.CurrentTaskInfo = task;
		ADChanges changes = new ADChanges();
		changes.changes.Add(Change("test.local/Users/Eve", ChangeType.Modified, "title", "clerk", "head clerk", false));
		changes.changes.Add(Change("Mailbox Eve", ChangeType.Modified, "IssueWarningQuota", "1GB", "2GB", true));
		string output = null;

		// The flagged change is dropped from the report and also from the list passed in, which is
		// left with one element.
		string report = new ChangeReportGenerator().CompareAdChanges(string.Empty, string.Empty, ref output, "test.local", false, string.Empty, changes);

		Assert.Contains("head clerk", report);
		Assert.DoesNotContain("IssueWarningQuota", report);
		Assert.Single(changes.changes);
		Directory.Delete(task.strSavePath, true);
	}

	[Fact]
	public void HtmlReportPutsTheDatabaseErrorThenErrorsThenWarningsBeforeTheBodyEndEachOnce()
	{
		HtmlReport report = new HtmlReport();
		// An empty report renders as an empty string, without any wrapper.
		Assert.Equal(string.Empty, report.ToString());
		// Content ends with the closing text from bkt(); the assertions expect the errors to be
		// inserted before it.
		report.Content = "start" + MessageText.bkt();
		report.Errors.Add(new EllaVanError(ErrorTypes.Warning, "w1", "test.local"));
		report.Errors.Add(new EllaVanError(ErrorTypes.Error, "e1", "test.local"));
		report.Errors.Add(new EllaVanError(ErrorTypes.Error, "e1", "test.local"));
		report.DataBaseError = new EllaVanError(ErrorTypes.Error, "db", "test.local");

		string text = report.ToString();

		Assert.StartsWith("start", text);
		Assert.EndsWith(MessageText.bkt(), text);
		// The order is: the database error, then errors, then warnings; the duplicate e1 appears
		// only once.
		Assert.True(text.IndexOf("db") < text.IndexOf("e1") && text.IndexOf("e1") < text.IndexOf("w1"));
		Assert.Equal(text.IndexOf("e1"), text.LastIndexOf("e1"));
	}

	[Fact]
	public void AFailedSendIsOnlyInLastErrorAndEmptyAddressesAreSkipped()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSmtpServer = "127.0.0.1";
		// Port 1 on the loopback address is used so that any real send fails.
		task.nSmtpPort = 1;
		task.strSmtpUser = "security";
		task.lstAdminAddrs.Add(string.Empty);
		ReportWriter writer = new ReportWriter();

		// The only address is empty, so it is skipped and no send is tried. The call returns true,
		// and LastError stays empty.
		Assert.True(writer.SendReportsMail(task, string.Empty, string.Empty, "body", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty));
		Assert.Equal(string.Empty, writer.LastError);

		task.lstAdminAddrs.Add("nobody@test.local");
		// With a real address the send fails, but the method still returns true; the failure shows
		// only in LastError.
		Assert.True(writer.SendReportsMail(task, string.Empty, string.Empty, "body", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty));
		Assert.NotEqual(string.Empty, writer.LastError);
	}

	[Fact]
	public void OnlyAFullEditionTaskWithinItsReportPeriodSkipsTheSnapshot()
	{
		CTaskInfo task = new CTaskInfo();
		DateTime start = new DateTime(2026, 12, 13, 1, 30, 0);
		// A default task collects. A full-edition task with the same start time does not, unless
		// the last argument forces collection or the start times differ by a day.
		Assert.True(ADCRLib.RealTime.StringFunctions.isFullOrFastCollection(task, start, start, false));
		task.mbFullVersion = true;
		Assert.False(ADCRLib.RealTime.StringFunctions.isFullOrFastCollection(task, start, start, false));
		Assert.True(ADCRLib.RealTime.StringFunctions.isFullOrFastCollection(task, start, start, true));
		Assert.True(ADCRLib.RealTime.StringFunctions.isFullOrFastCollection(task, start, start.AddDays(-1), false));
		// 90 means 01:30. Since 01:29 comes before that day's 01:30, the current period is taken
		// to have started at 01:30 the day before.
		Assert.Equal(start.AddDays(-1), ADCRLib.RealTime.FileFunctions.GetCurrentStartTime(start.AddMinutes(-1), 90));
	}

	[Fact]
	public void DuplicateChangesJoinTheirAuthorsAndDetails()
	{
		ADChanges changes = new ADChanges();
		ADChangeElem first = Change("test.local/Users/Eve", ChangeType.Modified, "title", "a", "b", false);
		// This path differs from the first only in case and is merged into the first change. The
		// Deleted change stays separate, which leaves two elements, one modified and one removed.
		ADChangeElem second = Change("TEST.LOCAL/Users/Eve", ChangeType.Modified, "mail", "x", "y", false);
		second.hWhoChanged["TEST\\admin"] = DateTime.UtcNow;
		changes.changes.Add(first);
		changes.changes.Add(second);
		changes.changes.Add(Change("test.local/Users/Eve", ChangeType.Deleted, "title", "b", string.Empty, false));

		new ADChangeCompare().FilterDuplicateChanges(changes);

		Assert.Equal(2, changes.changes.Count);
		Assert.Equal(2, first.arrDetails.Count);
		// The merged change brings its author along with its detail.
		Assert.True(first.hWhoChanged.ContainsKey("TEST\\admin"));
		Assert.Equal(1, changes.modified);
		Assert.Equal(1, changes.removed);
	}

	[Fact]
	public void ErrorFileWarningsAreTaggedAndEachMessageLoadsOnce()
	{
		string folder = NewFolder();
		string file = Path.Combine(folder, "run.err");
		// The blank line is skipped, the repeated line loads once and the Warning prefix is
		// stripped. The missing second file adds nothing and raises no error.
		File.WriteAllLines(file, new[] { "no audit", "", "Warning: slow controller", "no audit" });

		List<EllaVanError> errors = new ErrorsMngr(new ADErrorStringParser()).LoadErrorsFromFiles("test.local", new[] { file, Path.Combine(folder, "missing.err") });

		Assert.Equal(2, errors.Count);
		Assert.Equal(ErrorTypes.Error, errors[0].Type);
		Assert.Equal(ErrorTypes.Warning, errors[1].Type);
		Assert.Equal("slow controller", errors[1].Message);
		Directory.Delete(folder, true);
	}

	[Fact]
	public void ExtractByObjectTypeMovesTheMatchingChangesIgnoringCase()
	{
		ADChanges changes = new ADChanges();
		changes.changes.Add(Change("a", ChangeType.Modified, "p", "1", "2", false));
		ADChangeElem group = Change("b", ChangeType.Added, "p", "", "2", false);
		group.strObjectType = "Group";
		changes.changes.Add(group);

		// The type is matched without regard to case. The matching change is moved out of the
		// source list, not copied.
		ADChanges groups = ChangeListUtil.ExtractByObjectType("group", changes);

		Assert.Same(group, Assert.Single(groups.changes));
		Assert.Single(changes.changes);
	}

	[Fact]
	public void CloneChangesAndApplyDropsAuditLogChangesFromTheCloneOnly()
	{
		ADChanges source = new ADChanges();
		source.changes.Add(Change("test.local/Users/Eve", ChangeType.Modified, "title", "a", "b", false));
		source.changes.Add(Change("Mailbox Eve", ChangeType.Modified, "quota", "1", "2", true));

		// The source list is left with both changes. The clone holds a new copy of only the change
		// not flagged as coming from the audit log.
		ADChanges clone = ChangeListUtil.CloneChangesAndApply(source, "test.local", false);

		Assert.Equal(2, source.changes.Count);
		ADChangeElem kept = (ADChangeElem)Assert.Single(clone.changes);
		Assert.NotSame(source.changes[0], kept);
		Assert.Equal("test.local/Users/Eve", kept.strObjectPath);
	}

	[Fact]
	public void GroupPolicyChangesGoOnlyWhenEveryAuthorIsIgnored()
	{
		EllaVanLib.DataBase.GP.GPChanges changes = new EllaVanLib.DataBase.GP.GPChanges();
		EllaVanLib.DataBase.GP.GPChangeElem bySystem = new EllaVanLib.DataBase.GP.GPChangeElem { ctChangeType = ChangeType.Modified };
		bySystem.hWhoChanged["TEST\\svc-backup"] = DateTime.UtcNow;
		EllaVanLib.DataBase.GP.GPChangeElem mixed = new EllaVanLib.DataBase.GP.GPChangeElem { ctChangeType = ChangeType.Added };
		mixed.hWhoChanged["TEST\\svc-backup"] = DateTime.UtcNow;
		mixed.hWhoChanged["TEST\\alice"] = DateTime.UtcNow;
		EllaVanLib.DataBase.GP.GPChangeElem unknown = new EllaVanLib.DataBase.GP.GPChangeElem { ctChangeType = ChangeType.Deleted };
		changes.changes.AddRange(new[] { bySystem, mixed, unknown });
		changes.modified = changes.added = changes.removed = 1;
		// The key is a wildcard pattern on author names, matched against the change's authors.
		System.Collections.Hashtable ignored = new System.Collections.Hashtable { { "TEST\\svc-*", string.Empty } };

		// A change is removed only when all of its authors match. The change whose only author
		// matches goes, so modified drops from 1 to 0. The change with a second author stays, as
		// does the change with no authors, so added stays 1.
		new ChangeReportGenerator().RemoveIgnoredGpChanges(changes, ignored);

		Assert.Equal(new[] { mixed, unknown }, changes.changes.ToArray());
		Assert.Equal(0, changes.modified);
		Assert.Equal(1, changes.added);
	}

	[Fact]
	public void TheMailServerMailCarriesTheMainAttachmentAheadOfItsOwnAndLetsBothGo()
	{
		string folder = NewFolder();
		string recipient = "ecr-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.local";
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSmtpServer = "127.0.0.1";
		task.nSmtpPort = 2525;
		task.strSmtpUser = "security";
		task.bCollectExchange = true;
		task.lstExchangeAdminAddrs.Add(recipient);
		string main = Path.Combine(folder, "main-attachment.txt");
		string own = Path.Combine(folder, "exchange-attachment.txt");
		File.WriteAllText(main, "main");
		File.WriteAllText(own, "own");

		// The recipient is only in the mail-server admin list, and collection for it is turned on,
		// so that list gets the mail.
		new ReportWriter().SendReportsMail(task, string.Empty, string.Empty, "ad", main, string.Empty, own, string.Empty, "exchange");

		string mail = Assert.Single(MailsTo(recipient));
		// The sender address is built from strSmtpUser and the task's domain.
		Assert.Contains("From: security@test.local", mail);
		Assert.True(mail.IndexOf("main-attachment.txt") > 0 && mail.IndexOf("main-attachment.txt") < mail.IndexOf("exchange-attachment.txt"));
		// Opening each file with FileShare.None throws if the mail code still holds it open, so
		// success means both files were released.
		foreach (string file in new[] { main, own })
			File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
		Directory.Delete(folder, true);
	}

	[Fact]
	public void FullEditionReportIsBuiltFromTheRealTimeReportDump()
	{
		string folder = NewFolder();
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = folder;
		task.mbFullVersion = true;
		Program.CurrentTaskInfo = task;
		ADChanges dumped = new ADChanges();
		dumped.changes.Add(Change("test.local/Users/Frank", ChangeType.Modified, "department", "sales", "audit", false));
		// Writes the changes as a report dump named "pass" in the folder; GenerateReports below
		// reads it back by that name plus ReportDumpExtension.
		ADCRLib.RealTime.FileFunctions.ProcessReportDump(dumped, folder, "pass");
		ReportCoordinator coordinator = new ReportCoordinator();
		coordinator.taskInfo = task;
		string attachment = string.Empty;
		ADChanges adChanges = null, ecrChanges = null;
		EllaVanLib.DataBase.GP.GPChanges gpChanges = null;

		coordinator.GenerateReports(string.Empty, string.Empty, string.Empty, "test.local", false, string.Empty,
			Path.Combine(folder, "pass") + ADCRLib.RealTime.FileFunctions.ReportDumpExtension, string.Empty, ref attachment, ref adChanges, ref gpChanges, ref ecrChanges);

		// The built AD report is kept in a private field, which is read here through reflection.
		HtmlReport report = (HtmlReport)typeof(ReportCoordinator).GetField("adReport", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(coordinator);
		Assert.Contains("test.local/Users/Frank", report.Content);
		Assert.True(report.Content.IndexOf("sales") < report.Content.IndexOf("audit"));
		Directory.Delete(folder, true);
	}

	[Fact]
	public void MarkedMailServerChangeKeepsOnlyItsMonitoredDetails()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		Program.CurrentTaskInfo = task;
		// The monitored-property list file is located through a StringTable key. Its content pairs
		// the user type with the title property, using a separator from StringTable.
		string list = ADChangeBuilder.GetFilePathByExecModule(StringTable.bzt(638516399), null);
		File.WriteAllText(list, "user" + StringTable.bzt(638451881) + "title");
		// The change's first detail carries a marked property name from StringTable; that detail
		// has to survive the filtering.
		ADChangeElem change = Change("test.local/Users/Eve", ChangeType.Modified, StringTable.bzt(638516593), "", "x", false);
		change.arrDetails.Add(Change("", ChangeType.Modified, "title", "a", "b", false).arrDetails[0]);
		change.arrDetails.Add(Change("", ChangeType.Modified, "pager", "1", "2", false).arrDetails[0]);

		typeof(ChangeReportGenerator).GetMethod("RemoveUnmonitoredDetails", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.Invoke(new ChangeReportGenerator(), new object[] { new System.Collections.ArrayList { change } });
		// The list file is deleted before the assertions, so a failing assertion does not leave it
		// behind.
		File.Delete(list);

		// Only the marked detail and the listed title remain; pager is removed.
		Assert.Equal(new[] { StringTable.bzt(638516593), "title" }, Array.ConvertAll(change.arrDetails.ToArray(), d => ((ADChangeDetails)d).strPropName_Full));
	}
}
