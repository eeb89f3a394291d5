/*
 * A dialog that lets the user pick a task and two of that task's saved snapshots, then builds a
 * comparison report between them. The constructor fills the task list, which raises
 * TaskComboBox_SelectedIndexChanged while loading is still true. It then loads the snapshot dates
 * for the chosen task and preselects the last two. The Generate click handler, wired in
 * InitializeComponent, reloads the snapshots, checks the selected order and the database version,
 * and then calls SnapshotComparer.Compare.
 */
#define TRACE
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ADCRLib;
using EllaVanLib;
using EllaVanLib.TaskScheduler;
using sessioninterfaces;

#endregion

public sealed class SnapshotComparisonForm : Form
{
	List<DateTime> snapshotDates;

	public CTaskInfo TaskInfo;

	/// <summary>
	/// While true, the selection handler moves past tasks with fewer than two snapshots instead of
	/// warning about them; it is cleared right after the first selection.
	/// </summary>
	private bool loading = true;

	/// <summary>
	/// Cleared wherever the constructor closes the form for lack of snapshots or after an error, so
	/// a caller can check it before showing the dialog.
	/// </summary>
	public bool CanProceed = true;

	private IContainer components = null;

	private ComboBox firstSnapshotComboBox;

	private ComboBox secondSnapshotComboBox;

	private Label descriptionLabel;

	private PictureBox iconPictureBox;

	private Label firstSnapshotLabel;

	private Label secondSnapshotLabel;

	private LinkLabel supportLinkLabel;

	private LinkLabel websiteLinkLabel;

	private Label websiteLabel;

	private Button generateButton;

	private Button configureDatabaseButton;

	private Label configureDatabaseLabel;

	private Label generateLabel;

	private Label upgradeLabel;

	private LinkLabel upgradeLinkLabel;

	private Label upgradeSuffixLabel;

	private Label closeLabel;

	private Button closeButton;

	private Label taskLabel;

	private ComboBox taskComboBox;

