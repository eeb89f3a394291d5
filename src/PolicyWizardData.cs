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
/// rights to, and the outcome that the finish page shows. The locations page (PolicyForm) and the
/// rights page (PolicyAssignmentForm) name some of these values in their own words; those names
/// are properties over the same fields.
/// </summary>
public sealed class PolicyWizardData
{
	/// <summary>The display name of the GPO that the wizard deploys.</summary>
	public const string WizardPolicyName = "Security audit policy";

	// The computer part.
	public Policy GPO_Created = new Policy();
	/// <summary>The domain of the computer locations.</summary>
	public string Computer_Safe_Container_Locations = string.Empty;
	/// <summary>The locations (DNs) that the computer part must apply to.</summary>
	public ArrayList Computer_DC_Locations = new ArrayList();
	public List<PolicyItem> ComputerDCLocationList = new List<PolicyItem>();
	public List<PolicyRecord> CPolicy = new List<PolicyRecord>();
	public ArrayList ComputerLinkOptions = new ArrayList();
	/// <summary>Notes on locations the GPO does not reach, and refresh errors.</summary>
	public ArrayList OtherLabels_Computers = new ArrayList();
	/// <summary>Other GPOs linked at the locations, and locations that failed to link.</summary>
	public ArrayList OtherName_Computers = new ArrayList();

	// The user part, deployed only when IsUConfigure is false and IsConfigure true.
	public Policy DeployToOneGPO = new Policy();
	public string User_Safe_Container_Locations = string.Empty;
	public ArrayList User_DC_Locations = new ArrayList();
	public List<PolicyItem> UserDCLocationList = new List<PolicyItem>();
	public List<PolicyRecord> UPolicy = new List<PolicyRecord>();
	public ArrayList UserLinkOptions = new ArrayList();
	/// <summary>True when the user part goes with the computer part (one GPO, one domain).</summary>
	public bool IsUConfigure = true;
	/// <summary>True when the user part is deployed at all.</summary>
	public bool IsConfigure = false;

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
	/// <summary>The error that ended the wizard (the locations page's word for it).</summary>
	public string AssignedLabel = string.Empty;
	/// <summary>The page that ended the wizard with an error.</summary>
	public string ErrorSource = string.Empty;
	/// <summary>The locations that the finish page links to; empty after a failure.</summary>
	public List<string> ResultUrls = new List<string>();
	public ActionKind LastAction = ActionKind.None;
	bool running;

	// The rights page's words for the values above.
	public Policy ComputerPolicy { get { return GPO_Created; } set { GPO_Created = value; } }
	public Policy UserPolicy { get { return DeployToOneGPO; } set { DeployToOneGPO = value; } }
	public string ComputerDomain { get { return Computer_Safe_Container_Locations; } set { Computer_Safe_Container_Locations = value; } }
	public string UserDomain { get { return User_Safe_Container_Locations; } set { User_Safe_Container_Locations = value; } }
	public bool SingleDomain { get { return IsUConfigure; } set { IsUConfigure = value; } }
	public bool UserPolicyEnabled { get { return IsConfigure; } set { IsConfigure = value; } }
	public string ErrorMessage { get { return AssignedLabel; } set { AssignedLabel = value; } }
	public string ErrorPage { get { return ErrorSource; } set { ErrorSource = value; } }
	/// <summary>The computer domain's DN (dc=...), the base of account searches.</summary>
	public string ComputerDomainPath { get { return DomainToDn(ComputerDomain); } }
	public string UserDomainPath { get { return DomainToDn(UserDomain); } }

	public void SetHistory(ActionKind action) { LastAction = action; }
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
		foreach (object location in Computer_DC_Locations)
			locations.Add(Convert.ToString(location));
		if (!IsUConfigure && IsConfigure)
			foreach (object location in User_DC_Locations)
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
		data.GPO_Created = new Policy(domain, id, WizardPolicyName);
		data.DeployToOneGPO = data.GPO_Created;
		data.Computer_DC_Locations.Add("ou=Computers," + DomainToDn(domain));
		data.User_DC_Locations.Add("ou=Users," + DomainToDn(domain));
		data.SetRunning(true);
		return data;
	}
}
