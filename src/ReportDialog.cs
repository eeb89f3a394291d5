/*
 * Shows a fixed-size dialog listing check results, with one button that both accepts and cancels.
 * Each constructor calls Build first, because Build creates the list and its columns. It then adds
 * one row per input item: four fixed cells for a PolicyItem, or, for a PolicyEntry, the
 * controller, one cell per PolicyHelper.Rights entry and a status.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Lists the result of a policy check: the locations and how the GPO reaches each (PolicyForm), or
/// the rights that each domain controller shows for the account (PolicyAssignmentForm).
/// </summary>
public sealed class ReportDialog : Form
{
	private ListView list;
	private Button okButton;

	public ReportDialog(List<PolicyItem> items, string title)
	{
		Build(title, new string[] { "Location", "State", "Domain controller", "Status" });
		foreach (PolicyItem item in items)
			list.Items.Add(new ListViewItem(new string[] { item.GetLocation(), item.GetLinkState().ToString(), item.GetDomainController(), item.GetStatus() }));
	}

	public ReportDialog(List<PolicyEntry> entries, string title)
	{
		List<string> columns = new List<string>();
		columns.Add("Domain controller");
		columns.AddRange(PolicyHelper.Rights);
		columns.Add("Status");
		Build(title, columns.ToArray());
		foreach (PolicyEntry entry in entries)
		{
			List<string> cells = new List<string>();
			cells.Add(entry.ServerName());
			// An entry with an error shows "?" in every right column and its error text as status,
			// in place of yes/no and its status.
			for (int i = 0; i < PolicyHelper.Rights.Length; i++)
				cells.Add(entry.HasError() ? "?" : (entry.IsApplied(i) ? "yes" : "no"));
			cells.Add(entry.HasError() ? entry.Error() : entry.Status());
			list.Items.Add(new ListViewItem(cells.ToArray()));
		}
	}

	private void Build(string title, string[] columns)
	{
		this.list = new ListView();
		this.okButton = new Button();
		this.SuspendLayout();
		this.list.View = View.Details;
		this.list.FullRowSelect = true;
		this.list.Location = new Point(12, 12);
		this.list.Size = new Size(560, 200);
		// The first column (location or controller) gets twice the width of the others.
		int width = 556 / (columns.Length + 1);
		// With four columns, width is 556 / 5 = 111, so the first column is 222 and the other
		// three are 111 each, 555 in all.
		for (int i = 0; i < columns.Length; i++)
			this.list.Columns.Add(columns[i], i == 0 ? 2 * width : width);
		this.okButton.Text = "OK";
		this.okButton.DialogResult = DialogResult.OK;
		this.okButton.Location = new Point(497, 222);
		this.okButton.Size = new Size(75, 23);
		this.AcceptButton = this.okButton;
		// Escape clicks the same button, so the dialog always closes with DialogResult.OK.
		this.CancelButton = this.okButton;
		this.ClientSize = new Size(584, 257);
		this.Controls.Add(this.list);
		this.Controls.Add(this.okButton);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = title;
		this.ResumeLayout(false);
	}
}
