using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ADCRLib;
using EllaVanLib.DataBase.Shared;

/// <summary>What a wizard page waits for (BackgroundJobPage.SetWizardState sets the wizard's buttons after it).</summary>
public enum WizardState
{
	/// <summary>The page is working or its work was handed on: only Cancel.</summary>
	None,
	/// <summary>The group policies were processed; the page waits for the user to go on.</summary>
	PreProcessGPO_wait
}

/// <summary>Where a GPO comparison run stands.</summary>
public enum Stage
{
	Ready,
	Running,
	Finished,
	Error
}

/// <summary>
/// The settings and the state of a GPO comparison (GpoComparisonProgressForm and the page after
/// it): whether a new snapshot is taken (load or compare) or an existing one is used, the domain's
/// snapshot folder, the snapshot names, the part of the policies processed, and the outcome: the
/// changes found, messages, success and stage. RunApplication moves the run on (the wizard's Next).
/// </summary>
public sealed class GpoWizardSettings
{
	public const string SettingsFile = "gpo-comparison.ini";

	private readonly string dataPath;
	private readonly bool loadSnapshot = false;
	private readonly bool compareSnapshot = true;
	private readonly ChangeType changeType = ChangeType.Computer;
	private readonly List<string> outMessages = new List<string>();
	private ArrayList changes = new ArrayList();
	private bool saveIsSuccessful = true;
	private Stage stage = Stage.Ready;
	private EventHandler application;

	/// <param name="dataPath">The domain's snapshot folder (ADSnapshot.GetDataPath).</param>
	public GpoWizardSettings(string dataPath)
	{
		this.dataPath = dataPath;
	}

	public bool IsLoadSnapshot() { return loadSnapshot; }
	public bool IsCompareSnapshot() { return compareSnapshot; }

	/// <summary>The folder the snapshots are exported to.</summary>
	public string GetDataPath() { return dataPath; }

	/// <summary>The snapshot (its folder) compared when no new one is taken: the newest.</summary>
	public string GetCurrentSnapshotName()
	{
		List<string> names = GPSnapshot.GetSnapshotNames(dataPath);
		return names.Count > 0 ? Path.Combine(dataPath, names[names.Count - 1]) : string.Empty;
	}

	/// <summary>
	/// The base of the comparison (its folder): the snapshot before the newest (a new one was just
	/// taken) or before the current one (an existing one is compared); empty when there is none.
	/// </summary>
	public string GetPreviousSnapshotName()
	{
		string name;
		if (IsLoadSnapshot() || IsCompareSnapshot())
		{
			List<string> names = GPSnapshot.GetSnapshotNames(dataPath);
			name = names.Count > 1 ? names[names.Count - 2] : string.Empty;
		}
		else
			name = GPSnapshot.GetPreviousSnapshotName(dataPath, GetCurrentSnapshotName());
		return name.Length > 0 ? Path.Combine(dataPath, name) : string.Empty;
	}

	public ChangeType GetChangeType() { return changeType; }

	public List<string> GetOutMessages() { return outMessages; }

	/// <summary>The changes found (GPChangeElem items), in the order handed on.</summary>
	public ArrayList GetChanges() { return changes; }
	public void SetChanges(ArrayList value) { changes = value ?? new ArrayList(); }

	public void SetSaveIsSuccessful(bool value) { saveIsSuccessful = value; }
	public Stage GetApplicationStage() { return stage; }
	public void SetApplicationStage(Stage value) { stage = value; }

	/// <summary>Starts a run anew: no messages, no changes, success until a failure, running.</summary>
	public void ResetState()
	{
		outMessages.Clear();
		changes = new ArrayList();
		saveIsSuccessful = true;
		stage = Stage.Running;
	}

	/// <summary>What RunApplication runs: the wizard's move to the next page.</summary>
	public void SetApplication(EventHandler handler) { application = handler; }

	/// <summary>Moves the run on, as the wizard's Next does; the run is finished unless it failed.</summary>
	public void RunApplication(object sender, EventArgs e)
	{
		if (stage != Stage.Error)
			stage = Stage.Finished;
		if (application != null)
			application(sender, e);
	}

	/// <summary>Keeps the snapshots compared, so the next run can start from them: dataPath\gpo-comparison.ini.</summary>
	public void Save()
	{
		Directory.CreateDirectory(dataPath);
		StringBuilder text = new StringBuilder();
		text.Append("Current=").Append(GetCurrentSnapshotName()).Append('\n');
		text.Append("Previous=").Append(GetPreviousSnapshotName()).Append('\n');
		text.Append("Part=").Append(changeType).Append('\n');
		text.Append("Changes=").Append(changes.Count).Append('\n');
		File.WriteAllText(Path.Combine(dataPath, SettingsFile), text.ToString());
	}
}
