using System;
using System.Text;
using EllaVanLib.IO;

/// <summary>
/// Reads the rest of an event record from an event file. A record is one line of fields, each
/// field led by the field separator (StringTable 638471089); a record too long for one line goes
/// on in the following lines, which then begin with the field separator themselves. Any other
/// line (a blank line, the next record) ends the record and is left for the caller to read.
/// </summary>
public sealed class EventFileParser : IRecordReader
{
	public void ReadRecord(ref AdChangeRecord record, AdChangeRecord.SourceKind source, string path, PositionableStreamReader reader)
	{
		ReadContinuation(ref record, source, path, reader);
	}

	/// <summary>
	/// Appends the continuation lines that follow record in reader and, when there were any,
	/// replaces record with the record parsed from the whole text under source. Without
	/// continuation lines record stays the same instance. path names the file for the trace only.
	/// </summary>
	public static void ReadContinuation(ref AdChangeRecord record, AdChangeRecord.SourceKind source, string path, PositionableStreamReader reader)
	{
		string separator = StringTable.bzt(638471089);
		StringBuilder text = null;
		while (true)
		{
			long start = reader.Position;
			string line = reader.ReadLine();
			if (line == null)
				break;
			if (line.Length == 0 || !line.StartsWith(separator, StringComparison.Ordinal))
			{
				reader.Position = start;
				break;
			}
			if (text == null)
				text = new StringBuilder(record.RawText);
			text.Append(line);
		}
		if (text == null)
			return;
		System.Diagnostics.Trace.TraceInformation("Record continued over several lines in {0}", path);
		record = new AdChangeRecord(text.ToString(), source);
	}
}
