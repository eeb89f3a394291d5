/*
 * Contract for filling a caller's AdChangeRecord from a positionable stream, given a source kind
 * and path.
 */
using EllaVanLib.IO;

public interface IRecordReader
{
    void ReadRecord(ref AdChangeRecord record, AdChangeRecord.SourceKind source, string path, PositionableStreamReader reader);
}
