/*
 * Concatenates the text of a list of compressed event files into temporary files in SourcePath,
 * and gzips each one into a named event file once it reaches the size limit. MergeEventFiles sorts
 * the inputs and, when there are at least two, passes each small enough source to MergeTmpFiles.
 * MergeTmpFiles extracts the source through CompressedFile, appends its lines to the current .tmp
 * output and widens that output's start and end bounds. GZipFile compresses a finished output
 * under a name built from those bounds. mergedFiles holds the sources appended since the last
 * compression; they are deleted after compression succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using ADCRLib;
using ADCRLib.EventFileEngine;
using ADCRLib.RealTime;

public sealed class EventFileMerger
{
    /// <summary>
    /// Sources appended to the current output. The list is cleared after every compression attempt
    /// and at the end of every merge run.
    /// </summary>
    private readonly List<string> mergedFiles = new List<string>();
    private readonly List<string> newlyCreatedFile = new List<string>();
    private readonly long maxFileSize;

    /// <summary>
    /// A source whose stored file is 20971520 bytes (20 MiB) or larger is logged and skipped.
    /// </summary>
    private long sizeExport = 20971520L;
    private readonly List<string> tmpFileNames = new List<string>();
    private string UniqueName = string.Empty;
    private string SourcePath = string.Empty;

    /// <summary>
    /// List of events files that need to be merged
    /// </summary>
    private List<AdevtFile> toBeMergedList = new List<AdevtFile>();

    private string StatusText = string.Empty;

    /// <summary>
    /// aMaxFileSize is the output length in bytes at which an output is compressed and a new one is
    /// begun.
    /// </summary>
    public EventFileMerger(string aSourcePath, string aUniqueName, List<AdevtFile> aToBeMergedList,
        long aMaxFileSize)
    {
        SourcePath = aSourcePath;
        UniqueName = aUniqueName;
        toBeMergedList = aToBeMergedList;
        maxFileSize = aMaxFileSize;
    }

    /// <summary>
    /// Returns the size passed to the constructor at which a merged file is closed and gzipped.
    /// </summary>
    public long GetMaxFileSize()
    {
        return maxFileSize;
    }

    public string GetFolderPath()
    {
        return SourcePath;
    }

    public string GetUniqueName()
    {
        return UniqueName;
    }

    public List<AdevtFile> GetEventFiles()
    {
        return toBeMergedList;
    }

    public string GetStatusText()
    {
        return StatusText;
    }

    public List<string> GetMessages()
    {
        return tmpFileNames;
    }

    /// <summary>
    /// Nothing happens when the list is empty or the name or path is blank, and merging needs at
    /// least two files. With a single file the try block still runs its finally, which deletes
    /// every .tmp file directly under SourcePath, whatever created it.
    /// </summary>
    public void MergeEventFiles()
    {
        Trace.TraceInformation("Export pointer. Unique name: {0} start.", UniqueName);
        if (toBeMergedList.Count == 0) return;
        if (string.IsNullOrEmpty(UniqueName)) return;
        if (string.IsNullOrEmpty(SourcePath)) return;
        try
        {
            toBeMergedList.Sort();
            if (toBeMergedList.Count >= 2)
            {
                // The output begins with no size or bounds. MergeTmpFiles creates its randomly
                // named .tmp file on the first append.
                var finalAdevtFile = new AdevtFile();
                finalAdevtFile.LongSize = 0;
                finalAdevtFile.UniqueName = UniqueName;
                finalAdevtFile.FilePath = SourcePath;
                finalAdevtFile.FileName = Path.ChangeExtension(Path.GetRandomFileName(), ".tmp");
                foreach (var adevtFile in toBeMergedList)
                {
                    var tmpPath = Path.Combine(adevtFile.FilePath, adevtFile.FileName);
                    var tmpCF = new CompressedFile(tmpPath);
                    var tmpFs = new FileInfo(tmpPath);
                    if (tmpFs.Length < sizeExport)
                    {
                        MergeTmpFiles(finalAdevtFile, adevtFile, tmpCF);
                        // Checked after each append. With a limit of 1000 bytes and sources adding
                        // 600 and 500, the output is 1100 bytes after the second source, so it is
                        // compressed and the third source goes into a new .tmp name. An output can
                        // therefore exceed the limit by up to one source.
                        if (finalAdevtFile.LongSize >= GetMaxFileSize())
                        {
                            GZipFile(finalAdevtFile);
                            finalAdevtFile.Clear();
                            finalAdevtFile.FileName = Path.ChangeExtension(Path.GetRandomFileName(), ".tmp");
                        }
                    }
                    else
                    {
                        Trace.TraceInformation(@"ExportPointer.MergeTmpFiles(): File {0} will not be merged.",
                            Path.Combine(adevtFile.FilePath, adevtFile.FileName));
                    }
                }
                // Compresses the last, partly filled output if it has content or has both time
                // bounds set.
                if ((finalAdevtFile.LongSize != 0) || ((finalAdevtFile.StartDT != DateTime.MinValue) &&
                    (finalAdevtFile.EndDT != DateTime.MinValue)))
                    GZipFile(finalAdevtFile);
                foreach (var file in mergedFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(@"Cannot delete file: {0} Message: {1} Stack Trace: {2}", file,
                            ex.Message, ex.StackTrace);
                    }
                }
                Trace.TraceInformation(string.Format("Sucessfully export pointer. Unique name: {0}", UniqueName));
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            // This also removes the current output if it was never compressed.
            var toDelFiles = Directory.GetFiles(SourcePath, "*.tmp", SearchOption.TopDirectoryOnly);
            foreach (var file in toDelFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(@"Cannot delete file: {0} Message: {1} Stack Trace: {2}", file,
                        ex.Message, ex.StackTrace);
                }
            }
            mergedFiles.Clear();
        }
    }

    /// <summary>
    /// Streams the .tmp output through a GZipStream in 4096-byte chunks into a file whose name
    /// StringFunctions.ConstructEventFileName builds from the unique name and the output's start
    /// and end RN and DT. On success it then deletes the .tmp file and each listed source. Any
    /// exception is logged and swallowed after mergedFiles is cleared, so the sources are kept when
    /// compression fails.
    /// </summary>
    private void GZipFile(AdevtFile outFile)
    {
        try
        {
            var inFile = File.OpenRead(Path.Combine(outFile.FilePath, outFile.FileName));
            try
            {
                var fullFilePath = Path.Combine(SourcePath,
                    StringFunctions.ConstructEventFileName(UniqueName, outFile.StartRN, outFile.StartDT,
                        outFile.EndRN, outFile.EndDT));
                var tmpOut = File.Create(fullFilePath);
                try
                {
                    var gzs = new GZipStream(tmpOut, CompressionMode.Compress);
                    var buffer = new byte[4096];
                    int bytesRead;
                    while ((bytesRead = inFile.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        gzs.Write(buffer, 0, bytesRead);
                    }
                    // Closing the GZipStream before tmpOut writes out the remaining compressed
                    // data.
                    gzs.Close();
                    Trace.TraceInformation(@"GZipFile() {0}", tmpOut.Name);
                }
                finally
                {
                    tmpOut?.Close();
                }
            }
            finally
            {
                inFile?.Close();
            }
            File.Delete(Path.Combine(outFile.FilePath, outFile.FileName));
            foreach (var file in mergedFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(@"Cannot delete file: {0} Message: {1} Stack Trace: {2}", file,
                        ex.Message, ex.StackTrace);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(@"{0}, {1}", ex.Message, ex.StackTrace);
            mergedFiles.Clear();
        }
        finally
        {
            // If the next output's .tmp file is removed here, the append-mode StreamWriter in
            // MergeTmpFiles creates it again.
            var toDelFiles = Directory.GetFiles(SourcePath, "*.tmp", SearchOption.TopDirectoryOnly);
            foreach (var file in toDelFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(@"Cannot delete file: {0} Message: {1} Stack Trace: {2}", file,
                        ex.Message, ex.StackTrace);
                }
            }
            mergedFiles.Clear();
        }
    }

    /// <summary>
    /// Appends one extracted source to outFile's .tmp file and updates outFile's bounds and size.
    /// The outer catch swallows every failure, so MergeEventFiles moves on to the next source. A
    /// failed source never enters mergedFiles and so is kept.
    /// </summary>
    private void MergeTmpFiles(AdevtFile outFile, AdevtFile inFile, CompressedFile tmpCF)
    {
        var merged = true;
        try
        {
            // If the output has no start yet, or this source starts earlier, the output file is
            // created empty and takes this source's start date and RN.
            if (outFile.StartDT == DateTime.MinValue || inFile.StartDT < outFile.StartDT)
                try
                {
                    File.Create(Path.Combine(outFile.FilePath, outFile.FileName)).Close();
                    outFile.StartDT = inFile.StartDT;
                    outFile.StartRN = inFile.StartRN;
                }
                catch (Exception ex)
                {
                    Trace.TraceError(@"Cannot create file. {0} {1}", ex.Message, ex.StackTrace);
                    throw;
                }
            try
            {
                var linesWritten = false;
                var outStr = new StreamWriter(Path.Combine(outFile.FilePath, outFile.FileName), true);
                try
                {
                    // BeginUsing returns the path of the extracted text. The StopUsing in the
                    // finally below pairs with it, even when copying fails.
                    var extractedFile = tmpCF.BeginUsing();
                    var inFileInfo = new FileInfo(extractedFile);
                    // A source that alone reaches the limit while the output is still empty is
                    // marked unmerged. Its bounds, LongSize and mergedFiles stay unchanged, so the
                    // source is kept.
                    if (outFile.LongSize == 0 && inFileInfo.Length >= GetMaxFileSize())
                    {
                        merged = false;
                    }
                    var inStr = new StreamReader(extractedFile);
                    try
                    {
                        outStr.AutoFlush = true;
                        while (!inStr.EndOfStream)
                        {
                            linesWritten = true;
                            var line = inStr.ReadLine();
                            outStr.WriteLine(line);
                        }
                    }
                    finally
                    {
                        inStr?.Close();
                    }
                    // A blank line after each non-empty source separates consecutive sources in
                    // the output.
                    if (linesWritten)
                    {
                        outStr.WriteLine(@"");
                    }
                }
                finally
                {
                    outStr?.Close();
                    tmpCF.StopUsing();
                }
                if (merged)
                {
                    // The end bounds come from the latest merged source. LongSize is the real file
                    // length, including the separator line, and MergeEventFiles compares it with
                    // the limit.
                    outFile.EndDT = inFile.EndDT;
                    outFile.EndRN = inFile.EndRN;
                    var fileInfo = new FileInfo(Path.Combine(outFile.FilePath, outFile.FileName));
                    outFile.LongSize = fileInfo.Length;

                    mergedFiles.Add(Path.Combine(inFile.FilePath, inFile.FileName));
                }
                else
                {
                    Trace.TraceInformation(@"File: {0} wasn't merged.", Path.Combine(inFile.FilePath, inFile.FileName));
                }
            }
            catch (Exception ex)
            {
                // LongSize still holds the size before this source, because it is updated only on
                // success, so it gives the point to cut back to.
                newlyCreatedFile.Add(Path.Combine(outFile.FilePath, outFile.FileName));
                Trace.TraceError(
                    @"ExportPointer.MergeTmpFiles() can not merge file {0} Message: {1} Stack Trace: {2}",
                    Path.Combine(inFile.FilePath, inFile.FileName), ex.Message, ex.StackTrace);
                // The lines of this source written before the failure are cut off again, as the
                // source is kept.
                using (var batch = new FileStream(Path.Combine(outFile.FilePath, outFile.FileName), FileMode.Open))
                    batch.SetLength(outFile.LongSize);
                throw;
            }
        }
        catch
        {
            // ignored
        }
    }
}