	public SnapshotComparisonForm(List<string> taskNames)
	{
		try
		{
			this.InitializeComponent();
			About.AppendSystemMenu(base.Handle.ToInt32());
			bool flag = Program.IsFullVersion;
			if (flag)
			{
				this.upgradeLabel.Visible = false;
				this.upgradeLinkLabel.Visible = false;
				this.upgradeSuffixLabel.Visible = false;
			}
			base.AcceptButton = this.generateButton;
			base.CancelButton = this.closeButton;
			this.iconPictureBox.Image = MessageText.AppIcon().ToBitmap();
			if (taskNames == null || taskNames.Count == 0)
			{
				MessageBox.Show(CScheduledTaskMaster.GetReportWarningNoSnapshots(), MessageText.WarningCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.CanProceed = false;
				base.Close();
			}
			else
			{
				this.TaskInfo = Program.GetTaskInfo(taskNames[0]);
				string[] names = new string[taskNames.Count];
				taskNames.CopyTo(names, 0);
				this.taskComboBox.Items.AddRange(names);
				// This raises the selection handler with loading still true, and that may move the
				// selection forward, so the reload below uses taskComboBox.Text rather than
				// taskNames[0].
				this.taskComboBox.SelectedIndex = 0;
				this.loading = false;
				this.firstSnapshotComboBox.Items.Clear();
				this.secondSnapshotComboBox.Items.Clear();
				this.snapshotDates = ADSnapshot.GetAvailableSnapshots(this.TaskInfo.strSavePath, this.taskComboBox.Text);
				if (this.snapshotDates.Count >= 2)
				{
					foreach (DateTime dateTime in this.snapshotDates)
					{
						this.firstSnapshotComboBox.Items.Add(dateTime.ToLocalTime().ToString());
						this.secondSnapshotComboBox.Items.Add(dateTime.ToLocalTime().ToString());
					}
					// The last two entries are preselected; with 5 dates, indices 3 and 4.
					this.firstSnapshotComboBox.SelectedIndex = this.snapshotDates.Count - 2;
					this.secondSnapshotComboBox.SelectedIndex = this.snapshotDates.Count - 1;
				}
				else
				{
					MessageBox.Show(CScheduledTaskMaster.GetReportWarningNoSnapshots(), MessageText.WarningCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					this.CanProceed = false;
					base.Close();
				}
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(string.Format(MessageText.ErrorFormat(), string.Empty, ex.Message), MessageText.ProductCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			this.CanProceed = false;
			base.Close();
		}
	}

	private void ConfigureDatabaseButton_Click(object sender, EventArgs e)
	{
		// The same path expression appears in the Generate handler, so both buttons work on one
		// database for the current task's domain.
		string dbPath = Program.DirectoryProductName + StringTable.Get(638457612) + Shared_Methods.ConvertNormalToEncodedManObjName(this.TaskInfo.strDomainName);
		DB_Utils.ConfigureDB(StringTable.Get(638467965), dbPath, base.TopMost, Program.DirectoryProductId, Program.DatabaseVersion, this);
	}

	private void UpgradeLink_Click(object sender, EventArgs e)
	{
		this.upgradeLinkLabel.LinkVisited = true;
		try
		{
			System.Diagnostics.Process.Start(StringTable.Get(638465010));
		}
		catch (Exception)
		{
		}
	}

	private void CloseButton_Click(object sender, EventArgs e)
	{
		base.Close();
	}

	/// <summary>
	/// Base processing runs first; a system command that matches the About entry added in the
	/// constructor opens the About box, and exceptions are swallowed.
	/// </summary>
	protected override void WndProc(ref Message m)
	{
		try
		{
			base.WndProc(ref m);
			if (m.Msg == About.WM_SYSCOMMAND)
			{
				int menuId = (int)m.WParam;
				if (menuId == About.MenuId)
				{
					About.Show();
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// After loading, a task with fewer than two snapshots clears both lists and shows a warning.
	/// During loading, the handler instead advances to the next task, which raises this handler
	/// again.
	/// </summary>
	private void TaskComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.TaskInfo = Program.GetTaskInfo(this.taskComboBox.Text);
		this.snapshotDates = ADSnapshot.GetAvailableSnapshots(this.TaskInfo.strSavePath, this.taskComboBox.Text);
		if (this.snapshotDates.Count >= 2)
		{
			this.firstSnapshotComboBox.Items.Clear();
			this.secondSnapshotComboBox.Items.Clear();
			foreach (DateTime dateTime in this.snapshotDates)
			{
				this.firstSnapshotComboBox.Items.Add(dateTime.ToLocalTime().ToString());
				this.secondSnapshotComboBox.Items.Add(dateTime.ToLocalTime().ToString());
			}
			this.firstSnapshotComboBox.SelectedIndex = this.snapshotDates.Count - 2;
			this.secondSnapshotComboBox.SelectedIndex = this.snapshotDates.Count - 1;
		}
		else
		{
			if (!this.loading)
			{
				this.firstSnapshotComboBox.Items.Clear();
				this.secondSnapshotComboBox.Items.Clear();
				MessageBox.Show(CScheduledTaskMaster.GetReportWarningNoSnapshots(), MessageText.WarningCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				// This stops at the last task: with 3 tasks at index 2, 3 < 3 is false, and the
				// constructor's own count check then shows the warning.
				if (this.taskComboBox.SelectedIndex + 1 < this.taskComboBox.Items.Count)
				{
					this.taskComboBox.SelectedIndex++;
				}
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The Generate handler reloads the snapshot list at click time and rejects a first index not
	/// below the second. It passes both indices into that fresh list and restores the cursor after
	/// either outcome of the comparison.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(SnapshotComparisonForm));
		this.firstSnapshotComboBox = new ComboBox();
		this.secondSnapshotComboBox = new ComboBox();
		this.descriptionLabel = new Label();
		this.iconPictureBox = new PictureBox();
		this.firstSnapshotLabel = new Label();
		this.secondSnapshotLabel = new Label();
		this.supportLinkLabel = new LinkLabel();
		this.websiteLinkLabel = new LinkLabel();
		this.websiteLabel = new Label();
		this.generateButton = new Button();
		this.configureDatabaseButton = new Button();
		this.configureDatabaseLabel = new Label();
		this.generateLabel = new Label();
		this.upgradeLabel = new Label();
		this.upgradeLinkLabel = new LinkLabel();
		this.upgradeSuffixLabel = new Label();
		this.closeLabel = new Label();
		this.closeButton = new Button();
		this.taskLabel = new Label();
		this.taskComboBox = new ComboBox();
		((ISupportInitialize)this.iconPictureBox).BeginInit();
		base.SuspendLayout();
		this.firstSnapshotComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.firstSnapshotComboBox.FormattingEnabled = true;
		this.firstSnapshotComboBox.Location = new Point(143, 79);
		this.firstSnapshotComboBox.Name = StringTable.Get(638467896);
		this.firstSnapshotComboBox.Size = new Size(200, 21);
		this.firstSnapshotComboBox.TabIndex = 4;
		this.secondSnapshotComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.secondSnapshotComboBox.FormattingEnabled = true;
		this.secondSnapshotComboBox.Location = new Point(143, 106);
		this.secondSnapshotComboBox.Name = StringTable.Get(638467854);
		this.secondSnapshotComboBox.Size = new Size(201, 21);
		this.secondSnapshotComboBox.TabIndex = 6;
		this.descriptionLabel.Location = new Point(50, 10);
		this.descriptionLabel.Name = StringTable.Get(638456101);
		this.descriptionLabel.Size = new Size(283, 45);
		this.descriptionLabel.TabIndex = 27;
		this.descriptionLabel.Text = StringTable.Get(638467869);
		this.iconPictureBox.BackColor = SystemColors.Control;
		this.iconPictureBox.Location = new Point(12, 12);
		this.iconPictureBox.Name = StringTable.Get(638456022);
		this.iconPictureBox.Size = new Size(32, 32);
		this.iconPictureBox.TabIndex = 32;
		this.iconPictureBox.TabStop = false;
		this.firstSnapshotLabel.AutoSize = true;
		this.firstSnapshotLabel.Location = new Point(12, 82);
		this.firstSnapshotLabel.Name = StringTable.Get(638456766);
		this.firstSnapshotLabel.Size = new Size(75, 13);
		this.firstSnapshotLabel.TabIndex = 3;
		this.firstSnapshotLabel.Text = StringTable.Get(638467183);
		this.secondSnapshotLabel.AutoSize = true;
		this.secondSnapshotLabel.Location = new Point(13, 109);
		this.secondSnapshotLabel.Name = StringTable.Get(638456701);
		this.secondSnapshotLabel.Size = new Size(76, 13);
		this.secondSnapshotLabel.TabIndex = 5;
		this.secondSnapshotLabel.Text = StringTable.Get(638467190);
		this.supportLinkLabel.AutoSize = true;
		this.supportLinkLabel.Location = new Point(13, 249);
		this.supportLinkLabel.Name = StringTable.Get(638465412);
		this.supportLinkLabel.Size = new Size(262, 13);
		this.supportLinkLabel.TabIndex = 39;
		this.supportLinkLabel.TabStop = true;
		this.supportLinkLabel.Text = StringTable.Get(638467164);
		this.supportLinkLabel.LinkClicked += delegate(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.supportLinkLabel.LinkVisited = true;
			try
			{
				System.Diagnostics.Process.Start(StringTable.Get(638456779));
			}
			catch (Exception)
			{
			}
		};
		this.websiteLinkLabel.AutoSize = true;
		this.websiteLinkLabel.Location = new Point(204, 231);
		this.websiteLinkLabel.Name = StringTable.Get(638456668);
		this.websiteLinkLabel.Size = new Size(121, 13);
		this.websiteLinkLabel.TabIndex = 38;
		this.websiteLinkLabel.TabStop = true;
		this.websiteLinkLabel.Text = StringTable.Get(638467931);
		this.websiteLinkLabel.LinkClicked += delegate(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.websiteLinkLabel.LinkVisited = true;
			try
			{
				System.Diagnostics.Process.Start(StringTable.Get(638467931));
			}
			catch (Exception)
			{
			}
		};
		this.websiteLabel.AutoSize = true;
		this.websiteLabel.Location = new Point(13, 231);
		this.websiteLabel.Name = StringTable.Get(638456634);
		this.websiteLabel.Size = new Size(195, 13);
		this.websiteLabel.TabIndex = 37;
		this.websiteLabel.Text = StringTable.Get(638456584);
		this.generateButton.DialogResult = DialogResult.Cancel;
		this.generateButton.Location = new Point(268, 162);
		this.generateButton.Name = StringTable.Get(638456128);
		this.generateButton.Size = new Size(75, 23);
		this.generateButton.TabIndex = 36;
		this.generateButton.Text = StringTable.Get(638467079);
		this.generateButton.UseVisualStyleBackColor = true;
		this.generateButton.Click += delegate(object sender, EventArgs e)
		{
			List<DateTime> snapshots = ADSnapshot.GetAvailableSnapshots(this.TaskInfo.strSavePath, this.taskComboBox.Text);
			if (snapshots.Count < 2)
			{
				MessageBox.Show(CScheduledTaskMaster.GetReportWarningNoSnapshots(), MessageText.WarningCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				if (this.firstSnapshotComboBox.SelectedIndex >= this.secondSnapshotComboBox.SelectedIndex)
				{
					MessageBox.Show(MessageText.SnapshotOrderError() + MessageText.SnapshotOrderHint(), MessageText.ProductCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					int olderIndex = this.firstSnapshotComboBox.SelectedIndex;
					int newerIndex = this.secondSnapshotComboBox.SelectedIndex;
					string dbPath = Program.DirectoryProductName + StringTable.Get(638457612) + Shared_Methods.ConvertNormalToEncodedManObjName(this.TaskInfo.strDomainName);
					if (DB_Utils.CheckDBVersionBeforeSaveProductChanges(StringTable.Get(638467965), dbPath, Program.DirectoryProductId))
					{
						Cursor oldCursor = Cursor.Current;
						Cursor.Current = Cursors.WaitCursor;
						ComparisonTask comparisonTask = new ComparisonTask();
						try
						{
							SnapshotComparer.Compare(comparisonTask, olderIndex, newerIndex, snapshots, this.TaskInfo);
							if (!comparisonTask.Failed() && !comparisonTask.Progress.doCancel)
							{
								MessageBox.Show(MessageText.ReportCompleted(), MessageText.ProductCaption(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
							else
							{
								MessageBox.Show(MessageText.ReportFailed(), MessageText.ProductCaption(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
						}
						catch (Exception ex)
						{
							MessageBox.Show(MessageText.ReportFailed() + StringTable.Get(638457965) + ex.Message, MessageText.ProductCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
						Cursor.Current = oldCursor;
					}
					else
					{
						if (!string.IsNullOrEmpty(DB_Utils.UncompatibleDB))
						{
							MessageBox.Show(MessageText.ReportFailed() + StringTable.Get(638457965) + DB_Utils.UncompatibleDB, StringTable.Get(638467909), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
						else
						{
							MessageBox.Show(MessageText.ReportFailed(), StringTable.Get(638467909), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
				}
			}
		};
		this.configureDatabaseButton.DialogResult = DialogResult.Cancel;
		this.configureDatabaseButton.Location = new Point(268, 133);
		this.configureDatabaseButton.Name = StringTable.Get(638467093);
		this.configureDatabaseButton.Size = new Size(75, 23);
		this.configureDatabaseButton.TabIndex = 40;
		this.configureDatabaseButton.Text = StringTable.Get(638467563);
		this.configureDatabaseButton.UseVisualStyleBackColor = true;
		this.configureDatabaseButton.Click += this.ConfigureDatabaseButton_Click;
		this.configureDatabaseLabel.AutoSize = true;
		this.configureDatabaseLabel.Location = new Point(13, 138);
		this.configureDatabaseLabel.Name = StringTable.Get(638456060);
		this.configureDatabaseLabel.Size = new Size(219, 13);
		this.configureDatabaseLabel.TabIndex = 41;
		this.configureDatabaseLabel.Text = StringTable.Get(638467575);
		this.generateLabel.AutoSize = true;
		this.generateLabel.Location = new Point(13, 167);
		this.generateLabel.Name = StringTable.Get(638464472);
		this.generateLabel.Size = new Size(122, 13);
		this.generateLabel.TabIndex = 42;
		this.generateLabel.Text = StringTable.Get(638467491);
		this.upgradeLabel.Location = new Point(12, 269);
		this.upgradeLabel.Name = StringTable.Get(638467459);
		this.upgradeLabel.Size = new Size(341, 47);
		this.upgradeLabel.TabIndex = 43;
		this.upgradeLabel.Text = StringTable.Get(638467474);
		this.upgradeLinkLabel.AutoSize = true;
		this.upgradeLinkLabel.Location = new Point(81, 295);
		this.upgradeLinkLabel.Name = StringTable.Get(638466764);
		this.upgradeLinkLabel.Size = new Size(86, 13);
		this.upgradeLinkLabel.TabIndex = 44;
		this.upgradeLinkLabel.TabStop = true;
		this.upgradeLinkLabel.Text = StringTable.Get(638465286);
		this.upgradeLinkLabel.Click += this.UpgradeLink_Click;
		this.upgradeSuffixLabel.Location = new Point(164, 295);
		this.upgradeSuffixLabel.Name = StringTable.Get(638466755);
		this.upgradeSuffixLabel.Size = new Size(144, 17);
		this.upgradeSuffixLabel.TabIndex = 45;
		this.upgradeSuffixLabel.Text = StringTable.Get(638466770);
		this.closeLabel.AutoSize = true;
		this.closeLabel.Location = new Point(12, 196);
		this.closeLabel.Name = StringTable.Get(638466700);
		this.closeLabel.Size = new Size(235, 13);
		this.closeLabel.TabIndex = 47;
		this.closeLabel.Text = StringTable.Get(638466689);
		this.closeButton.DialogResult = DialogResult.Cancel;
		this.closeButton.Location = new Point(267, 191);
		this.closeButton.Name = StringTable.Get(638466636);
		this.closeButton.Size = new Size(75, 23);
		this.closeButton.TabIndex = 46;
		this.closeButton.Text = StringTable.Get(638466626);
		this.closeButton.UseVisualStyleBackColor = true;
		this.closeButton.Click += this.CloseButton_Click;
		this.taskLabel.AutoSize = true;
		this.taskLabel.Location = new Point(12, 56);
		this.taskLabel.Name = StringTable.Get(638465163);
		this.taskLabel.Size = new Size(75, 13);
		this.taskLabel.TabIndex = 1;
		this.taskLabel.Text = StringTable.Get(638466647);
		this.taskComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.taskComboBox.FormattingEnabled = true;
		this.taskComboBox.Location = new Point(143, 53);
		this.taskComboBox.Name = StringTable.Get(638466595);
		this.taskComboBox.Size = new Size(200, 21);
		this.taskComboBox.TabIndex = 2;
		this.taskComboBox.SelectedIndexChanged += this.TaskComboBox_SelectedIndexChanged;
		base.AcceptButton = this.generateButton;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.closeButton;
		base.ClientSize = new Size(355, 321);
		base.Controls.Add(this.taskComboBox);
		base.Controls.Add(this.taskLabel);
		base.Controls.Add(this.closeLabel);
		base.Controls.Add(this.closeButton);
		base.Controls.Add(this.upgradeSuffixLabel);
		base.Controls.Add(this.upgradeLinkLabel);
		base.Controls.Add(this.upgradeLabel);
		base.Controls.Add(this.generateLabel);
		base.Controls.Add(this.configureDatabaseLabel);
		base.Controls.Add(this.configureDatabaseButton);
		base.Controls.Add(this.supportLinkLabel);
		base.Controls.Add(this.websiteLinkLabel);
		base.Controls.Add(this.websiteLabel);
		base.Controls.Add(this.generateButton);
		base.Controls.Add(this.secondSnapshotLabel);
		base.Controls.Add(this.firstSnapshotLabel);
		base.Controls.Add(this.iconPictureBox);
		base.Controls.Add(this.descriptionLabel);
		base.Controls.Add(this.secondSnapshotComboBox);
		base.Controls.Add(this.firstSnapshotComboBox);
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.Icon = (Icon)resources.GetObject(StringTable.Get(638456371));
		base.MaximizeBox = false;
		base.Name = StringTable.Get(638466569);
		base.StartPosition = FormStartPosition.CenterScreen;
		this.Text = StringTable.Get(638466587);
		((ISupportInitialize)this.iconPictureBox).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
