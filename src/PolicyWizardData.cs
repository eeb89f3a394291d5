using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EllaVanLib.GPO;
using Stubs.GroupPolicy;

/// <summary>The policy wizard's pages, as a page names the one to follow it.</summary>
public enum PageId
{
	/// <summary>The locations page (PolicyForm), which follows the rights page.</summary>
	Settings,
	/// <summary>The summary of what the wizard did.</summary>
	Summary,
	/// <summary>The end of the wizard: the summary, after which it closes.</summary>
	Finish
}

/// <summary>The last step the wizard took, as the finish page reports it.</summary>
public enum ActionKind
{
	None,
	Finish,
	Abort
}

/// <summary>
/// What the policy wizard's pages share: the GPO it deploys, its computer and user parts (a
/// domain, the locations and the results of the last check there), the account the GPO gives its
/// rights to, and the outcome that the finish page shows.
/// </summary>
public sealed class PolicyWizardData
{
	/// <summary>The display name of the GPO that the wizard deploys.</summary>
	public const string WizardPolicyName = "Security audit policy";

	// The computer part.
	public Policy ComputerPolicy = new Policy();
	/// <summary>The domain of the computer locations.</summary>
	public string ComputerDomain = string.Empty;
	/// <summary>The locations (DNs) that the computer part must apply to.</summary>
	public ArrayList ComputerLocations = new ArrayList();
	public List<PolicyItem> ComputerLocationItems = new List<PolicyItem>();
	public List<PolicyRecord> ComputerRecords = new List<PolicyRecord>();
	public ArrayList ComputerLinkOptions = new ArrayList();
	/// <summary>Notes on locations the GPO does not reach, and refresh errors.</summary>
	public ArrayList LocationNotes = new ArrayList();
	/// <summary>Other GPOs linked at the locations, and locations that failed to link.</summary>
	public ArrayList OtherNames = new ArrayList();

	// The user part, deployed only when SingleDomain is false and UserPolicyEnabled true.
	public Policy UserPolicy = new Policy();
	public string UserDomain = string.Empty;
	public ArrayList UserLocations = new ArrayList();
	public List<PolicyItem> UserLocationItems = new List<PolicyItem>();
	public List<PolicyRecord> UserRecords = new List<PolicyRecord>();
	public ArrayList UserLinkOptions = new ArrayList();
	/// <summary>True when the user part goes with the computer part (one GPO, one domain).</summary>
	public bool SingleDomain = true;
	/// <summary>True when the user part is deployed at all.</summary>
	public bool UserPolicyEnabled = false;

	// The rights page.
	public List<PolicyEntry> ComputerEntries = new List<PolicyEntry>();
	public List<PolicyEntry> UserEntries = new List<PolicyEntry>();
	public ArrayList ComputerPolicyData = new ArrayList();
	public ArrayList UserPolicyData = new ArrayList();
	public ArrayList ComputerCheckData = new ArrayList();
	public ArrayList UserCheckData = new ArrayList();
	public ArrayList ErrorList = new ArrayList();
	public ArrayList WarningList = new ArrayList();

	// The outcome.
	public bool LinkSuccess;
	public bool LinkChecked;
	public bool SkipLinking;
	public bool LocationsPageVisited;
	public bool PolicyAssigned;
	public bool PolicyAssignmentSkipped;
	public bool PolicyPageCompleted;
	public bool InstallPending;
	public bool ConfigurePending;
	public bool HasError;
	/// <summary>The error that ended the wizard.</summary>
	public string ErrorMessage = string.Empty;
	/// <summary>The page that ended the wizard with an error.</summary>
	public string ErrorPage = string.Empty;
	/// <summary>The locations that the finish page links to; empty after a failure.</summary>
	public List<string> ResultUrls = new List<string>();
	public ActionKind LastAction = ActionKind.None;
	bool running;

	/// <summary>The computer domain's DN (dc=...), the base of account searches.</summary>
	public string ComputerDomainPath { get { return DomainToDn(ComputerDomain); } }
	public string UserDomainPath { get { return DomainToDn(UserDomain); } }

	public void SetAction(ActionKind action) { LastAction = action; }
	public void SetRunning(bool value) { running = value; }
	public bool IsRunning() { return running; }

	/// <summary>Offers the GPO's locations on the finish page after a success, none after a failure.</summary>
	public void AssignUrls(bool success)
	{
		ResultUrls.Clear();
		if (success)
			ResultUrls.AddRange(GetLocations());
	}

	/// <summary>The locations of both parts (the user part's only when it is deployed).</summary>
	public List<string> GetLocations()
	{
		List<string> locations = new List<string>();
		foreach (object location in ComputerLocations)
			locations.Add(Convert.ToString(location));
		if (!SingleDomain && UserPolicyEnabled)
			foreach (object location in UserLocations)
				locations.Add(Convert.ToString(location));
		return locations;
	}

	/// <summary>The drives of this computer that could hold the repository.</summary>
	public List<string> GetVolumes()
	{
		List<string> volumes = new List<string>();
		foreach (DriveInfo drive in DriveInfo.GetDrives())
			if (drive.DriveType == DriveType.Fixed)
				volumes.Add(drive.Name);
		return volumes;
	}

	public static string DomainToDn(string domain)
	{
		if (string.IsNullOrEmpty(domain))
			return string.Empty;
		return "dc=" + string.Join(",dc=", domain.Split('.'));
	}

	/// <summary>
	/// The wizard's data for a domain of the Group Policy stand-in: its GPO (found by name, or
	/// created empty as the wizard's earlier steps would), deployed to the domain's Computers
	/// container by the computer part only.
	/// </summary>
	public static PolicyWizardData Create(string domain)
	{
		PolicyWizardData data = new PolicyWizardData();
		data.ComputerDomain = domain;
		data.UserDomain = domain;
		string id = GpoStore.FindGpoByName(domain, WizardPolicyName);
		if (id == null)
			id = GpoStore.CreateGpo(domain, WizardPolicyName);
		data.ComputerPolicy = new Policy(domain, id, WizardPolicyName);
		data.UserPolicy = data.ComputerPolicy;
		data.ComputerLocations.Add("ou=Computers," + DomainToDn(domain));
		data.UserLocations.Add("ou=Users," + DomainToDn(domain));
		data.SetRunning(true);
		return data;
	}
}
