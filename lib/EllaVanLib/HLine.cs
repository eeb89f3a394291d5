using System;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>A horizontal separator line: a dark line over a light one, across the control's width.</summary>
	public class HLine : Control
	{
		public HLine()
		{
			SetStyle(ControlStyles.Selectable, false);
			TabStop = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
			e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, 1, Width, 1);
		}
	}
}
