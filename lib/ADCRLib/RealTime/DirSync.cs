using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;

namespace ADCRLib.RealTime
{
	/// <summary>The naming context a real-time pass read.</summary>
	public enum DirSyncRoots
	{
		ADRoot,
		ConfigurationRoot,
		SchemaRoot
	}

	/// <summary>One object as a directory-synchronisation search returned it: its DN and the attributes that changed.</summary>
	[Serializable]
	public class DirSyncChangesObject
	{
		public string DN = string.Empty;
		public string ObjectClass = string.Empty;
		public bool IsDeleted;
		public Dictionary<string, List<string>> Attributes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>The directory-synchronisation cookies of a domain: the main domain's and a child domain's.</summary>
	public class RealTimeCookieContainer
	{
		public const string MainCookieFile = "main.cookie";
		public const string ChildCookieFile = "child.cookie";

		/// <summary>The cookie in use; the one read last or returned by the last search.</summary>
		public byte[] byteCurrentCookie;
		/// <summary>The task's domain is the forest's root domain (its cookie is the main one).</summary>
		public bool bIfIsMainDomain = true;
		/// <summary>byteCurrentCookie came back from a search and is to be saved.</summary>
		public bool bCookieIsSet;

		/// <summary>Saves the cookie a search returned under the file of the domain it belongs to.</summary>
		public void SaveCookiesToFiles(string realTimePath)
		{
			if (!bCookieIsSet || byteCurrentCookie == null)
				return;
			Directory.CreateDirectory(realTimePath);
			File.WriteAllBytes(Path.Combine(realTimePath, bIfIsMainDomain ? MainCookieFile : ChildCookieFile), byteCurrentCookie);
			bCookieIsSet = false;
		}
	}

	/// <summary>
	/// A directory-synchronisation search of one naming context (filter: the base DN) of a domain:
	/// with a cookie it returns the objects changed since the cookie was taken, and a new cookie.
	/// </summary>
	public class DirSyncConnect
	{
		private readonly string domainName;
		private readonly string baseDN;
		private readonly string[] attributes;
		private DirectoryEntry root;

		/// <summary>Objects the last search returned.</summary>
		public long ObjectsCount;

		public DirSyncConnect(string domainName, string baseDN, string[] attributes)
		{
			this.domainName = domainName;
			this.baseDN = baseDN;
			this.attributes = attributes;
		}

		private DirectorySearcher CreateSearcher(byte[] cookie)
		{
			if (root == null)
				root = AD_Utils.GetDomainEntry(domainName, baseDN);
			DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=*)");
			searcher.SearchScope = SearchScope.Subtree;
			if (attributes != null)
				searcher.PropertiesToLoad.AddRange(attributes);
			searcher.DirectorySynchronization = cookie == null ? new DirectorySynchronization() : new DirectorySynchronization(cookie);
			return searcher;
		}

		/// <summary>Reads the whole context once to take a cookie that later searches start from.</summary>
		public void InitializeCookie(out byte[] cookie)
		{
			using (DirectorySearcher searcher = CreateSearcher(null))
			using (SearchResultCollection results = searcher.FindAll())
			{
				ObjectsCount = 0;
				foreach (SearchResult result in results)
					ObjectsCount++;
				cookie = searcher.DirectorySynchronization.GetDirectorySynchronizationCookie();
			}
		}

		/// <summary>
		/// Reads the objects changed since the container's cookie (read from cookieFile when the
		/// container holds none) into changes, and keeps the returned cookie in the container.
		/// </summary>
		public void OperateConnection(ref RealTimeCookieContainer container, ref List<DirSyncChangesObject> changes, string cookieFile)
		{
			if (container.byteCurrentCookie == null)
				container.byteCurrentCookie = File.Exists(cookieFile) ? File.ReadAllBytes(cookieFile) : null;
			using (DirectorySearcher searcher = CreateSearcher(container.byteCurrentCookie))
			using (SearchResultCollection results = searcher.FindAll())
			{
				ObjectsCount = 0;
				foreach (SearchResult result in results)
				{
					ObjectsCount++;
					DirSyncChangesObject change = new DirSyncChangesObject();
					foreach (string name in result.Properties.PropertyNames)
					{
						List<string> values = new List<string>();
						foreach (object value in result.Properties[name])
							values.Add(Convert.ToString(value));
						change.Attributes[name] = values;
					}
					List<string> dn;
					change.DN = change.Attributes.TryGetValue("distinguishedName", out dn) && dn.Count > 0 ? dn[0] : result.Path;
					List<string> classes;
					if (change.Attributes.TryGetValue("objectClass", out classes) && classes.Count > 0)
						change.ObjectClass = classes[classes.Count - 1];
					List<string> deleted;
					change.IsDeleted = change.Attributes.TryGetValue("isDeleted", out deleted) && deleted.Count > 0 && string.Equals(deleted[0], "true", StringComparison.OrdinalIgnoreCase);
					changes.Add(change);
				}
				container.byteCurrentCookie = searcher.DirectorySynchronization.GetDirectorySynchronizationCookie();
				container.bCookieIsSet = true;
			}
		}

