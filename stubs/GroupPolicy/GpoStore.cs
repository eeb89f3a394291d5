// Stand-in for Group Policy management (the domain's GPOs, their versions, links and settings as the
// Group Policy management tools and the policies container of a domain controller keep them).
// Each domain is a folder under the store root (appSetting "GpoStore", else $SECURITY_STUBS_DIR/gpo,
// else /tmp/security-stubs/gpo; stubs/start.sh copies the seed in stubs/gpo there):
//   <root>/<domain>/controllers.txt        the domain controllers, one host name a line
//   <root>/<domain>/blocked.txt            locations (DNs) that block inheritance, one a line
//   <root>/<domain>/Policies/{GUID}/gpt.ini            displayName=, Version= (user << 16 | computer),
//                                                      MachineExtensions= (client-side extensions, ';')
//   <root>/<domain>/Policies/{GUID}/links.txt          where the GPO is linked: "<DN>;<options>",
//                                                      options 0 enabled, 1 disabled, 2 enforced
//   <root>/<domain>/Policies/{GUID}/Machine/settings.ini, User/settings.ini
//                                                      the settings, "[Section]" then "name=value"
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;

namespace Stubs.GroupPolicy
{
	/// <summary>One link of a GPO to a location (a domain, OU or site DN).</summary>
	public sealed class GpoLink
	{
		public const int Disabled = 1;
		public const int Enforced = 2;

		public string Location;
		public int Options;

		public GpoLink(string location, int options)
		{
			Location = location;
			Options = options;
		}

		public bool IsEnabled() { return (Options & Disabled) == 0; }
		public bool IsEnforced() { return (Options & Enforced) != 0; }
	}

	/// <summary>The Group Policy stand-in: GPOs as folders of files.</summary>
	public static class GpoStore
	{
		public const string MachineScope = "Machine";
		public const string UserScope = "User";
		const string PoliciesFolder = "Policies";
		const string GptFile = "gpt.ini";
		const string LinksFile = "links.txt";
		const string SettingsFile = "settings.ini";

		/// <summary>When set, the store's folder instead of the configured one (tests work on a copy of the seed).</summary>
		public static string RootOverride;

		/// <summary>The folder that holds a folder per domain.</summary>
		public static string Root
		{
			get
			{
				if (!string.IsNullOrEmpty(RootOverride))
					return RootOverride;
				string configured = null;
				try { configured = ConfigurationManager.AppSettings["GpoStore"]; }
				catch (ConfigurationErrorsException) { }
				if (!string.IsNullOrEmpty(configured))
					return configured;
				return StandInData.Folder("gpo");
			}
		}

		public static bool DomainExists(string domain)
		{
			return !string.IsNullOrEmpty(domain) && Directory.Exists(DomainFolder(domain));
		}

		/// <summary>The domain's folder; DirectoryNotFoundException when the store does not hold the domain.</summary>
		public static string DomainFolder(string domain)
		{
			return Path.Combine(Root, (domain ?? string.Empty).Trim().ToLowerInvariant());
		}

		static string RequireDomain(string domain)
		{
			string folder = DomainFolder(domain);
			if (string.IsNullOrEmpty(domain) || !Directory.Exists(folder))
				throw new DirectoryNotFoundException("The domain " + domain + " cannot be accessed (no folder " + folder + ").");
			return folder;
		}

		/// <summary>The domains that the store holds.</summary>
		public static List<string> GetDomains()
		{
			List<string> domains = new List<string>();
			if (Directory.Exists(Root))
				foreach (string dir in Directory.GetDirectories(Root))
					domains.Add(Path.GetFileName(dir));
			domains.Sort(StringComparer.OrdinalIgnoreCase);
			return domains;
		}

		/// <summary>The domain's controllers; the first is the one that answers for the domain.</summary>
		public static List<string> GetControllers(string domain)
		{
			List<string> controllers = ReadLines(Path.Combine(RequireDomain(domain), "controllers.txt"));
			if (controllers.Count == 0)
				throw new InvalidOperationException("No domain controller of " + domain + " answers.");
			return controllers;
		}

		public static bool IsInheritanceBlocked(string domain, string location)
		{
			foreach (string dn in ReadLines(Path.Combine(RequireDomain(domain), "blocked.txt")))
				if (SameDn(dn, location))
					return true;
			return false;
		}

