using System;
using System.IO;
using System.Text;

namespace EllaVanLib.IO
{
	/// <summary>
	/// A line reader over a file that knows the byte offset of the next line it will read, so a
	/// caller can look ahead at a line and go back to it (Position = saved offset).
	/// </summary>
	public class PositionableStreamReader : StreamReader
	{
		private readonly Encoding m_encoding;
		private long m_position;

		public PositionableStreamReader(string path, Encoding encoding)
			: base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), encoding, false)
		{
			m_encoding = encoding;
			byte[] preamble = encoding.GetPreamble();
			if (preamble.Length > 0 && StartsWith(BaseStream, preamble))
				m_position = preamble.Length;
			Position = m_position;
		}

		/// <summary>Byte offset of the next line; setting it moves the reader there.</summary>
		public long Position
		{
			get { return m_position; }
			set
			{
				BaseStream.Seek(value, SeekOrigin.Begin);
				DiscardBufferedData();
				m_position = value;
			}
		}

		/// <summary>Reads a line ended by \n, \r\n or \r and moves Position past its end.</summary>
		public override string ReadLine()
		{
			StringBuilder line = new StringBuilder();
			int c = Read();
			if (c < 0)
				return null;
			int ending = 0;
			while (c >= 0)
			{
				if (c == '\n')
				{
					ending = 1;
					break;
				}
				if (c == '\r')
				{
					ending = 1;
					if (Peek() == '\n')
					{
						Read();
						ending = 2;
					}
					break;
				}
				line.Append((char)c);
				c = Read();
			}
			string text = line.ToString();
			m_position += m_encoding.GetByteCount(text) + ending;
			return text;
		}

		private static bool StartsWith(Stream stream, byte[] prefix)
		{
			byte[] head = new byte[prefix.Length];
			stream.Seek(0, SeekOrigin.Begin);
			int read = stream.Read(head, 0, head.Length);
			if (read != prefix.Length)
				return false;
			for (int i = 0; i < prefix.Length; i++)
				if (head[i] != prefix[i])
					return false;
			return true;
		}
	}
}
