using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using EllaVanLib.DataBase.GP;

/// <summary>
/// The page after GpoComparisonProgressForm: lists the changed settings that the comparison handed
/// on (GpoWizardSettings.GetChanges), a row per setting: GPO, change, where, setting, old and new value.
/// </summary>
public sealed class GpoChangesPage : BaseForm
{
	private readonly GpoWizardSettings settings;
	private Label title;
	private ListView list;

	public GpoChangesPage(GpoWizardSettings settings)
	{
		this.settings = settings;
		this.title = new Label();
		this.list = new ListView();
		this.SuspendLayout();
		this.title.Font = new Font(FontFamily.GenericSansSerif, 14F);
		this.title.Location = new Point(170, 12);
		this.title.Size = new Size(315, 30);
		this.title.Text = "Changed settings";
		this.list.View = View.Details;
		this.list.FullRowSelect = true;
		this.list.Location = new Point(171, 50);
		this.list.Size = new Size(318, 256);
		foreach (string column in new string[] { "GPO", "Change", "Where", "Setting", "Old value", "New value" })
			this.list.Columns.Add(column, 70);
		this.Controls.Add(this.title);
		this.Controls.Add(this.list);
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.Name = "GpoChangesPage";
		this.Size = new Size(497, 314);
		this.Entered += (sender, e) =>
		{
			// The wizard closes only while Cancel is enabled.
			SetButtons(ButtonFlags.Back | ButtonFlags.Finish | ButtonFlags.Cancel);
			list.Items.Clear();
			foreach (string[] row in Rows(settings.GetChanges()))
				list.Items.Add(new ListViewItem(row));
		};
		this.ResumeLayout(false);
	}

	/// <summary>A row per changed setting; a GPO added or deleted without settings gets one row of its own.</summary>
	public static ArrayList Rows(ArrayList changes)
	{
		ArrayList rows = new ArrayList();
		foreach (GPChangeElem change in changes)
		{
			if (change.arrGPChangeContainer.Count == 0)
				rows.Add(new string[] { change.strGPODisplayName, change.ctChangeType.ToString(), string.Empty, string.Empty, string.Empty, string.Empty });
			foreach (GPChangeContainer container in change.arrGPChangeContainer)
				foreach (GPChangeDetails detail in container.arrGPChangeDetails)
					rows.Add(new string[] { change.strGPODisplayName, detail.ctChangeType.ToString(), container.Path, detail.strName,
						string.Join(", ", detail.OldValue.ToArray()), string.Join(", ", detail.Value.ToArray()) });
		}
		return rows;
	}

	/// <summary>The rows as text, one line each, as the start prints them.</summary>
	public static string Describe(ArrayList changes)
	{
		StringBuilder text = new StringBuilder();
		foreach (string[] row in Rows(changes))
			text.AppendLine(string.Format("{0}: {1} {2}\\{3}: {4} -> {5}", row[0], row[1], row[2], row[3], row[4], row[5]));
		return text.ToString();
	}

	/// <summary>
	/// The start argument: compares the task domain's group policies now with their last snapshot,
	/// in the wizard (GpoComparisonProgressForm, then this page), and prints the changes found.
	/// </summary>
	public static int Run()
	{
		string domain = PolicyWizardForm.TaskDomain();
		Program.CurrentTaskInfo.strDomainName = domain;
		GpoWizardSettings settings = new GpoWizardSettings(ADCRLib.ADSnapshot.GetDataPath(Program.CurrentTaskInfo.StrCurrentSavePath, domain));
		GpoComparisonProgressForm progress = new GpoComparisonProgressForm();
		progress.SetSettings(settings);
		GpoChangesPage changesPage = new GpoChangesPage(settings);
		using (WizardForm wizard = new WizardForm(new System.Collections.Generic.List<IPluginPage> { progress, changesPage }))
		{
			wizard.Text = "GPO comparison";
			settings.SetApplication(wizard.HandleNextClick);
			Application.Run(wizard);
		}
		Console.WriteLine("Snapshots in " + settings.GetDataPath() + ": " + settings.GetPreviousSnapshotName() + " -> " + settings.GetCurrentSnapshotName());
		foreach (string message in settings.GetOutMessages())
			Console.WriteLine(message);
		Console.Write(Describe(settings.GetChanges()));
		return settings.GetApplicationStage() == Stage.Error ? 1 : 0;
	}
}