		/// <summary>The GUIDs ("{...}") of the domain's GPOs.</summary>
		public static List<string> GetGpoIds(string domain)
		{
			List<string> ids = new List<string>();
			string policies = Path.Combine(RequireDomain(domain), PoliciesFolder);
			if (Directory.Exists(policies))
				foreach (string dir in Directory.GetDirectories(policies))
					ids.Add(Path.GetFileName(dir));
			ids.Sort(StringComparer.OrdinalIgnoreCase);
			return ids;
		}

		public static bool GpoExists(string domain, string gpoId)
		{
			return DomainExists(domain) && !string.IsNullOrEmpty(gpoId) && Directory.Exists(GpoFolder(domain, gpoId));
		}

		public static string GpoFolder(string domain, string gpoId)
		{
			return Path.Combine(Path.Combine(DomainFolder(domain), PoliciesFolder), NormalizeId(gpoId));
		}

		static string RequireGpo(string domain, string gpoId)
		{
			RequireDomain(domain);
			string folder = GpoFolder(domain, gpoId);
			if (string.IsNullOrEmpty(gpoId) || !Directory.Exists(folder))
				throw new DirectoryNotFoundException("The group policy object " + gpoId + " does not exist in " + domain + ".");
			return folder;
		}

		/// <summary>The GUID of the GPO with this display name, or null.</summary>
		public static string FindGpoByName(string domain, string displayName)
		{
			foreach (string id in GetGpoIds(domain))
				if (string.Equals(GetDisplayName(domain, id), displayName, StringComparison.OrdinalIgnoreCase))
					return id;
			return null;
		}

		/// <summary>Creates an empty GPO (version 0, no links, no settings) and returns its GUID.</summary>
		public static string CreateGpo(string domain, string displayName)
		{
			RequireDomain(domain);
			string id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
			string folder = GpoFolder(domain, id);
			Directory.CreateDirectory(Path.Combine(folder, MachineScope));
			Directory.CreateDirectory(Path.Combine(folder, UserScope));
			Dictionary<string, string> gpt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			gpt["displayName"] = displayName;
			gpt["Version"] = "0";
			gpt["MachineExtensions"] = string.Empty;
			WriteKeyValues(Path.Combine(folder, GptFile), gpt);
			return id;
		}

		public static string GetDisplayName(string domain, string gpoId)
		{
			string name;
			return ReadKeyValues(Path.Combine(RequireGpo(domain, gpoId), GptFile)).TryGetValue("displayName", out name) ? name : NormalizeId(gpoId);
		}

		/// <summary>The GPO's version: the user part in the high 16 bits, the computer part in the low ones.</summary>
		public static int GetVersion(string domain, string gpoId)
		{
			string value;
			int version;
			ReadKeyValues(Path.Combine(RequireGpo(domain, gpoId), GptFile)).TryGetValue("Version", out value);
			return int.TryParse(value, out version) ? version : 0;
		}

		public static void SetVersion(string domain, string gpoId, int version)
		{
			SetGptValue(domain, gpoId, "Version", version.ToString());
		}

		/// <summary>The client-side extensions that process the GPO's computer part.</summary>
		public static List<string> GetMachineExtensions(string domain, string gpoId)
		{
			string value;
			List<string> names = new List<string>();
			if (ReadKeyValues(Path.Combine(RequireGpo(domain, gpoId), GptFile)).TryGetValue("MachineExtensions", out value))
				foreach (string name in value.Split(';'))
					if (name.Trim().Length > 0)
						names.Add(name.Trim());
			return names;
		}

		public static void SetMachineExtensions(string domain, string gpoId, List<string> names)
		{
			SetGptValue(domain, gpoId, "MachineExtensions", string.Join(";", names.ToArray()));
		}

		static void SetGptValue(string domain, string gpoId, string key, string value)
		{
			string file = Path.Combine(RequireGpo(domain, gpoId), GptFile);
			Dictionary<string, string> gpt = ReadKeyValues(file);
			gpt[key] = value;
			WriteKeyValues(file, gpt);
		}

		public static List<GpoLink> GetLinks(string domain, string gpoId)
		{
			List<GpoLink> links = new List<GpoLink>();
			foreach (string line in ReadLines(Path.Combine(RequireGpo(domain, gpoId), LinksFile)))
			{
				int sep = line.LastIndexOf(';');
				int options = 0;
				if (sep < 0 || !int.TryParse(line.Substring(sep + 1).Trim(), out options))
					links.Add(new GpoLink(line, 0));
				else
					links.Add(new GpoLink(line.Substring(0, sep).Trim(), options));
			}
			return links;
		}

