using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ADCRLib.ADUtils;

namespace ADCRLib.Exchange2010
{
	/// <summary>
	/// The form an event names its modified object in.
	/// </summary>
	public enum FormatModifiedObject
	{
		/// <summary>A bare object name or alias.</summary>
		Name,
		/// <summary>A canonical name, "domain/container/name".</summary>
		CN,
		/// <summary>A distinguished name, "CN=name,...,DC=domain".</summary>
		DN
	}

	/// <summary>
	/// Thrown when audit-log XML cannot be read.
	/// </summary>
	[Serializable]
	public class AALResultException : Exception
	{
		public AALResultException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// A list of events of the mail server's admin audit log, as the audit-log search gives them
	/// and as the collection stores them: an XML document with one Event element per cmdlet run.
	/// </summary>
	[Serializable]
	[XmlRoot("AALResult")]
	public class AALResult
	{
		[XmlElement("Event")]
		public List<_Event> Events = new List<_Event>();

		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(AALResult));

		/// <summary>
		/// Reads events from XML text; text that is not such a document throws AALResultException.
		/// </summary>
		public static AALResult GetSearchResultsFromXmlString(string xml)
		{
			try
			{
				using (StringReader reader = new StringReader(xml ?? string.Empty))
				{
					return (AALResult)serializer.Deserialize(reader);
				}
			}
			catch (InvalidOperationException ex)
			{
				throw new AALResultException("The audit log result cannot be read: " + (ex.InnerException ?? ex).Message, ex);
			}
		}

		public static AALResult GetSearchResultsFromXmlFile(string fileName)
		{
			return GetSearchResultsFromXmlString(File.ReadAllText(fileName, Encoding.UTF8));
		}

		public static string SaveSearchResultsToXmlString(AALResult result)
		{
			using (StringWriter writer = new StringWriter())
			{
				serializer.Serialize(writer, result);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Writes the events to fileName, replacing the file.
		/// </summary>
		public static void SaveSearchResultsToXmlFile(string fileName, AALResult result)
		{
			using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
			{
				serializer.Serialize(writer, result);
			}
		}

		/// <summary>
		/// One run of a management cmdlet: who ran it (Caller), on which server, when (RunDateUTC),
		/// on which object, with which parameters and which properties it changed. UserNT4 and
		/// UserDN hold the resolved forms of the user names the values name, when the collection
		/// could resolve them.
		/// </summary>
		[Serializable]
		public class _Event
		{
			[XmlAttribute] public string Caller = string.Empty;
			[XmlAttribute] public string Cmdlet = string.Empty;
			[XmlAttribute] public string ObjectModified = string.Empty;
			[XmlAttribute] public string OriginatingServer = string.Empty;
			[XmlAttribute] public string RunDateUTC = string.Empty;
			[XmlAttribute] public bool Succeeded = true;
			/// <summary>The error the cmdlet ended with; empty when it succeeded.</summary>
			[XmlAttribute] public string Error = string.Empty;
			private string objectModifiedOrig;

			/// <summary>The modified object as the audit log wrote it (ObjectModified may since have been resolved).</summary>
			[XmlAttribute("ObjectModifiedOriginal")]
			public string ObjectModified_orig
			{
				get { return objectModifiedOrig ?? ObjectModified; }
				set { objectModifiedOrig = value; }
			}

			public _CmdletParameters CmdletParameters = new _CmdletParameters();
			public _ModifiedProperties ModifiedProperties = new _ModifiedProperties();
			public _UserNT4 UserNT4;
			public _UserDN UserDN;

			[Serializable]
			public class _CmdletParameters
			{
				[XmlElement("Parameter")]
				public List<_Parameter> Parameters = new List<_Parameter>();

				[Serializable]
				public class _Parameter
				{
					[XmlAttribute] public string Name = string.Empty;
					[XmlAttribute] public string Value = string.Empty;
				}
			}

			[Serializable]
			public class _ModifiedProperties
			{
				[XmlElement("Property")]
				public List<_Property> Properties = new List<_Property>();

				[Serializable]
				public class _Property
				{
					[XmlAttribute] public string Name = string.Empty;
					[XmlAttribute] public string OldValue = string.Empty;
					[XmlAttribute] public string NewValue = string.Empty;
				}
			}

			/// <summary>A user name as the event gave it (Name) and its resolved form (Value).</summary>
			[Serializable]
			public class _UserFormat
			{
				[XmlAttribute] public string Name = string.Empty;
				[XmlAttribute] public string Value = string.Empty;
			}

			[Serializable]
			public class _UserNT4
			{
				[XmlElement("User")]
				public List<_UserFormat> Users = new List<_UserFormat>();
			}

			[Serializable]
			public class _UserDN
			{
				[XmlElement("User")]
				public List<_UserFormat> Users = new List<_UserFormat>();
			}

			/// <summary>
			/// True for a canonical name ("domain/container/name") that can be resolved to other
			/// forms.
			/// </summary>
			public static bool CheckCanonicalFormat(string name)
			{
				return ADsPathDetector.IsCanonicalName(name);
			}

			/// <summary>
			/// The form ObjectModified is written in; with bTrace the result is traced.
			/// </summary>
			public FormatModifiedObject FormatMO(bool bTrace)
			{
				FormatModifiedObject format;
				if (ADsPathDetector.IsCanonicalName(this.ObjectModified))
				{
					format = FormatModifiedObject.CN;
				}
				else if (this.ObjectModified.IndexOf('=') > 0 && this.ObjectModified.IndexOf('/') == -1)
				{
					format = FormatModifiedObject.DN;
				}
				else
				{
					format = FormatModifiedObject.Name;
				}
				if (bTrace)
				{
					Trace.TraceInformation("Modified object '{0}' is in {1} form", this.ObjectModified, format);
				}
				return format;
			}

			/// <summary>
			/// ObjectModified as a directory object path ("test.local/Users/Ann"): a canonical name
			/// is normalised, a distinguished name is turned into its canonical form; a bare name
			/// names no path and comes back as it is.
			/// </summary>
			public string ConvertAALObjectNameToADCRPath()
			{
				switch (this.FormatMO(false))
				{
					case FormatModifiedObject.CN:
						return EllaVanLib.AD_Utils.CNToObjectPath(this.ObjectModified);
					case FormatModifiedObject.DN:
						return EllaVanLib.AD_Utils.CNToObjectPath(EllaVanLib.AD_Utils.DNToObjectPathLikeCrackNames(this.ObjectModified));
					default:
						return this.ObjectModified;
				}
			}
		}
	}
}
