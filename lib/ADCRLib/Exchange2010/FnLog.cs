using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ADCRLib.Exchange2010
{
	/// <summary>
	/// Writes one configuration dump of the mail servers: the records of the collectors go into the
	/// dump file (an XML document, written by Save), and error lines go through Writer into the
	/// dump's error file, the dump path plus the error-file suffix, which the scan reads back.
	/// </summary>
	internal sealed class FnLog
	{
		private readonly string path;
		private readonly List<object> records = new List<object>();

		public StreamWriter Writer;

		public FnLog(string path)
		{
			this.path = path;
			this.Writer = new StreamWriter(path + StringTable.GetString(638472590), true, EcrGlobals.EncodingDumpErrorFile);
		}

		public void WriteServers(List<ExchangeScanner.ServerCollector.ServerRecord> items)
		{
			this.records.AddRange(items.ConvertAll<object>(delegate(ExchangeScanner.ServerCollector.ServerRecord r) { return r; }));
		}

		public void WriteDsAccess(List<ExchangeScanner.DsAccessCollector.DsAccessRecord> items)
		{
			this.records.AddRange(items.ConvertAll<object>(delegate(ExchangeScanner.DsAccessCollector.DsAccessRecord r) { return r; }));
		}

		public void WriteMailboxes(List<ExchangeScanner.MailboxCollector.MailboxRecord> items)
		{
			this.records.AddRange(items.ConvertAll<object>(delegate(ExchangeScanner.MailboxCollector.MailboxRecord r) { return r; }));
		}

		public void WritePublicFolders(List<ExchangeScanner.PublicFolderCollector.PublicFolderRecord> items)
		{
			this.records.AddRange(items.ConvertAll<object>(delegate(ExchangeScanner.PublicFolderCollector.PublicFolderRecord r) { return r; }));
		}

		/// <summary>
		/// Writes the dump: a Record element per record with its kind, description and failure, and
		/// a Property element per other field that holds a value (arrays joined with ';').
		/// </summary>
		public void Save()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter xml = XmlWriter.Create(this.path, settings))
			{
				xml.WriteStartElement("ExchangeDump");
				xml.WriteAttributeString("Created", DateTime.Now.ToString("s"));
				foreach (object record in this.records)
				{
					xml.WriteStartElement("Record");
					foreach (FieldInfo field in record.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
					{
						object value = field.GetValue(record);
						if (value == null)
						{
							continue;
						}
						string text = value is string[] ? string.Join(";", (string[])value) : Convert.ToString(value);
						if (field.Name == "kind" || field.Name == "description" || field.Name == "failed" || field.Name == "errorText")
						{
							xml.WriteAttributeString(field.Name, text);
						}
						else
						{
							xml.WriteStartElement("Property");
							xml.WriteAttributeString("Name", field.Name);
							xml.WriteAttributeString("Value", text);
							xml.WriteEndElement();
						}
					}
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
			}
		}

		public void Close()
		{
			if (this.Writer != null)
			{
				this.Writer.Close();
				this.Writer = null;
			}
		}
	}
}
