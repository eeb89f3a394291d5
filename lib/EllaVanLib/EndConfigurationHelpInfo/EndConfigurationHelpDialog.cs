using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace EllaVanLib.EndConfigurationHelpInfo
{
	/// <summary>Which product's next steps the dialog tells.</summary>
	public enum HelpDialogType
	{
		NCRMNextStep
	}

	/// <summary>The facts the next-steps text is made of.</summary>
	public class HelpDialogResources
	{
		/// <summary>Hour of day of the first report; -1: the task is not scheduled.</summary>
		public int HoursBeforeReport = -1;
		public string PlatformName = string.Empty;
		public string SampleChanges = string.Empty;
		public string TaskName = string.Empty;
		public string FirstEmail = string.Empty;
		public string TaskScheduler = string.Empty;
	}

	/// <summary>What the next-steps dialog shows and how.</summary>
	public class HelpDialogInfo
	{
		public HelpDialogType DialogType = HelpDialogType.NCRMNextStep;
		public bool IsModalDialogBox = true;
		public Icon MainIcon;
		public string Title = string.Empty;
		public HelpDialogResources DialogResources = new HelpDialogResources();
	}

	/// <summary>
	/// Tells what happens after the task is saved (when the scheduled task runs, what the reports
	/// show, where to change the schedule), with a "do not show again" box.
	/// </summary>
	public class EndConfigurationHelpDialog : Form
	{
		private readonly HelpDialogInfo info;
		private readonly CheckBox chkDoNotShow;

		public EndConfigurationHelpDialog(HelpDialogInfo info)
		{
			this.info = info;
			Text = info.Title;
			if (info.MainIcon != null)
				Icon = info.MainIcon;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(420, 250);

			TextBox text = new TextBox { Multiline = true, ReadOnly = true, Location = new Point(12, 12), Size = new Size(396, 170), Text = GetHelpText(info) };
			chkDoNotShow = new CheckBox { Text = "Do not show this again", Location = new Point(12, 192), Size = new Size(250, 20) };
			Button ok = new Button { Text = ResourceEx.STR_BTN_OK, Location = new Point(333, 218), Size = new Size(75, 23), DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { text, chkDoNotShow, ok });
			AcceptButton = ok;
			CancelButton = ok;
		}

		/// <summary>The box "do not show this again" was checked.</summary>
		public bool IsDoNotShowSelected
		{
			get { return chkDoNotShow.Checked; }
		}

		/// <summary>Shows the dialog, modal or not as the info says.</summary>
		public void ShowHelpDialog()
		{
			if (info.IsModalDialogBox)
				ShowDialog();
			else
				Show();
		}

		/// <summary>The next steps for the task the info describes.</summary>
		public static string GetHelpText(HelpDialogInfo info)
		{
			HelpDialogResources r = info.DialogResources;
			StringBuilder text = new StringBuilder();
			text.AppendFormat("The {0} change reports are set up: task \"{1}\" ({2}).", r.PlatformName, r.TaskName, r.TaskScheduler).AppendLine();
			if (r.HoursBeforeReport >= 0)
				text.AppendFormat("The first report is mailed at {0:00}:00 to the recipients, e.g. {1}.", r.HoursBeforeReport, r.FirstEmail).AppendLine();
			else
				text.AppendFormat("The task is not scheduled: no report is mailed until it is.").AppendLine();
			text.AppendFormat("Each report lists the changes since the last one, such as: {0}.", r.SampleChanges).AppendLine();
			return text.ToString();
		}
	}
}
