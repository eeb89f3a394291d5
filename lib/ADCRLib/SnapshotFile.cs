using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace ADCRLib
{
	/// <summary>
	/// One directory object as a snapshot keeps it: its DN, its GUID (objectGUID, or the
	/// directory's entryUUID where there is no objectGUID; empty when neither is read), its class
	/// (the last objectClass value, the most specific one) and every attribute read, name in lower
	/// case, values as text (binary values in base64, times as generalized time).
	/// </summary>
	public sealed class SnapshotObject
	{
		public string DN = string.Empty;
		public string Guid = string.Empty;
		public string ObjectClass = string.Empty;
		/// <summary>Attribute name (lower case) to its values.</summary>
		public SortedDictionary<string, List<string>> Properties = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);

		/// <summary>What a snapshot matches the object by: its GUID, or its DN in lower case without one.</summary>
		public string Key
		{
			get { return Guid.Length > 0 ? Guid.ToLowerInvariant() : DN.ToLowerInvariant(); }
		}

		/// <summary>DN of the object's parent (empty for a root).</summary>
		public string ParentDN
		{
			get { return SnapshotFile.ParentOf(DN); }
		}

		/// <summary>The first value of an attribute, or an empty text.</summary>
		public string GetValue(string name)
		{
			List<string> values;
			if (Properties.TryGetValue(name.ToLowerInvariant(), out values) && values.Count > 0)
				return values[0];
			return string.Empty;
		}

		/// <summary>The object as a search result gives it; adspath is not kept, it is the DN.</summary>
		public static SnapshotObject FromSearchResult(SearchResult result)
		{
			SnapshotObject item = new SnapshotObject();
			item.DN = ADSnapshot.DNOfPath(result.Path);
			foreach (string name in result.Properties.PropertyNames)
			{
				string lower = name.ToLowerInvariant();
				if (lower == "adspath")
					continue;
				List<string> values = new List<string>();
				foreach (object value in result.Properties[name])
					values.Add(ValueToText(value));
				item.Properties[lower] = values;
			}
			List<string> guid;
			if (item.Properties.TryGetValue("objectguid", out guid) && guid.Count > 0)
			{
				try
				{
					item.Guid = new System.Guid(Convert.FromBase64String(guid[0])).ToString();
				}
				catch (FormatException)
				{
					item.Guid = guid[0];
				}
				catch (ArgumentException)
				{
					item.Guid = guid[0];
				}
			}
			else
				item.Guid = item.GetValue("entryuuid");
			List<string> classes;
			if (item.Properties.TryGetValue("objectclass", out classes) && classes.Count > 0)
				item.ObjectClass = classes[classes.Count - 1];
			return item;
		}

		static string ValueToText(object value)
		{
			if (value == null)
				return string.Empty;
			byte[] bytes = value as byte[];
			if (bytes != null)
				return Convert.ToBase64String(bytes);
			if (value is DateTime)
				return ((DateTime)value).ToUniversalTime().ToString("yyyyMMddHHmmss.f'Z'", CultureInfo.InvariantCulture);
			IFormattable formattable = value as IFormattable;
			if (formattable != null)
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			return value.ToString();
		}

		internal void Write(XmlWriter writer)
		{
			writer.WriteStartElement("Object");
			writer.WriteAttributeString("dn", DN);
			writer.WriteAttributeString("guid", Guid);
			writer.WriteAttributeString("class", ObjectClass);
			foreach (KeyValuePair<string, List<string>> property in Properties)
			{
				writer.WriteStartElement("Property");
				writer.WriteAttributeString("name", property.Key);
				foreach (string value in property.Value)
				{
					if (IsXmlText(value))
						writer.WriteElementString("Value", value);
					else
					{
						// A value XML cannot carry (control characters) is kept in base64.
						writer.WriteStartElement("Value");
						writer.WriteAttributeString("encoding", "base64");
						writer.WriteString(Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		static bool IsXmlText(string value)
		{
			foreach (char c in value)
			{
				if (c < 0x20 && c != '\t' && c != '\n' && c != '\r')
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A snapshot file read back. The file is XML:
	/// &lt;ADSnapshot domain= server= time= domainDN= configurationDN= schemaDN= version= full=&gt;
	///   &lt;Object dn= guid= class=&gt; &lt;Property name=&gt; &lt;Value&gt;text&lt;/Value&gt;... &lt;/Property&gt;... &lt;/Object&gt;...
	/// &lt;/ADSnapshot&gt;
	/// Objects are kept by Key (GUID, else DN).
	/// </summary>
	public sealed class SnapshotFile
	{
		public const string RootElement = "ADSnapshot";

		public string Domain = string.Empty;
		public string ConfigurationDN = string.Empty;
		public string SchemaDN = string.Empty;
		/// <summary>Key to object.</summary>
		public Dictionary<string, SnapshotObject> Objects = new Dictionary<string, SnapshotObject>();
		/// <summary>DN in lower case to Key.</summary>
		public Dictionary<string, string> KeysByDN = new Dictionary<string, string>();

		/// <summary>Reads a snapshot file; a file that is not one throws InvalidDataException.</summary>
		public static SnapshotFile Load(string path)
		{
			SnapshotFile file = new SnapshotFile();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.CheckCharacters = false;
			using (XmlReader reader = XmlReader.Create(path, settings))
			{
				reader.MoveToContent();
				if (reader.NodeType != XmlNodeType.Element || reader.Name != RootElement)
					throw new InvalidDataException("Not a snapshot file: '" + path + "'");
				file.Domain = reader.GetAttribute("domain") ?? string.Empty;
				file.ConfigurationDN = reader.GetAttribute("configurationDN") ?? string.Empty;
				file.SchemaDN = reader.GetAttribute("schemaDN") ?? string.Empty;
				if (reader.IsEmptyElement)
					return file;
				reader.Read();
				while (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "Object")
						file.Add(ReadObject(reader));
					else
						reader.Skip();
				}
			}
			return file;
		}

		void Add(SnapshotObject item)
		{
			Objects[item.Key] = item;
			KeysByDN[item.DN.ToLowerInvariant()] = item.Key;
		}

		/// <summary>The object of a DN (any case), or null.</summary>
		public SnapshotObject FindByDN(string dn)
		{
			string key;
			if (dn != null && KeysByDN.TryGetValue(dn.ToLowerInvariant(), out key))
				return Objects[key];
			return null;
		}

		static SnapshotObject ReadObject(XmlReader reader)
		{
			SnapshotObject item = new SnapshotObject();
			item.DN = reader.GetAttribute("dn") ?? string.Empty;
			item.Guid = reader.GetAttribute("guid") ?? string.Empty;
			item.ObjectClass = reader.GetAttribute("class") ?? string.Empty;
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return item;
			}
			reader.Read();
			while (reader.NodeType == XmlNodeType.Element)
			{
				if (reader.Name != "Property")
				{
					reader.Skip();
					continue;
				}
				string name = (reader.GetAttribute("name") ?? string.Empty).ToLowerInvariant();
				List<string> values = new List<string>();
				if (reader.IsEmptyElement)
					reader.Read();
				else
				{
					reader.Read();
					while (reader.NodeType == XmlNodeType.Element)
					{
						bool base64 = reader.GetAttribute("encoding") == "base64";
						string value = reader.ReadElementContentAsString();
						values.Add(base64 ? Encoding.UTF8.GetString(Convert.FromBase64String(value)) : value);
					}
					reader.ReadEndElement();
				}
				item.Properties[name] = values;
			}
			reader.ReadEndElement();
			return item;
		}

		/// <summary>The parent DN of a DN: what follows its first unescaped comma (empty for none).</summary>
		public static string ParentOf(string dn)
		{
			int comma = FirstUnescapedComma(dn);
			return comma < 0 ? string.Empty : dn.Substring(comma + 1).Trim();
		}

		/// <summary>The first part of a DN ("cn=Alice" of "cn=Alice,ou=Users,...").</summary>
		public static string RdnOf(string dn)
		{
			if (string.IsNullOrEmpty(dn))
				return string.Empty;
			int comma = FirstUnescapedComma(dn);
			return comma < 0 ? dn : dn.Substring(0, comma);
		}

		/// <summary>Index of the first comma of a DN that a backslash does not escape; -1 for none.</summary>
		static int FirstUnescapedComma(string dn)
		{
			for (int i = 0; dn != null && i < dn.Length; i++)
			{
				if (dn[i] == '\\')
					i++;
				else if (dn[i] == ',')
					return i;
			}
			return -1;
		}
	}
}
