/*
 * Tests the real-time code in two ways: choosing which event file of a controller to mark as
 * handled between two snapshots, and rewriting a change's author from a change-log record. Each
 * instance gets its own temp save folder, which Dispose deletes; xUnit makes a new instance for
 * each test. TaskWithSnapshotsAndEvents writes two empty snapshot files an hour apart and creates
 * an empty Events folder, so the snapshots bound the time window the processor works in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ADCRLib;
using ADCRLib.RealTime;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using Xunit;

public class RealTimeTests : IDisposable
{
	readonly string save = Path.Combine(Path.GetTempPath(), "rt-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// A fixed UTC time, so that the snapshot file names and the event times agree across all
	/// calls.
	/// </summary>
	static readonly DateTime T0 = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

	public void Dispose() { if (Directory.Exists(save)) Directory.Delete(save, true); }

	/// <summary>The task's folder holds snapshots at T0 and T0+1h and event files in its event folder.</summary>
	CTaskInfo TaskWithSnapshotsAndEvents(out string events)
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = save;
		string data = ADSnapshot.GetDataPath(save, task.strDomainName);
		events = Path.Combine(data, "Events");
		Directory.CreateDirectory(events);
		// The snapshot files are empty; their names, built by ConstructFileName, carry the times.
		File.WriteAllText(Path.Combine(data, ADSnapshot.ConstructFileName(T0)), "");
		File.WriteAllText(Path.Combine(data, ADSnapshot.ConstructFileName(T0.AddHours(1))), "");
		return task;
	}

	[Fact]
	public void ProcessRealTimeFilesMarksTheNewestEventFileOfEachControllerHandled()
	{
		string events;
		CTaskInfo task = TaskWithSnapshotsAndEvents(out events);
		// The first two files fall inside the hour between the snapshots, and the third starts
		// after the later snapshot. Exactly one entry, the second file, is expected, so only the
		// newest file within the window is recorded for the controller.
		EventFileTests.WriteEventFile(events, 1, T0.AddMinutes(5), 9, T0.AddMinutes(20), "a");
		var newest = EventFileTests.WriteEventFile(events, 10, T0.AddMinutes(21), 30, T0.AddMinutes(50), "b");
		EventFileTests.WriteEventFile(events, 31, T0.AddHours(2), 40, T0.AddHours(3), "after the window");
		TempFile state = new TempFile();

		RealTimeFileProcessor.ProcessRealTimeFiles(task, state);

		Assert.Single(state.lastSavedAdevtFiles);
		Assert.Equal("dc1", state.lastSavedAdevtFiles[0].ServerName);
		Assert.Equal(newest.FileName, Path.GetFileName(state.lastSavedAdevtFiles[0].FileName));
	}

	[Fact]
	public void ChangeLogRecordReplacesTheControllerAccountAsAuthor()
	{
		// F and KV are separators from StringTable. The record text below is assembled from key,
		// KV, value pairs joined by F.
		string F = StringTable.Get(638471089), KV = StringTable.Get(638471049);
		DateTime time = T0.AddMinutes(10);
		ADChangeElem element = new ADChangeElem();
		element.strObjectGuid = "0b3f1c2a-5d6e-7f80-9a1b-2c3d4e5f6a7b";
		ADChangeDetails detail = new ADChangeDetails();
		detail.strPropName_Full = StringTable.GetString(638468155);
		// The author key is the controller's own account, formatted from the DC1 name and recorded
		// at T0; the record should replace it.
		string computerKey = "TEST" + string.Format(StringTable.GetString(638468113), "DC1");
		detail.hWhoChanged[computerKey] = T0;
		detail.hWhereChanged[computerKey] = new List<string> { "dc1" };
		element.arrDetails.Add(detail);
		ADChanges changes = new ADChanges();
		changes.changes.Add(element);
		AdChangeRecord record = new AdChangeRecord(StringTable.Get(638471901) + F + StringTable.Get(638471041) + KV + "10110" + F + StringTable.Get(638471020) + KV + time.ToString("yyyyMMddHHmmss") + "Z"
			+ F + StringTable.Get(638470975) + KV + "{{" + element.strObjectGuid + StringTable.Get(638470982) + F + StringTable.Get(638470916) + KV + "bob" + F + StringTable.Get(638470930) + KV + "TEST", null);

		// The server name passed here, not the short one already stored, becomes the where-changed
		// value.
		new ChangeLogProcessor(T0, T0.AddHours(1), "test.local").ProcessLogEntry(changes, record, "dc1.test.local");

		// After processing, the only author is the user named in the record. Their time is the
		// record's timestamp (T0 plus 10 minutes), not T0.
		string bob = string.Format(StringTable.GetString(638468580), "TEST", "bob");
		Assert.Single(detail.hWhoChanged);
		Assert.Equal(time, (DateTime)detail.hWhoChanged[bob]);
		Assert.Equal(new List<string> { "dc1.test.local" }, detail.hWhereChanged[bob]);
	}
}
