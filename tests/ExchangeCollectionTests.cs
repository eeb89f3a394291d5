/*
 * Tests collection of Exchange audit logs and the matching of audit events to directory changes.
 * Collection tests point EcrPowerShell.StandInFolder at a folder holding servers.xml and audit XML
 * files for each server. They set the current task through Program.CurrentTaskInfo and check what
 * ExchangeSnapshotManager writes into the save path and the log folder. Matching tests build
 * ADChangeElem objects and AALResult events in memory and check the authors that
 * AdChangeEventReporter and ChangeEventProcessor assign. Folders made by NewFolder are not
 * removed, and both statics stay set after a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ADCRLib;
using ADCRLib.ErrorHandlers;
using ADCRLib.Exchange2010;
using ADCRLib.RealTime;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using Xunit;

public class ExchangeCollectionTests
{
	/// <summary>
	/// Collects logged errors so that a test can assert none occurred.
	/// </summary>
	sealed class ErrorList : List<string>, IErrorHandler<string>
	{
		public void LogError(string error)
		{
			Add(error);
		}
	}

	readonly ErrorList errors = new ErrorList();

	static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "exchtest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// Also stores the task in the static Program.CurrentTaskInfo; each call replaces the task set
	/// by the previous call.
	/// </summary>
	static CTaskInfo Task(string domain, string savePath)
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = domain;
		task.strSavePath = savePath;
		Program.CurrentTaskInfo = task;
		return task;
	}

	static string AuditEvent(string server, string objectModified, string when)
	{
		// One Set-Mailbox event that changes DisplayName; the originating server carries a version
		// suffix, which collection replaces with the server's Fqdn from servers.xml.
		return "<Event Caller=\"test.local/Users/admin\" Cmdlet=\"Set-Mailbox\" ObjectModified=\"" + objectModified + "\" OriginatingServer=\"" + server + " (14.3)\" RunDateUTC=\"" + when + "\"><ModifiedProperties><Property Name=\"DisplayName\" OldValue=\"a\" NewValue=\"b\" /></ModifiedProperties></Event>";
	}

	// The shell stand-in's folder: one audit-log server of forest test.local, its log in two files.
	static void MakeShellFolder(string folder)
	{
		// A static setting that stays on this folder after the test ends.
		EcrPowerShell.StandInFolder = folder;
		Directory.CreateDirectory(Path.Combine(folder, "audit", "EX1"));
		File.WriteAllText(Path.Combine(folder, "servers.xml"), "<Servers><Server Name=\"EX1\" Fqdn=\"ex1.test.local\" Domain=\"test.local\" Forest=\"test.local\" Version=\"14.3\" /></Servers>");
		File.WriteAllText(Path.Combine(folder, "audit", "EX1", "a.xml"), "<AALResult>" + AuditEvent("EX1", "test.local/Users/alice", "2026-12-01T09:00:00Z") + "</AALResult>");
		// Three events spread over two files, their run dates rising from a.xml's event through
		// the two in b.xml.
		File.WriteAllText(Path.Combine(folder, "audit", "EX1", "b.xml"), "<AALResult>" + AuditEvent("EX1", "test.local/Users/bob", "2026-12-02T09:00:00Z") + AuditEvent("EX1", "test.local/Users/carol", "2026-12-03T09:00:00Z") + "</AALResult>");
	}

	static string LogFolder(string savePath)
	{
		// Log folder of the test.local domain: the domain name plus a StringTable suffix, inside
		// the save path.
		return Path.Combine(savePath, "test.local" + StringTable.GetString(638487891));
	}

	static string CompleteLogName(string server, DateTime start, DateTime stop)
	{
		string sep = StringTable.GetString(638487674);
		// Server, start and stop joined by a StringTable separator, with each time written as the
		// eight uppercase, zero-padded hex digits of StringFunctions.TimeToDWORD; the StringTable
		// extension loses its first character and gets a dot in its place.
		return server + sep + StringFunctions.TimeToDWORD(start).ToString("X8") + sep + StringFunctions.TimeToDWORD(stop).ToString("X8") + "." + StringTable.GetString(638487711).Substring(1);
	}

	[Fact]
	public void ScanOfAnUnreachableDirectoryWritesItsErrorIntoTheErrorFile()
	{
		// The .invalid top-level domain never resolves, so connecting to it must fail.
		string dump = Path.Combine(NewFolder(), "2026_12_13_10_0_0" + EcrGlobals.DumpFileExt());
		ScanTask scan = new ScanTask(Task("unreachable.invalid", Path.GetDirectoryName(dump)), dump);

		scan.Run();

		// The error file lies next to the dump; its name is the dump's name plus a StringTable
		// suffix.
		string errorFile = dump + StringTable.Get(638472590);
		Assert.Contains(MessageText.ConnectionFailed(), File.ReadAllText(errorFile, EcrGlobals.EncodingDumpErrorFile));
		// The same failure is also the scan's only output line.
		Assert.Single(scan.GetOutputLines());
		Assert.Contains(MessageText.ConnectionFailed(), scan.GetOutputLines()[0].Text);
	}

	[Fact]
	public void ServerWithoutManagementAnswerFailsAsCollectionError()
	{
		Task("test.local", NewFolder());
		// EX0 is in no server list, so building the scanner throws; the message starts with the
		// text MessageText.bhn returns.
		CollectionException e = Assert.Throws<CollectionException>(() => new ExchangeScanner("EX0"));
		Assert.StartsWith(MessageText.bhn(), e.Message);
	}

	[Fact]
	public void TwoAuditLogFilesOfAServerAreCollectedIntoOneLog()
	{
		string save = NewFolder();
		MakeShellFolder(NewFolder());
		CTaskInfo task = Task("test.local", save);
		// The log folder has to exist before the servers are processed.
		Directory.CreateDirectory(LogFolder(save));

		using (ExchangeSnapshotManager manager = new ExchangeSnapshotManager(task, errors))
		{
			Assert.True(manager.HasExchangeServers());
			manager.ProcessServers(new List<string> { "EX1" }, false);
		}

		Assert.Empty(errors);
		List<AALResult> logs = new List<AALResult>();
		// Searches the save path itself, not the log folder, and skips files that hold no events.
		foreach (string file in Directory.GetFiles(save))
		{
			AALResult log = AALResult.GetSearchResultsFromXmlFile(file);
			if (log.Events.Count > 0)
				logs.Add(log);
		}
		AALResult collected = Assert.Single(logs);
		// A single log holds all three events, newest run date first, even though the files held
		// them in the opposite order.
		Assert.Equal(new[] { "test.local/Users/carol", "test.local/Users/bob", "test.local/Users/alice" }, collected.Events.ConvertAll(e => e.ObjectModified).ToArray());
		// Every event's server is now the Fqdn from servers.xml instead of the name with its
		// version suffix.
		Assert.All(collected.Events, e => Assert.Equal("ex1.test.local", e.OriginatingServer));
	}

	[Fact]
	public void FilesInDateRangeAreTheCompleteLogsOverlappingTheWindow()
	{
		string save = NewFolder();
		CTaskInfo task = Task("test.local", save);
		string folder = LogFolder(save);
		Directory.CreateDirectory(folder);
		DateTime day = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Local);
		string inside = Path.Combine(folder, CompleteLogName("EX1", day, day.AddHours(1)));
		string later = Path.Combine(folder, CompleteLogName("EX1", day.AddDays(4), day.AddDays(5)));
		File.WriteAllText(inside, "<AALResult />");
		File.WriteAllText(later, "<AALResult />");
		// Has the log extension, but its name is not in the server, start, stop form.
		File.WriteAllText(Path.Combine(folder, "notalog." + StringTable.GetString(638487711).Substring(1)), "<AALResult />");

		// The window runs from two hours before the first log to a day after it: the log four days
		// later falls outside, and the misnamed file is not returned.
		List<string> found = ExchangeSnapshotManager.GetFilesInDateRange(task, day.AddHours(-2).ToUniversalTime(), day.AddDays(1).ToUniversalTime(), null, false);

		Assert.Equal(new[] { inside }, found.ToArray());
		// With the last argument true, a window of zero length still yields two files.
		Assert.Equal(2, ExchangeSnapshotManager.GetFilesInDateRange(task, day, day, null, true).Count);
	}

	[Fact]
	public void InventoryFilesOfAServerAreMergedIntoOneCompleteLog()
	{
		string save = NewFolder();
		MakeShellFolder(NewFolder());
		CTaskInfo task = Task("test.local", save);
		string folder = LogFolder(save);
		Directory.CreateDirectory(folder);
		// Name of the log's rule: the server and the upper-case domain joined by a StringTable
		// separator.
		string rule = "EX1" + StringTable.GetString(638451881) + "TEST.LOCAL";
		// Inventory extension: the separator followed by the complete-log extension without its
		// dot; Path.ChangeExtension puts it on the name.
		string inventory = StringTable.GetString(638487674) + StringTable.GetString(638487711).Substring(1);
		DateTime day = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Local);
		string first = Path.Combine(folder, Path.ChangeExtension(CompleteLogName(rule, day, day.AddHours(1)), inventory));
		string second = Path.Combine(folder, Path.ChangeExtension(CompleteLogName(rule, day.AddHours(2), day.AddHours(3)), inventory));
		File.WriteAllText(first, "<AALResult>" + AuditEvent("EX1", "test.local/Users/alice", "2026-12-01T08:30:00Z") + "</AALResult>");
		File.WriteAllText(second, "<AALResult>" + AuditEvent("EX1", "test.local/Users/bob", "2026-12-01T10:30:00Z") + "</AALResult>");

		using (ExchangeSnapshotManager manager = new ExchangeSnapshotManager(task, errors))
			manager.RunForAllServers();

		// Both inventory files are consumed, and one merged log in the save path holds the events
		// of both.
		Assert.False(File.Exists(first) || File.Exists(second));
		string merged = Assert.Single(Directory.GetFiles(save));
		Assert.Equal(2, AALResult.GetSearchResultsFromXmlFile(merged).Events.Count);
	}

	[Fact]
	public void CompleteLogsPastTheKeepingTimeAreDeleted()
	{
		string save = NewFolder();
		CTaskInfo task = Task("test.local", save);
		// With history off, DeleteExpiredFiles removes complete logs that are past the keeping
		// time.
		task.bSaveHistory = false;
		string folder = LogFolder(save);
		Directory.CreateDirectory(folder);
		string old = Path.Combine(folder, CompleteLogName("EX1", DateTime.Now.AddDays(-6), DateTime.Now.AddDays(-5)));
		string recent = Path.Combine(folder, CompleteLogName("EX1", DateTime.Now.AddDays(-4), DateTime.Now.AddDays(-3)));
		File.WriteAllText(old, "<AALResult />");
		File.WriteAllText(recent, "<AALResult />");

		using (ExchangeSnapshotManager manager = new ExchangeSnapshotManager(task, errors))
			manager.DeleteExpiredFiles();

		// The log that ended five days ago is removed and the one that ended three days ago is
		// kept, so the cutoff lies between the two.
		Assert.Equal(new[] { recent }, Directory.GetFiles(folder));
	}

	static ADChangeElem ModifiedMail(string path, string oldMail, string newMail)
	{
		// A Modified user change with one mail detail from oldMail to newMail, timed one minute
		// after the run time of the events below.
		ADChangeElem change = new ADChangeElem();
		change.strObjectPath = change.strObjectPath_New = path;
		change.strObjectType = "user";
		change.ctChangeType = ChangeType.Modified;
		change.when = new DateTime(2026, 12, 1, 9, 1, 0, DateTimeKind.Utc);
		ADChangeDetails detail = new ADChangeDetails();
		detail.strPropName = detail.strPropName_Full = "mail";
		detail.strOldVal = detail.strOldVal_Full = oldMail;
		detail.strNewVal = detail.strNewValOrigin = newMail;
		detail.when = change.when;
		change.arrDetails.Add(detail);
		return change;
	}

	[Fact]
	public void ChangeWithoutAuthorGetsTheMatchingEventsCallerAndServer()
	{
		ADChanges changes = new ADChanges();
		ADChangeElem matched = ModifiedMail("test.local/Users/alice", "a@test.local", "alice@test.local");
		ADChangeElem other = ModifiedMail("test.local/Users/bob", "b@test.local", "bob@test.local");
		changes.changes.Add(matched);
		changes.changes.Add(other);
		AALResult._Event ev = new AALResult._Event { Caller = @"TEST\admin", Cmdlet = "Set-Mailbox", ObjectModified = "test.local/Users/alice", OriginatingServer = "ex1.test.local", RunDateUTC = "2026-12-01T09:00:00Z" };
		// The event names the property PrimarySmtpAddress rather than mail; the test expects it to
		// match the mail change with the same old and new values on the same object.
		ev.ModifiedProperties.Properties.Add(new AALResult._Event._ModifiedProperties._Property { Name = "PrimarySmtpAddress", OldValue = "a@test.local", NewValue = "alice@test.local" });

		AdChangeEventReporter reporter = new AdChangeEventReporter(changes, new List<AALResult._Event> { ev }, "test.local", null);
		reporter.ProcessChanges();

		// The matched change has exactly one author, the event's caller, with the event's server
		// as the place of change; the other user's change gets nothing, and GetEvents returns
		// none.
		Assert.Equal(new object[] { @"TEST\admin" }, new List<object>(CollectionKeys(matched.hWhoChanged)).ToArray());
		Assert.Equal(new[] { "ex1.test.local" }, ((List<string>)matched.hWhereChanged[@"TEST\admin"]).ToArray());
		Assert.Empty(other.hWhoChanged);
		Assert.Empty(reporter.GetEvents());
	}

	[Fact]
	public void EventMatchingOneOfTwoChangesOfAnObjectMarksOnlyThatOne()
	{
		ADChangeElem matched = ModifiedMail("test.local/Users/alice", "a@test.local", "alice@test.local");
		// Same object and same property with different values, so only the values tell the two
		// changes apart.
		ADChangeElem other = ModifiedMail("test.local/Users/alice", "x@test.local", "y@test.local");
		AALResult._Event ev = new AALResult._Event { Caller = @"TEST\admin", Cmdlet = "Set-Mailbox", ObjectModified = "test.local/Users/alice", RunDateUTC = "2026-12-01T09:00:00Z" };
		ev.ModifiedProperties.Properties.Add(new AALResult._Event._ModifiedProperties._Property { Name = "mail", OldValue = "a@test.local", NewValue = "alice@test.local" });
		AdChangeEventReporter reporter = new AdChangeEventReporter(new ADChanges(), new List<AALResult._Event> { ev }, "test.local", null);

		// ProcessEvents takes each event together with the property names it changed; here the
		// event is mapped to mail.
		new ChangeEventProcessor(reporter, "test.local").ProcessEvents(new Dictionary<AALResult._Event, List<string>> { { ev, new List<string> { "mail" } } }, new List<ADChangeElem> { matched, other });

		Assert.True(matched.bIsReferencedToAAL);
		Assert.False(other.bIsReferencedToAAL);
	}

	static IEnumerable<object> CollectionKeys(System.Collections.Hashtable table)
	{
		foreach (object key in table.Keys)
			yield return key;
	}

	[Fact]
	public void IgnoredEventsListExcludesCmdletsAndProperties()
	{
		// The list file lives where GetFilePathByExecModule places it, not in a temp folder, so it
		// is deleted in finally to keep other tests from loading it.
		string list = ADChangeBuilder.GetFilePathByExecModule("IGNORED_EVENTS_LIST", null);
		File.WriteAllLines(list, new[] { "IgnoredObjectTypes=Remove-Mailbox, Disable-Mailbox", "IgnoredProperties=DisplayName" });
		try
		{
			ChangeEventProcessor processor = new ChangeEventProcessor(null, "test.local");
			processor.LoadExclusions();

			// A listed cmdlet matches regardless of case and of the space after the comma, an
			// ignored property is excluded under any cmdlet, and an unlisted cmdlet is not
			// excluded.
			Assert.True(processor.IsObjectExcluded("disable-mailbox"));
			Assert.True(processor.IsPropertyExcluded("Set-User", "DisplayName"));
			Assert.False(processor.IsObjectExcluded("Set-Mailbox"));
		}
		finally
		{
			File.Delete(list);
		}
	}
}