		/// <summary>Links the GPO to the location with these options, or changes the options of its link there.</summary>
		public static void SetLink(string domain, string gpoId, string location, int options)
		{
			List<GpoLink> links = GetLinks(domain, gpoId);
			GpoLink found = null;
			foreach (GpoLink link in links)
				if (SameDn(link.Location, location))
					found = link;
			if (found == null)
				links.Add(new GpoLink(location, options));
			else
				found.Options = options;
			StringBuilder text = new StringBuilder();
			foreach (GpoLink link in links)
				text.Append(link.Location).Append(';').Append(link.Options).Append('\n');
			File.WriteAllText(Path.Combine(GpoFolder(domain, gpoId), LinksFile), text.ToString());
		}

		/// <summary>The settings of one part of the GPO: "Section\name" to value, in file order.</summary>
		public static List<KeyValuePair<string, string>> ReadSettings(string gpoFolder, string scope)
		{
			List<KeyValuePair<string, string>> settings = new List<KeyValuePair<string, string>>();
			string section = string.Empty;
			foreach (string line in ReadLines(Path.Combine(Path.Combine(gpoFolder, scope), SettingsFile)))
			{
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq > 0)
					settings.Add(new KeyValuePair<string, string>(section + "\\" + line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
			}
			return settings;
		}

		public static string GetSetting(string domain, string gpoId, string scope, string section, string name)
		{
			foreach (KeyValuePair<string, string> setting in ReadSettings(RequireGpo(domain, gpoId), scope))
				if (string.Equals(setting.Key, section + "\\" + name, StringComparison.OrdinalIgnoreCase))
					return setting.Value;
			return null;
		}

		/// <summary>Writes one setting, keeping the others and their order.</summary>
		public static void SetSetting(string domain, string gpoId, string scope, string section, string name, string value)
		{
			string folder = RequireGpo(domain, gpoId);
			List<KeyValuePair<string, string>> settings = ReadSettings(folder, scope);
			string key = section + "\\" + name;
			bool replaced = false;
			for (int i = 0; i < settings.Count; i++)
				if (string.Equals(settings[i].Key, key, StringComparison.OrdinalIgnoreCase))
				{
					settings[i] = new KeyValuePair<string, string>(settings[i].Key, value);
					replaced = true;
				}
			if (!replaced)
				settings.Add(new KeyValuePair<string, string>(key, value));

			// Settings of one section are written together under its header, sections in first-seen order.
			List<string> sections = new List<string>();
			foreach (KeyValuePair<string, string> setting in settings)
			{
				string s = setting.Key.Substring(0, setting.Key.LastIndexOf('\\'));
				if (!sections.Contains(s))
					sections.Add(s);
			}
			StringBuilder text = new StringBuilder();
			foreach (string s in sections)
			{
				text.Append('[').Append(s).Append("]\n");
				foreach (KeyValuePair<string, string> setting in settings)
					if (setting.Key.Substring(0, setting.Key.LastIndexOf('\\')) == s)
						text.Append(setting.Key.Substring(s.Length + 1)).Append('=').Append(setting.Value).Append('\n');
			}
			Directory.CreateDirectory(Path.Combine(folder, scope));
			File.WriteAllText(Path.Combine(Path.Combine(folder, scope), SettingsFile), text.ToString());
		}

		public static bool SameDn(string a, string b)
		{
			return string.Equals((a ?? string.Empty).Replace(" ", string.Empty), (b ?? string.Empty).Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase);
		}

		static string NormalizeId(string gpoId)
		{
			string id = (gpoId ?? string.Empty).Trim();
			if (id.Length > 0 && !id.StartsWith("{"))
				id = "{" + id + "}";
			return id.ToUpperInvariant();
		}

		static List<string> ReadLines(string file)
		{
			List<string> lines = new List<string>();
			if (File.Exists(file))
				foreach (string line in File.ReadAllLines(file))
					if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
						lines.Add(line.Trim());
			return lines;
		}

		static Dictionary<string, string> ReadKeyValues(string file)
		{
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string line in ReadLines(file))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
					values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			return values;
		}

		static void WriteKeyValues(string file, Dictionary<string, string> values)
		{
			StringBuilder text = new StringBuilder("[General]\n");
			foreach (KeyValuePair<string, string> pair in values)
				text.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
			File.WriteAllText(file, text.ToString());
		}
	}
}