		public void DisconnectFromServer()
		{
			if (root != null)
			{
				root.Dispose();
				root = null;
			}
		}
	}

	/// <summary>Keeps what each real-time pass read, for the report dump it belongs to.</summary>
	public static class DirSyncChangesManager
	{
		/// <summary>
		/// Appends changes to the pass file of reportDumpName and root (realTimePath\name.root.dirsync),
		/// carrying over the objects of lastReportDumpName's file when that dump is being continued.
		/// </summary>
		public static void ReadAndSaveChanges(List<DirSyncChangesObject> changes, string realTimePath, string lastReportDumpName, string reportDumpName, DirSyncRoots root)
		{
			List<DirSyncChangesObject> all = new List<DirSyncChangesObject>();
			string file = Path.Combine(realTimePath, reportDumpName + "." + root + ".dirsync");
			string last = Path.Combine(realTimePath, lastReportDumpName + "." + root + ".dirsync");
			if (!string.IsNullOrEmpty(lastReportDumpName) && File.Exists(last))
				all.AddRange(Read(last));
			else if (File.Exists(file))
				all.AddRange(Read(file));
			all.AddRange(changes);
			Directory.CreateDirectory(realTimePath);
			using (FileStream stream = File.Create(file))
			{
				new BinaryFormatter().Serialize(stream, all);
			}
		}

		public static List<DirSyncChangesObject> Read(string file)
		{
			using (FileStream stream = File.OpenRead(file))
			{
				return (List<DirSyncChangesObject>)new BinaryFormatter().Deserialize(stream);
			}
		}
	}
}

namespace ADCRLib.RealTime.DirSyncDataConverter
{
	/// <summary>
	/// Turns directory-synchronisation results into provisional directory changes: each object is
	/// a change (Deleted when the directory marks it deleted, else Modified) with one detail per
	/// attribute holding its new value; the old values are filled in by the alert dump later.
	/// </summary>
	public class DirSyncToADChangesConverter
	{
		private readonly string domainName;

		public DirSyncToADChangesConverter(string domainName)
		{
			this.domainName = domainName;
		}

		public ArrayList Convert(List<DirSyncChangesObject> changes, ADCRLib.LDAPOperations.LdapSearchRoots root)
		{
			ArrayList result = new ArrayList();
			foreach (DirSyncChangesObject item in changes)
			{
				ADChangeElem change = new ADChangeElem();
				change.strObjectPath = item.DN;
				change.strObjectPath_New = item.DN;
				change.strObjectType = item.ObjectClass;
				change.strObjectTypeInSchema = item.ObjectClass;
				change.ctChangeType = item.IsDeleted ? ChangeType.Deleted : ChangeType.Modified;
				change.htObjProps["root"] = root.ToString();
				change.htObjProps["domain"] = domainName;
				foreach (KeyValuePair<string, List<string>> attribute in item.Attributes)
				{
					if (string.Equals(attribute.Key, "distinguishedName", StringComparison.OrdinalIgnoreCase) || string.Equals(attribute.Key, "objectClass", StringComparison.OrdinalIgnoreCase))
						continue;
					ADChangeDetails detail = new ADChangeDetails();
					detail.strPropName = attribute.Key;
					detail.strPropName_Full = attribute.Key;
					detail.strNewVal = string.Join(";", attribute.Value.ToArray());
					detail.bMulti = attribute.Value.Count > 1;
					detail.bNewEmpty = attribute.Value.Count == 0;
					change.arrDetails.Add(detail);
				}
				result.Add(change);
			}
			return result;
		}
	}
}
