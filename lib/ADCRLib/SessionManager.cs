using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sessioninterfaces;

namespace ADCRLib
{
	/// <summary>
	/// The session history of one provider and domain: an XML list of one_session kept in the
	/// domain's folder under the task's save path, newest last.
	/// </summary>
	public class SessionManager
	{
		private readonly eSessionProvider provider;
		private readonly string historyFile;

		public SessionManager(eSessionProvider provider, string savePath, string domainName)
		{
			this.provider = provider;
			historyFile = Path.Combine(Path.Combine(savePath ?? string.Empty, domainName ?? string.Empty), "sessions_" + provider.ToString() + ".xml");
		}

		/// <summary>All stored sessions, oldest first; none when no history exists yet.</summary>
		public List<one_session> LoadSessions()
		{
			if (!File.Exists(historyFile))
				return new List<one_session>();
			using (FileStream stream = File.OpenRead(historyFile))
			{
				return (List<one_session>)new XmlSerializer(typeof(List<one_session>)).Deserialize(stream);
			}
		}

		/// <summary>Appends session to the history; a session of another provider is refused.</summary>
		public void SaveSession(one_session session)
		{
			if (session == null)
				throw new ArgumentNullException("session");
			if (session.Provider != provider)
				throw new ArgumentException("The session belongs to " + session.Provider + ", not to " + provider + ".");
			List<one_session> sessions = LoadSessions();
			sessions.Add(session);
			Directory.CreateDirectory(Path.GetDirectoryName(historyFile));
			string temp = historyFile + ".tmp";
			using (FileStream stream = File.Create(temp))
			{
				new XmlSerializer(typeof(List<one_session>)).Serialize(stream, sessions);
			}
			if (File.Exists(historyFile))
				File.Delete(historyFile);
			File.Move(temp, historyFile);
		}
	}
}
