/*
 * Tests EventFileMerger on gzip event files written to a temp folder made for each test.
 * WriteEventFile, which ChangeImportTests also uses, names each file with
 * StringFunctions.ConstructEventFileName for server dc1 and writes one line per record. The tests
 * read the merged archive's name back through AdevtFileManager.ParseEventFileName and its content
 * through ReadArchive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ADCRLib.EventFileEngine;
using ADCRLib.RealTime;
using Xunit;

public class EventFileTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "evt-" + Guid.NewGuid().ToString("N"));

	public EventFileTests() { Directory.CreateDirectory(dir); }

	public void Dispose() { Directory.Delete(dir, true); }

	/// <summary>Writes a gzip event file of server dc1 and returns its description.</summary>
	internal static AdevtFile WriteEventFile(string dir, uint firstRN, DateTime first, uint lastRN, DateTime last, params string[] lines)
	{
		string name = StringFunctions.ConstructEventFileName("dc1", firstRN, first, lastRN, last);
		// Disposing the writer flushes it and closes the gzip stream and the file, so the file is
		// complete before anything reads it.
		using (var gz = new GZipStream(File.Create(Path.Combine(dir, name)), CompressionMode.Compress))
		using (var w = new StreamWriter(gz))
			foreach (string line in lines)
				w.WriteLine(line);
		// The description repeats the parts of the name, in the form the merger and the importer
		// take as input.
		return new AdevtFile { UniqueName = "dc1", FilePath = dir, FileName = name, StartRN = firstRN, StartDT = first, EndRN = lastRN, EndDT = last };
	}

	static string[] ReadArchive(string path)
	{
		using (var r = new StreamReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress)))
			return r.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
	}

	[Fact]
	public void MergesTwoFilesIntoOneDatedArchive()
	{
		var t = new DateTime(2026, 12, 1, 10, 0, 0);
		var later = WriteEventFile(dir, 11, t.AddHours(1), 20, t.AddHours(2), "record c");
		var earlier = WriteEventFile(dir, 1, t, 10, t.AddMinutes(30), "record a", "record b");
		// The later file is listed first, yet the name and content come out in time order; 1 << 20
		// is a size limit of 1 MiB, far above these files.
		new EventFileMerger(dir, "dc1", new List<AdevtFile> { later, earlier }, 1 << 20).MergeEventFiles();

		string[] files = Directory.GetFiles(dir);
		Assert.Single(files);
		string server; uint firstRN, lastRN; DateTime first, last;
		AdevtFileManager.ParseEventFileName(files[0], out server, out firstRN, out first, out lastRN, out last);
		// The archive's name spans both sources: first record 1 at t, last record 20 at t plus two
		// hours.
		Assert.Equal(new object[] { "dc1", 1u, t, 20u, t.AddHours(2) }, new object[] { server, firstRN, first, lastRN, last });
		// Each source ends with its own line break, and the merger adds one more after each
		// source: "a, b" then a break, then "c" then a break, which splits into a, b, empty, c,
		// empty, empty.
		Assert.Equal(new[] { "record a", "record b", "", "record c", "", "" }, ReadArchive(files[0]));
	}

	[Fact]
	public void SourceAsLargeAsTheLimitIsNotMergedAndStays()
	{
		var t = new DateTime(2026, 12, 1, 10, 0, 0);
		var a = WriteEventFile(dir, 1, t, 10, t.AddMinutes(5), "record a");
		var b = WriteEventFile(dir, 11, t.AddMinutes(6), 20, t.AddMinutes(9), "record b");
		// A limit of 1 byte: every gzip file is at least that large, so no source is merged and
		// both files are left where they were.
		new EventFileMerger(dir, "dc1", new List<AdevtFile> { a, b }, 1).MergeEventFiles();

		Assert.Equal(2, Directory.GetFiles(dir).Length);
		Assert.True(File.Exists(Path.Combine(dir, a.FileName)) && File.Exists(Path.Combine(dir, b.FileName)));
	}
}
