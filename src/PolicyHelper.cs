using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Stubs.GroupPolicy;

/// <summary>
/// Checks and sets up the GPO that the policy wizard deploys: its links to the chosen locations
/// (PolicyForm) and the rights it gives the auditing account (PolicyAssignmentForm). The GPOs are
/// reached through the Group Policy stand-in. Each call reports its outcome in the static state
/// below, which the next call overwrites: read it right after the call.
/// </summary>
public static class PolicyHelper
{
	/// <summary>The rights that the auditing account needs, in the order of PolicyEntry's four settings.</summary>
	public static readonly string[] Rights = new string[]
	{
		"SeSecurityPrivilege",
		"SeBackupPrivilege",
		"SeBatchLogonRight",
		"SeServiceLogonRight"
	};

	const string RightsSection = "Privilege Rights";
	static readonly string[] SecuritySections = new string[] { RightsSection, "Event Audit", "System Access" };

	/// <summary>Extension flag: the GPO has computer settings.</summary>
	public const uint SettingsFlag = 1;
	/// <summary>Extension flag: the GPO has security settings (rights, audit, account policy).</summary>
	public const uint SecurityFlag = 2;

	/// <summary>The last location call failed for the domain or GPO as a whole.</summary>
	public static bool HasError;
	public static string ErrorMessage = string.Empty;
	/// <summary>Client-side extensions that the GPO's computer settings need (SettingsFlag, SecurityFlag).</summary>
	public static uint ExtensionFlags;
	public static bool HasSecuritySettings;

	/// <summary>The last rights call failed for the domain or GPO as a whole.</summary>
	public static bool CriticalError;
	public static string CriticalErrorMessage = string.Empty;
	/// <summary>Extensions whose settings the last assignment changed; 0 when nothing was written.</summary>
	public static uint RefreshFlags;

	static void ResetLocationState()
	{
		HasError = false;
		ErrorMessage = string.Empty;
		ExtensionFlags = 0;
		HasSecuritySettings = false;
	}

	static void SetLocationError(string message)
	{
		HasError = true;
		ErrorMessage = message;
		Trace.TraceError(message);
	}

