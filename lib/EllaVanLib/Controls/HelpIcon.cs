using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EllaVanLib.Controls
{
	/// <summary>A small picture that shows its tool tip text when the mouse rests on it or it is clicked.</summary>
	public class HelpIcon : PictureBox
	{
		private readonly ToolTip toolTip = new ToolTip();
		private string toolTipText = string.Empty;

		public HelpIcon()
		{
			SizeMode = PictureBoxSizeMode.CenterImage;
			Cursor = Cursors.Help;
		}

		[DefaultValue("")]
		public string ToolTipText
		{
			get { return toolTipText; }
			set
			{
				toolTipText = value ?? string.Empty;
				toolTip.SetToolTip(this, toolTipText);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (toolTipText.Length > 0)
				toolTip.Show(toolTipText, this, Width, Height);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
