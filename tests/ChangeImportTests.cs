/*
 * Tests how ChangeImporter credits directory changes with the author, time and controller of
 * matching event records. Each test writes gzip event files into its own temp folder through
 * EventFileTests.WriteEventFile and builds an ADChanges list in memory. It then runs the importer
 * over a one-hour UTC window and checks the hWhoChanged and hWhereChanged tables, which the
 * importer fills on the elements in place. Record text is put together from StringTable pieces
 * fetched by id. Two tests set static fields of ChangeImporter and ADChangeBuilder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using Xunit;

public class ChangeImportTests : IDisposable
{
	/// <summary>
	/// A new folder for each instance; xUnit builds one instance per test, so event files from
	/// different tests never meet.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "imp-" + Guid.NewGuid().ToString("N"));
	static readonly DateTime From = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
	/// <summary>
	/// The window is one hour long; WindowEndIsOutsideTheWindow shows that a record at From counts
	/// and a record at To does not.
	/// </summary>
	static readonly DateTime To = From.AddHours(1);
	/// <summary>
	/// Object GUID shared by the written record and by the change it must match; the Record565 test
	/// reuses it as the record's object name.
	/// </summary>
	const string Guid1 = "0b3f1c2a-5d6e-7f80-9a1b-2c3d4e5f6a7b";

	public ChangeImportTests() { Directory.CreateDirectory(dir); }

	public void Dispose() { Directory.Delete(dir, true); }

	/// <summary>
	/// Shorthand for StringTable.Get, used to build record keys and separators by id.
	/// </summary>
	static string K(int id) { return StringTable.Get(id); }

	/// <summary>A directory-change record (keys where the parser reads hidden texts): account TEST/alice modified description of Guid1.</summary>
	static string[] Record(DateTime time, bool wrapped)
	{
		string F = K(638471089), KV = K(638471049), End = K(638470982), Part = K(638470292);
		// Head of the record: event id 5136, the time as UTC in yyyyMMddHHmmss with a trailing Z,
		// the object GUID, then the author's name and domain, with StringTable pieces in between.
		string head = K(638471901) + F + K(638471041) + KV + "5136" + F + K(638471066) + KV + "1A" + F + K(638471020) + KV + time.ToString("yyyyMMddHHmmss") + "Z"
			+ F + K(638470975) + KV + "{{" + Guid1 + End + F + K(638470916) + KV + "alice" + F + K(638470930) + KV + "TEST"
			+ F + K(638470373) + KV + K(638470336);
		// Value part naming the changed attribute description, the same name that
		// ModifiedDescription's single detail carries.
		string values = F + K(638470273) + KV + "x" + Part + "y" + Part + "description" + End;
		// When wrapped, the record is split into a head line, a values line and an empty line, to
		// check that the parser joins continuation lines; otherwise it stays on one line.
		return wrapped ? new[] { head, values, "" } : new[] { head + values };
	}

	/// <summary>
	/// One Modified change of Guid1 with a single description detail and no author yet: the element
	/// an importer run should credit.
	/// </summary>
	static ADChanges ModifiedDescription()
	{
		ADChangeElem element = new ADChangeElem();
		element.ctChangeType = ChangeType.Modified;
		element.strObjectGuid = Guid1;
		element.strObjectPath = "test.local/Users/Ann";
		ADChangeDetails detail = new ADChangeDetails();
		detail.strPropName = detail.strPropName_Full = "description";
		element.arrDetails.Add(detail);
		ADChanges changes = new ADChanges();
		changes.changes.Add(element);
		return changes;
	}

	/// <summary>
	/// Writes a file holding a single record (record numbers 1 to 1, both times set to the record's
	/// time), imports it for the domain and window, and returns the element the importer updated in
	/// place.
	/// </summary>
	ADChangeElem Import(DateTime recordTime, bool wrapped)
	{
		var file = EventFileTests.WriteEventFile(dir, 1, recordTime, 1, recordTime, Record(recordTime, wrapped));
		ADChanges changes = ModifiedDescription();
		new ChangeImporter().ProcessChanges(changes, null, new List<string> { Path.Combine(dir, file.FileName) }, "test.local", From, To);
		return (ADChangeElem)changes.changes[0];
	}

	/// <summary>
	/// Key under which the importer stores the author: domain and user joined by a StringTable
	/// separator, then formatted by Shared_Methods.
	/// </summary>
	static string Alice { get { return sessioninterfaces.Shared_Methods.GetNetWrixCapitalizedUserName("TEST" + K(638457612) + "alice"); } }

	[Fact]
	public void EventGivesTheChangeItsAuthorTimeAndController()
	{
		// Half an hour into the window, so well inside it.
		DateTime time = From.AddMinutes(30);
		ADChangeElem element = Import(time, false);
		Assert.Equal(time, (DateTime)element.hWhoChanged[Alice]);
		Assert.Equal(time, element.when);
		// dc1 is the controller name that WriteEventFile puts into every file name.
		Assert.Equal(new List<string> { "dc1" }, element.hWhereChanged[Alice]);
	}

	[Fact]
	public void RecordContinuedOnTheNextLineIsReadWhole()
	{
		Assert.True(Import(From.AddMinutes(5), true).hWhoChanged.ContainsKey(Alice));
	}

	[Fact]
	public void WindowEndIsOutsideTheWindow()
	{
		// A record exactly at To leaves the change with no authors, while one exactly at From
		// credits it, so the window includes its start and excludes its end. Each call writes its
		// own file, named after its record time.
		Assert.Empty(Import(To, false).hWhoChanged);
		Assert.True(Import(From, false).hWhoChanged.ContainsKey(Alice));
	}

	[Fact]
	public void PlaceholderAuthorOfAnExcludedPropertyIsATimeAsTheEventReporterReadsIt()
	{
		ADChanges changes = ModifiedDescription();
		ADChangeElem element = (ADChangeElem)changes.changes[0];
		((ADChangeDetails)element.arrDetails[0]).strPropName = StringTable.Get(638451873);
		new ChangeImporter().ProcessChanges(changes, null, new List<string>(), "test.local", From, To);
		// No event files are imported before the reporter merges the element; the author table
		// must then hold DateTime.MinValue under the StringTable key.
		new AdChangeEventReporter(changes, new List<ADCRLib.Exchange2010.AALResult._Event>(), "test.local", null).MergeChangeElem(element);
		Assert.Equal(DateTime.MinValue, element.hWhoChanged[StringTable.Get(638482110)]);
	}

	[Fact]
	public void PasswordResetSeenOnlyInEventsIsAddedAsAChange()
	{
		// A record of event id 4724 carrying the target SID and name and the author; no change in
		// the list refers to that object.
		string F = K(638471089), KV = K(638471049), sid = "S-1-5-21-1-2-3-1105", time = From.AddMinutes(7).ToString("yyyyMMddHHmmss") + "Z";
		var file = EventFileTests.WriteEventFile(dir, 1, From, 1, From, K(638470821) + F + K(638471041) + KV + "4724" + F + K(638471066) + KV + "1B" + F + K(638471020) + KV + time
			+ F + K(638471027) + KV + sid + F + K(638471032) + KV + "TEST" + F + K(638471013) + KV + "Ann" + F + K(638471006) + KV + "alice" + F + K(638470993) + KV + "TEST");
		ADChanges changes = new ADChanges();
		ChangeImporter importer = new ChangeImporter();
		// With this flag on, an event that matches no change in the list adds a new element.
		importer.allowNewElements = true;
		importer.ProcessChanges(changes, null, new List<string> { Path.Combine(dir, file.FileName) }, "test.local", From, To);

		// The added element takes the record's SID, a single detail whose name comes from
		// StringTable, and the author at the record's time, seven minutes into the window.
		ADChangeElem added = (ADChangeElem)Assert.Single(changes.changes);
		Assert.Equal(sid, added.ObjectSid);
		Assert.Equal(StringTable.Get(638481627), ((ADChangeDetails)Assert.Single(added.arrDetails)).strPropName);
		Assert.Equal(From.AddMinutes(7), (DateTime)added.hWhoChanged[Alice]);
	}

	/// <summary>A 565 record (on a source of code 2000) of an added "user" by TEST\alice.</summary>
	static AdChangeRecord Record565(DateTime time)
	{
		string F = K(638471089), KV = K(638471049);
		// ActiveResolver is static and is set only when it is still null, so later calls and other
		// tests reuse the same resolver.
		if (ChangeImporter.ActiveResolver == null)
			ChangeImporter.ActiveResolver = new ADCRLib.SchemaResolver("test.local");
		// Event id 565 with object type user, read from a source of code 2000.
		return new AdChangeRecord(K(638471908) + K(638471931) + F + K(638471041) + KV + "565" + F + K(638471066) + KV + "1C" + F + K(638471020) + KV + time.ToString("yyyyMMddHHmmss") + "Z"
			+ F + K(638470252) + KV + "user" + K(638470982) + F + K(638470392) + KV + K(638470387) + F + K(638470373) + KV + "TEST" + F + K(638470943) + KV + "alice", new AdChangeRecord.SourceKind(2000));
	}

	[Fact]
	public void Record565MatchesAChangeByItsObjectType()
	{
		AdChangeRecord record = Record565(From);
		Assert.Equal(565, record.EventId);
		// A change whose object type is user gives a Matches result of 0.
		Assert.Equal(0, record.Matches(new ADChangeElem { strObjectType = "user" }));
	}

	[Fact]
	public void Record565CreditsTheAddedChangeClosestInTimeEvenMinutesAway()
	{
		DateTime time = From.AddMinutes(10);
		AdChangeRecord record = Record565(time);
		record.ObjectName = Guid1;
		// m_ParentsGUIDs is static: it maps Guid1 to the domain for this call only and is set back
		// to null right after it.
		ADCRLib.ADChangeBuilder.m_ParentsGUIDs = new System.Collections.Hashtable { { Guid1, "test.local" } };
		ADChanges changes = new ADChanges();
		// Two added users, 430 s (7 min 10 s) and 10 s after the record; the farther one is added
		// first, so list order cannot decide the match.
		foreach (int seconds in new[] { 430, 10 })
			changes.changes.Add(new ADChangeElem { ctChangeType = ChangeType.Added, strObjectType = "user", strObjectPath = "test.local" + K(638457612) + seconds, WhenChanged = time.AddSeconds(seconds).ToString("yyyyMMddHHmmss") + "Z" });

		new ChangeImporter().ApplyEventToChanges(changes, null, record, "dc1", "test.local");
		ADCRLib.ADChangeBuilder.m_ParentsGUIDs = null;

		Assert.Empty(((ADChangeElem)changes.changes[0]).hWhoChanged);
		// Only the change 10 s away gets the author at the record's time; the change over seven
		// minutes away is left without an author.
		Assert.Equal(time, (DateTime)((ADChangeElem)changes.changes[1]).hWhoChanged[Alice]);
	}
}
