/*
 * Tests snapshot files and the comparison built from them. One test changes a property on a live
 * directory object between two saved snapshots and expects a single modified detail with both
 * values. Another expects a failed save to leave only an error file. The rest work on files or
 * objects built in memory: file names and their UTC times, listing and pruning order, matching by
 * GUID or DN, dropping flagged details, merging event authors into snapshot details, and wildcard
 * omit lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.DirectoryServices;
using ADCRLib;
using ADCRLib.Filter;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using Xunit;

public class SnapshotTests
{
	static string NewFolder()
	{
		// The GUID in N format, 32 hex digits without hyphens, gives each call its own folder
		// under the temp path.
		string folder = Path.Combine(Path.GetTempPath(), "snaptest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	[Fact]
	public void ChangeBetweenTwoSnapshotsOfTheDirectoryIsReportedWithOldAndNewValue()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "test.local";
		task.strSavePath = NewFolder();
		string probe = "cn=Snapshot Probe,ou=Computers,dc=test,dc=local";
		string before = "probe " + Guid.NewGuid().ToString("N");
		string after = "probe " + Guid.NewGuid().ToString("N");
		// The probe object must already exist in the test.local directory; it gets a fresh random
		// description before each snapshot, so the two snapshots are sure to differ.
		SetDescription(probe, before);

		string first, second, errors;
		ADSnapshot.SaveSnapshot(task, out first, out errors, false, 3);
		SetDescription(probe, after);
		ADSnapshot.SaveSnapshot(task, out second, out errors, false, 3);
		// Saving the second snapshot must make the first one its predecessor, which is the pair
		// the comparison then uses.
		Assert.Equal(first, ADSnapshot.GetPreviousDump(second));

		ADChangeBuilder builder = new ADChangeBuilder(task);
		builder.PropertiesFilter = new DatabaseModifiedPropertiesFilter();
		ADChanges changes = builder.Compare2(first, second);

		ADChangeElem change = null;
		foreach (ADChangeElem c in changes.changes)
			if (c.strObjectPath == "test.local/Computers/Snapshot Probe")
				change = c;
		Assert.NotNull(change);
		Assert.Equal(ChangeType.Modified, change.ctChangeType);
		Assert.Equal("device", change.strObjectType);
		// Only the description changed, so exactly one detail is expected, and it carries both the
		// old and the new value.
		ADChangeDetails detail = Assert.Single(change.arrDetails.ToArray(typeof(ADChangeDetails)) as ADChangeDetails[]);
		Assert.Equal("description", detail.strPropName_Full);
		Assert.Equal(before, detail.strOldVal);
		Assert.Equal(after, detail.strNewVal);
		Directory.Delete(task.strSavePath, true);
	}

	static void SetDescription(string dn, string value)
	{
		using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry("test.local", dn))
		{
			entry.Properties["description"].Value = value;
			entry.CommitChanges();
		}
	}

	[Fact]
	public void UnreachableDomainLeavesNoSnapshotOnlyItsErrorFile()
	{
		CTaskInfo task = new CTaskInfo();
		task.strDomainName = "nowhere.invalid";
		task.strSavePath = NewFolder();
		string dump = "unset", errors = null;
		// A failed save throws, yet it still sets dump to the empty string and errors to a file
		// that exists.
		Assert.ThrowsAny<Exception>(() => ADSnapshot.SaveSnapshot(task, out dump, out errors, false, 3));
		Assert.Equal(string.Empty, dump);
		Assert.True(File.Exists(errors));
		// The error file does not count as a snapshot.
		Assert.Empty(ADSnapshot.GetAvailableSnapshots(task.strSavePath, task.strDomainName));
		Directory.Delete(task.strSavePath, true);
	}

	[Fact]
	public void FileNameRoundTripsThroughParseAsUtc()
	{
		DateTime local = new DateTime(2026, 3, 29, 1, 30, 15, DateTimeKind.Local);
		string name = ADSnapshot.ConstructFileName(local);
		DateTime parsed = ADSnapshot.ParseFileName(Path.Combine("x", name));
		Assert.Equal(DateTimeKind.Utc, parsed.Kind);
		// The name holds the UTC form of the time, so parsing returns a Utc value equal to the
		// local time converted.
		Assert.Equal(local.ToUniversalTime(), parsed);
		// An error file name parses to the same time as the snapshot it belongs to.
		Assert.Equal(parsed, ADSnapshot.ParseFileName(ADSnapshot.GetErrorFileName(name)));
		// A name that is not in the snapshot format throws FormatException.
		Assert.Throws<FormatException>(() => ADSnapshot.ParseFileName("report.xml"));
	}

	[Fact]
	public void SnapshotsAreListedOldestFirstAndPreviousIsTheOneBefore()
	{
		string save = NewFolder();
		string folder = ADSnapshot.GetDataPath(save, "test.local");
		Directory.CreateDirectory(folder);
		// The times are written out of order: times[1] is the oldest, times[2] the middle one and
		// times[0] the newest.
		DateTime[] times = { new DateTime(2026, 5, 2, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 1, 9, 23, 0, 0, DateTimeKind.Utc), new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc) };
		foreach (DateTime t in times)
			File.WriteAllText(Path.Combine(folder, ADSnapshot.ConstructFileName(t)), "<ADSnapshot />");
		// A stray XML file and the newest snapshot's error file must both stay out of the list.
		File.WriteAllText(Path.Combine(folder, "notes.xml"), "x");
		File.WriteAllText(Path.Combine(folder, ADSnapshot.GetErrorFileName(ADSnapshot.ConstructFileName(times[0]))), "");

		List<DateTime> list = ADSnapshot.GetAvailableSnapshots(save, "test.local");
		Assert.Equal(new[] { times[1], times[2], times[0] }, list.ToArray());
		string newest = Path.Combine(folder, ADSnapshot.ConstructFileName(times[0]));
		Assert.Equal(newest, ADSnapshot.GetSnapshotFileName(save, "test.local"));
		// The previous dump of the newest is the middle snapshot; the oldest has none and gets the
		// empty string.
		Assert.Equal(Path.Combine(folder, ADSnapshot.ConstructFileName(times[2])), ADSnapshot.GetPreviousDump(newest));
		Assert.Equal(string.Empty, ADSnapshot.GetPreviousDump(Path.Combine(folder, ADSnapshot.ConstructFileName(times[1]))));

		// One day kept: the January snapshot goes, the one before the newest stays anyway.
		ADSnapshot.ManageOldDumps(newest, 0);
		Assert.Equal(new[] { times[2], times[0] }, ADSnapshot.GetAvailableSnapshots(save, "test.local").ToArray());
		Directory.Delete(save, true);
	}

	[Fact]
	public void DirectoryTimesParseAsUtc()
	{
		// Directory times with or without the .0 fraction give the same UTC value, and an empty
		// string gives DateTime.MinValue.
		Assert.Equal(new DateTime(2026, 12, 13, 10, 45, 0, DateTimeKind.Utc), ADSnapshot.ParseDateTime("20261213104500.0Z"));
		Assert.Equal(new DateTime(2026, 12, 13, 10, 45, 0, DateTimeKind.Utc), ADSnapshot.ParseDateTime("20261213104500Z"));
		Assert.Equal(DateTime.MinValue, ADSnapshot.ParseDateTime(""));
	}

	static string WriteSnapshot(string folder, DateTime time, string objects)
	{
		string file = Path.Combine(folder, ADSnapshot.ConstructFileName(time));
		File.WriteAllText(file, "<ADSnapshot domain=\"test.local\">" + objects + "</ADSnapshot>");
		return file;
	}

	static string Obj(string dn, string guid, string props)
	{
		return "<Object dn=\"" + dn + "\" guid=\"" + guid + "\" class=\"device\">" + props + "</Object>";
	}

	static string Prop(string name, params string[] values)
	{
		string text = "<Property name=\"" + name + "\">";
		foreach (string v in values)
			text += "<Value>" + v + "</Value>";
		return text + "</Property>";
	}

	[Fact]
	public void ObjectsAreMatchedByGuidElseByDNAndMultiValuesGiveRemovedAndAdded()
	{
		string folder = NewFolder();
		DateTime t = new DateTime(2026, 6, 1, 8, 0, 0, DateTimeKind.Utc);
		// A's GUID differs from its newer match only in case, so the two objects are paired
		// although the DN changed both OU and name. B has no GUID and its DN changes, so it counts
		// as one removal and one addition.
		string older = WriteSnapshot(folder, t, Obj("cn=A,ou=X,dc=test,dc=local", "g1", Prop("l", "one", "two")) + Obj("cn=B,dc=test,dc=local", "", Prop("l", "b")));
		string newer = WriteSnapshot(folder, t.AddHours(1), Obj("cn=A2,ou=Y,dc=test,dc=local", "G1", Prop("l", "two", "three")) + Obj("cn=B2,dc=test,dc=local", "", Prop("l", "b")));

		ADChanges changes = new ADChangeBuilder(new CTaskInfo()).Compare(older, newer);

		Assert.Equal(1, changes.modified);
		Assert.Equal(1, changes.added);
		Assert.Equal(1, changes.removed);
		ADChangeElem moved = null;
		foreach (ADChangeElem c in changes.changes)
			if (c.ctChangeType == ChangeType.ctMovedAndRenamed)
				moved = c;
		Assert.Equal("test.local/X/A", moved.strObjectPath);
		Assert.Equal("test.local/Y/A2", moved.strObjectPath_New);
		// The second detail is read as the multi-valued l property. The value one is only among
		// the old values and three only among the new ones; two is in both and is not reported.
		ADChangeDetails l = (ADChangeDetails)moved.arrDetails[1];
		Assert.True(l.bMulti);
		Assert.Equal("one", l.strOldVal);
		Assert.Equal("three", l.strNewVal);
		Directory.Delete(folder, true);
	}

	[Fact]
	public void DroppedDetailsTakeEmptiedModificationsWithThemButNotAdditions()
	{
		ADChanges changes = new ADChanges();
		foreach (ChangeType kind in new[] { ChangeType.Modified, ChangeType.Added, ChangeType.Modified })
		{
			ADChangeElem c = new ADChangeElem();
			c.ctChangeType = kind;
			ADChangeDetails d = new ADChangeDetails();
			// The first two entries, Modified then Added, get a detail marked deleted, and the
			// last Modified keeps its detail. Applay_bDeleted then removes the emptied Modified
			// entry but keeps the Added one, which leaves two entries: one added and one modified.
			d.bDeleted = changes.changes.Count < 2;
			c.arrDetails.Add(d);
			changes.changes.Add(c);
		}
		ADChangeBuilder.Applay_bDeleted(changes);
		Assert.Equal(2, changes.changes.Count);
		Assert.Equal(1, changes.added);
		Assert.Equal(1, changes.modified);
	}

	[Fact]
	public void EventDetailOfAReportedPropertyGivesItsAuthorAndGoes()
	{
		ADChanges changes = new ADChanges();
		ADChangeElem c = new ADChangeElem();
		c.ctChangeType = ChangeType.Modified;
		ADChangeDetails snap = new ADChangeDetails { strPropName_Full = "member", strNewVal = "cn=Ann" };
		// The event detail's name differs from the snapshot detail's only in case, yet it is
		// matched. Its author moves into the snapshot detail and the event detail is removed.
		// pwdLastSet has no snapshot detail, so it stays.
		ADChangeDetails ev = new ADChangeDetails { strPropName_Full = "Member", bFromEvent = true };
		ev.hWhoChanged["TEST\\bob"] = DateTime.UtcNow;
		ADChangeDetails other = new ADChangeDetails { strPropName_Full = "pwdLastSet", bFromEvent = true };
		c.arrDetails.AddRange(new[] { snap, ev, other });
		changes.changes.Add(c);
		ADChangeBuilder.FilterEventBasedChanges(changes);
		Assert.Equal(new[] { snap, other }, c.arrDetails.ToArray());
		Assert.True(snap.hWhoChanged.ContainsKey("TEST\\bob"));
	}

	[Fact]
	public void OmitListsMatchWildcardsIgnoringCase()
	{
		string file = Path.Combine(NewFolder(), "omit.txt");
		// Lines starting with # are skipped; * matches any run of characters and ? exactly one.
		File.WriteAllLines(file, new[] { "# comment", "msExch*", "cn=?ob,*" });
		System.Collections.Hashtable omits = new System.Collections.Hashtable();
		ADChangeBuilder.OmitElementsToHash(file, omits);
		Assert.True(ADChangeBuilder.OmitElement("MSEXCHVERSION", omits));
		Assert.True(ADChangeBuilder.OmitElement("cn=Bob,dc=test", omits));
		// cn=Bobby fails because the pattern needs a comma right after the three letters that ?ob
		// matches.
		Assert.False(ADChangeBuilder.OmitElement("cn=Bobby", omits));
		Assert.False(ADChangeBuilder.OmitElement("# comment", omits));
	}
}
