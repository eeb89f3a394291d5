using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The restore wizard's last page (NavigationTarget.Summary): shows the lines that the
/// other pages left in the wizard's summary lines (results of the rollback, or why nothing was
/// done) and lets the wizard be finished.
/// </summary>
public sealed class SummaryPage : BaseForm
{
	private Label titleLabel;
	private TextBox resultsTextBox;

	public SummaryPage()
	{
		InitializeComponent();
	}

	private void OnShown(object sender, CancelEventArgs e)
	{
		resultsTextBox.Clear();
		if (GetWizard().GetSummaryLines() != null)
			foreach (object item in GetWizard().GetSummaryLines())
				resultsTextBox.AppendText(item + System.Environment.NewLine);
		SetButtons(ButtonFlags.Finish | ButtonFlags.Cancel);
	}

	private void InitializeComponent()
	{
		titleLabel = new Label();
		resultsTextBox = new TextBox();
		SuspendLayout();
		titleLabel.Font = new Font(StringTable.bzt(638457791), 14F);
		titleLabel.Location = new Point(170, 12);
		titleLabel.Name = "titleLabel";
		titleLabel.Size = new Size(306, 48);
		titleLabel.Text = MessageText.GetRestoreFinishedText();
		resultsTextBox.Location = new Point(174, 70);
		resultsTextBox.Multiline = true;
		resultsTextBox.Name = "resultsTextBox";
		resultsTextBox.ReadOnly = true;
		resultsTextBox.ScrollBars = ScrollBars.Both;
		resultsTextBox.Size = new Size(300, 232);
		AutoScaleDimensions = new SizeF(6F, 13F);
		Controls.Add(resultsTextBox);
		Controls.Add(titleLabel);
		Name = "SummaryPage";
		Size = new Size(497, 314);
		Entered += new CancelEventHandler(OnShown);
		ResumeLayout(false);
		PerformLayout();
	}
}
