/*
 * Builds its controls in code and fills the account box with the current user as DOMAIN\name. OK
 * runs Check: if something is missing it shows the message and keeps the dialog open, otherwise it
 * trims the account and closes with DialogResult.OK. Cancel closes through the button's
 * DialogResult. The caller reads the two public boxes after ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>
	/// Asks for the account (DOMAIN\name or name@domain) and password that a scheduled task runs
	/// under. OK needs both; the caller reads ctrlUserName and ctrlPasswd.
	/// </summary>
	public class CredentialForm : Form
	{
		public TextBox ctrlUserName;
		public TextBox ctrlPasswd;
		private Label lblText;
		private Label lblUserName;
		private Label lblPasswd;
		private Label lblBottom;
		private Button btnOK;
		private Button btnCancel;

		public CredentialForm(string caption, string text)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(340, 170);

			lblText = new Label { Text = text, Location = new Point(12, 9), Size = new Size(316, 30) };
			lblUserName = new Label { Text = "Account:", Location = new Point(12, 48), Size = new Size(80, 20) };
			// Because the account is already filled in, focus starts on the password box.
			ctrlUserName = new TextBox { Name = "ctrlUserName", Location = new Point(96, 45), Size = new Size(232, 20), Text = Environment.UserDomainName + "\\" + Environment.UserName };
			lblPasswd = new Label { Text = "Password:", Location = new Point(12, 76), Size = new Size(80, 20) };
			ctrlPasswd = new TextBox { Name = "ctrlPasswd", Location = new Point(96, 73), Size = new Size(232, 20), UseSystemPasswordChar = true };
			lblBottom = new Label { Text = MessageText.GetStr_TaskAccountHint(), Location = new Point(12, 102), Size = new Size(316, 30), Visible = false };
			btnOK = new Button { Text = ResourceEx.STR_BTN_OK, Location = new Point(172, 138), Size = new Size(75, 23) };
			// Cancel needs no handler: a button's DialogResult closes a modal form with that
			// result.
			btnCancel = new Button { Text = ResourceEx.STR_BTN_CANCEL, Location = new Point(253, 138), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			// OK has no DialogResult of its own, so the form closes only when btnOK_Click sets
			// one.
			btnOK.Click += new EventHandler(btnOK_Click);
			Controls.AddRange(new Control[] { lblText, lblUserName, ctrlUserName, lblPasswd, ctrlPasswd, lblBottom, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ActiveControl = ctrlPasswd;
		}

		/// <summary>Shows the note below the boxes: the account needs the rights to run the task.</summary>
		public bool ShowAccountHint
		{
			get { return lblBottom.Visible; }
			set { lblBottom.Visible = value; }
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string message = Check(ctrlUserName.Text, ctrlPasswd.Text);
			if (message != null)
			{
				MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				(ctrlUserName.Text.Trim().Length == 0 ? ctrlUserName : ctrlPasswd).Focus();
				return;
			}
			// The account is trimmed only on success, so the caller never reads surrounding
			// spaces. The password is left untrimmed.
			ctrlUserName.Text = ctrlUserName.Text.Trim();
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>The message for a missing account or password; null when both are given.</summary>
		public static string Check(string userName, string password)
		{
			// A null account, or one of only spaces, counts as missing. A password of only spaces
			// still passes.
			if ((userName ?? string.Empty).Trim().Length == 0)
				return MessageText.GetNoUserMessage();
			if (string.IsNullOrEmpty(password))
				return MessageText.GetNoPasswordMessage();
			return null;
		}
	}
}
