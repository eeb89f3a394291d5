/*
 * A fixed-size dialog built in code: two read-only, scrollable multiline boxes stacked under their
 * captions, and one OK button that closes it.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Shows a changed property's old and new values in full, each under its caption, for values too
/// long for the change tree's labels.
/// </summary>
public sealed class DetailsDialog : Form
{
	public DetailsDialog(string oldCaption, string newCaption, string oldValue, string newValue)
	{
		Label oldLabel = new Label();
		Label newLabel = new Label();
		TextBox oldText = new TextBox();
		TextBox newText = new TextBox();
		Button okButton = new Button();
		// Layout is held until every control is placed and added, then done once by ResumeLayout
		// and PerformLayout.
		SuspendLayout();
		oldLabel.AutoSize = true;
		oldLabel.Location = new Point(12, 9);
		oldLabel.Text = oldCaption;
		// Each box is 80 high, so the old one ends at 107 and the new caption starts below it at
		// 115.
		oldText.Location = new Point(12, 27);
		oldText.Size = new Size(360, 80);
		oldText.Multiline = true;
		oldText.ReadOnly = true;
		oldText.ScrollBars = ScrollBars.Both;
		oldText.Text = oldValue;
		newLabel.AutoSize = true;
		newLabel.Location = new Point(12, 115);
		newLabel.Text = newCaption;
		newText.Location = new Point(12, 133);
		newText.Size = new Size(360, 80);
		newText.Multiline = true;
		newText.ReadOnly = true;
		newText.ScrollBars = ScrollBars.Both;
		newText.Text = newValue;
		// 297 plus the 75-pixel width ends at 372, the boxes' right edge, leaving the same
		// 12-pixel margin as on the left in the 384-wide client area.
		okButton.Location = new Point(297, 225);
		okButton.Size = new Size(75, 23);
		okButton.Text = "OK";
		okButton.DialogResult = DialogResult.OK;
		ClientSize = new Size(384, 260);
		Controls.Add(oldLabel);
		Controls.Add(oldText);
		Controls.Add(newLabel);
		Controls.Add(newText);
		Controls.Add(okButton);
		// Enter and Esc both press OK, whose DialogResult closes the dialog when it is shown
		// modally.
		AcceptButton = okButton;
		CancelButton = okButton;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.Manual;
		Text = MessageText.GetTitle();
		ResumeLayout(false);
		PerformLayout();
	}
}
