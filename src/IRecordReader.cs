using EllaVanLib.IO;

public interface IRecordReader
{
    /// <summary>
    /// The record is passed by ref, so an implementation may replace the caller's instance.
    /// </summary>
    void ReadRecord(ref AdChangeRecord name, AdChangeRecord.SourceKind alternativeLoc, string path, PositionableStreamReader reader);
}
