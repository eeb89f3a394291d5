using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace ADCRLib
{
	/// <summary>
	/// A collected event file kept gzip-compressed on disk. BeginUsing gives the path of a readable
	/// copy: a gzip file is unpacked into a temporary file outside the event folder, which StopUsing
	/// deletes again; a file that is not gzip is read in place and StopUsing leaves it alone.
	/// </summary>
	public class CompressedFile
	{
		private readonly string m_path;
		private string m_tempPath = string.Empty;

		public CompressedFile(string path)
		{
			m_path = path;
		}

		/// <summary>
		/// Returns the path to read, or an empty string when the file is missing or cannot be
		/// unpacked (the failure is traced).
		/// </summary>
		public string BeginUsing()
		{
			StopUsing();
			try
			{
				if (!File.Exists(m_path))
					return string.Empty;
				if (!IsGZip(m_path))
					return m_path;
				string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".evx");
				using (FileStream input = File.OpenRead(m_path))
				using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
				using (FileStream output = File.Create(temp))
				{
					gzip.CopyTo(output);
				}
				m_tempPath = temp;
				return temp;
			}
			catch (Exception ex)
			{
				Trace.TraceError("CompressedFile.BeginUsing({0}): {1}", m_path, ex.Message);
				StopUsing();
				return string.Empty;
			}
		}

		/// <summary>Deletes the unpacked copy, if one was made.</summary>
		public void StopUsing()
		{
			if (string.IsNullOrEmpty(m_tempPath))
				return;
			try
			{
				File.Delete(m_tempPath);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("CompressedFile.StopUsing({0}): {1}", m_tempPath, ex.Message);
			}
			m_tempPath = string.Empty;
		}

		private static bool IsGZip(string path)
		{
			using (FileStream fs = File.OpenRead(path))
			{
				return fs.ReadByte() == 0x1f && fs.ReadByte() == 0x8b;
			}
		}
	}
}