	/// <summary>
	/// Reads how the GPO reaches each location and fills items (one per location) and policies (one
	/// record per location), linkOptions (the options of the GPO's own link at each location, -1 for
	/// none), otherNames (other GPOs linked at the locations) and otherLabels (a note per location the
	/// GPO does not reach).
	/// </summary>
	/// <returns>True when the GPO applies at every location.</returns>
	public static bool ValidateLocations(string domain, List<PolicyItem> items, List<PolicyRecord> policies, ArrayList locations,
		ArrayList linkOptions, ArrayList otherLabels, ArrayList otherNames, string gpoId)
	{
		ResetLocationState();
		items.Clear();
		policies.Clear();
		linkOptions.Clear();
		try
		{
			string controller = GpoStore.GetControllers(domain)[0];
			string gpoName = GpoStore.GetDisplayName(domain, gpoId);
			ReadExtensionFlags(domain, gpoId);
			bool all = locations.Count > 0;
			foreach (object entry in locations)
			{
				string location = Convert.ToString(entry);
				int options;
				LinkState state = GetLinkState(domain, gpoId, location, out options);
				items.Add(new PolicyItem(location, controller, state));
				policies.Add(new PolicyRecord(gpoId, gpoName, location, options, state));
				linkOptions.Add(options);
				if (!state.IsLinked())
				{
					all = false;
					otherLabels.Add(location + ": " + gpoName + " " + state.ToString().ToLowerInvariant());
				}
				foreach (string other in GpoStore.GetGpoIds(domain))
				{
					if (string.Equals(other, gpoId, StringComparison.OrdinalIgnoreCase))
						continue;
					foreach (GpoLink link in GpoStore.GetLinks(domain, other))
						if (GpoStore.SameDn(link.Location, location))
							otherNames.Add(GpoStore.GetDisplayName(domain, other));
				}
			}
			return all;
		}
		catch (Exception ex)
		{
			SetLocationError(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Links the GPO where the last validation found it not applying: a missing or blocked link gets
	/// an enabled link of its own at the location (a location's own links are not blocked), a disabled
	/// one is enabled. Each item's state and status and the policy records follow; what failed is
	/// added to otherLabel and the location to otherName.
	/// </summary>
	/// <returns>True when the GPO now applies at every location.</returns>
	public static bool CheckLocationLinks(string domain, List<PolicyItem> items, List<PolicyRecord> policies, string gpoId,
		ArrayList otherLabel, ArrayList otherName)
	{
		ResetLocationState();
		try
		{
			ReadExtensionFlags(domain, gpoId);
			bool all = items.Count > 0;
			foreach (PolicyItem item in items)
			{
				int options;
				LinkState state = GetLinkState(domain, gpoId, item.GetLocation(), out options);
				if (!state.IsLinked())
				{
					try
					{
						GpoStore.SetLink(domain, gpoId, item.GetLocation(), options < 0 ? 0 : options & ~GpoLink.Disabled);
						state = GetLinkState(domain, gpoId, item.GetLocation(), out options);
						item.SetStatus(state.IsLinked() ? "linked" : "not linked");
					}
					catch (Exception ex)
					{
						item.SetStatus(ex.Message);
						otherLabel.Add(item.GetLocation() + ": " + ex.Message);
						otherName.Add(item.GetLocation());
					}
				}
				item.SetLinkState(state);
				foreach (PolicyRecord record in policies)
					if (GpoStore.SameDn(record.Location, item.GetLocation()))
					{
						record.State = state;
						record.LinkOptions = options;
					}
				all = all && state.IsLinked();
			}
			return all;
		}
		catch (Exception ex)
		{
			SetLocationError(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// How the GPO reaches the location; options receives the options of its own link there (-1 for
	/// none). A parent's enabled link applies unless the location or a container between them blocks
	/// inheritance and that link is not enforced.
	/// </summary>
	public static LinkState GetLinkState(string domain, string gpoId, string location, out int options)
	{
		options = -1;
		bool blocked = false;
		foreach (GpoLink link in GpoStore.GetLinks(domain, gpoId))
		{
			if (GpoStore.SameDn(link.Location, location))
			{
				options = link.Options;
				if (link.IsEnabled())
					return LinkState.Linked;
			}
		}
		if (options >= 0)
			return LinkState.Disabled;

		foreach (GpoLink link in GpoStore.GetLinks(domain, gpoId))
		{
			if (!link.IsEnabled() || !IsBelow(location, link.Location))
				continue;
			if (link.IsEnforced() || !IsBlockedBetween(domain, location, link.Location))
				return LinkState.Linked;
			blocked = true;
		}
		return blocked ? LinkState.Blocked : LinkState.Missing;
	}

	static bool IsBelow(string location, string parent)
	{
		string l = location.Replace(" ", string.Empty);
		string p = parent.Replace(" ", string.Empty);
		return l.Length > p.Length && l.EndsWith("," + p, StringComparison.OrdinalIgnoreCase);
	}

	static bool IsBlockedBetween(string domain, string location, string parent)
	{
		string dn = location;
		while (IsBelow(dn, parent))
		{
			if (GpoStore.IsInheritanceBlocked(domain, dn))
				return true;
			int comma = dn.IndexOf(',');
			if (comma < 0)
				break;
			dn = dn.Substring(comma + 1);
		}
		return false;
	}

	static void ReadExtensionFlags(string domain, string gpoId)
	{
		string folder = GpoStore.GpoFolder(domain, gpoId);
		List<KeyValuePair<string, string>> settings = GpoStore.ReadSettings(folder, GpoStore.MachineScope);
		if (!GpoStore.GpoExists(domain, gpoId))
			throw new InvalidOperationException("The group policy object " + gpoId + " does not exist in " + domain + ".");
		foreach (KeyValuePair<string, string> setting in settings)
		{
			ExtensionFlags |= SettingsFlag;
			string section = setting.Key.Substring(0, setting.Key.LastIndexOf('\\'));
			if (Array.Exists(SecuritySections, s => string.Equals(s, section, StringComparison.OrdinalIgnoreCase)))
				ExtensionFlags |= SecurityFlag;
		}
		HasSecuritySettings = (ExtensionFlags & SecurityFlag) != 0;
	}

	/// <summary>
	/// Checks, through each domain controller of the domain, which of the four rights the GPO gives
	/// the account. entries gets one entry per controller; policyData the rights checked; checkData a
	/// line per right and controller; warnings a line per right missing.
	/// </summary>
	/// <returns>True when every controller shows all four rights for the account.</returns>
	public static bool CheckPolicy(string domain, string policyId, string account, List<PolicyEntry> entries,
		ArrayList policyData, ArrayList checkData, ArrayList errors, ArrayList warnings)
	{
		CriticalError = false;
		CriticalErrorMessage = string.Empty;
		entries.Clear();
		policyData.Clear();
		checkData.Clear();
		List<string> controllers;
		try
		{
			controllers = GpoStore.GetControllers(domain);
			if (!GpoStore.GpoExists(domain, policyId))
				throw new InvalidOperationException("The group policy object " + policyId + " does not exist in " + domain + ".");
		}
		catch (Exception ex)
		{
			CriticalError = true;
			CriticalErrorMessage = ex.Message;
			errors.Add(ex.Message);
			return false;
		}

		policyData.AddRange(Rights);
		bool all = true;
		foreach (string controller in controllers)
		{
			PolicyEntry entry = new PolicyEntry(domain, policyId, controller);
			entries.Add(entry);
			try
			{
				for (int i = 0; i < Rights.Length; i++)
				{
					bool applied = NamesAccount(GpoStore.GetSetting(domain, policyId, GpoStore.MachineScope, RightsSection, Rights[i]), account);
					entry.SetApplied(i, applied);
					checkData.Add(controller + ": " + Rights[i] + (applied ? ": assigned" : ": not assigned"));
					if (!applied)
					{
						warnings.Add(Rights[i] + " does not name " + account);
						all = false;
					}
				}
			}
			catch (Exception ex)
			{
				entry.SetError(ex.Message);
				errors.Add(controller + ": " + ex.Message);
				all = false;
			}
		}
		return all;
	}

	/// <summary>
	/// Adds the account to each right that the checked entries show missing, in each entry's GPO;
	/// the entries changed get the pending-update status until the computers refresh their policy.
	/// </summary>
	/// <returns>True when every entry without an error now has all four rights.</returns>
	public static bool AssignPolicy(string domain, string account, List<PolicyEntry> entries, ArrayList errors, ArrayList warnings)
	{
		CriticalError = false;
		CriticalErrorMessage = string.Empty;
		RefreshFlags = 0;
		bool any = false;
		bool all = true;
		foreach (PolicyEntry entry in entries)
		{
			if (entry.HasError())
				continue;
			any = true;
			try
			{
				bool changed = false;
				for (int i = 0; i < Rights.Length; i++)
				{
					// One GPO serves all controllers: a right another entry has just written is only read back.
					string value = GpoStore.GetSetting(domain, entry.PolicyId(), GpoStore.MachineScope, RightsSection, Rights[i]);
					if (!NamesAccount(value, account))
					{
						GpoStore.SetSetting(domain, entry.PolicyId(), GpoStore.MachineScope, RightsSection, Rights[i],
							string.IsNullOrEmpty(value) ? account : value + "," + account);
						changed = true;
					}
					entry.SetApplied(i, true);
				}
				if (changed)
				{
					RefreshFlags |= SecurityFlag;
					entry.SetStatus(MessageText.PendingUpdateStatus());
				}
			}
			catch (Exception ex)
			{
				CriticalError = true;
				CriticalErrorMessage = ex.Message;
				errors.Add(entry.ServerName() + ": " + ex.Message);
				all = false;
			}
		}
		if (!any)
			warnings.Add("No checked entry to assign the rights in.");
		return any && all;
	}

	static bool NamesAccount(string value, string account)
	{
		if (string.IsNullOrEmpty(value))
			return false;
		foreach (string name in value.Split(','))
			if (string.Equals(name.Trim(), account.Trim(), StringComparison.OrdinalIgnoreCase))
				return true;
		return false;
	}
}
