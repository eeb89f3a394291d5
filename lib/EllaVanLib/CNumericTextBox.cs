using System;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>A text box that takes digits only: typed keys other than digits and editing keys are dropped, pasted text keeps its digits.</summary>
	public class CNumericTextBox : TextBox
	{
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
				e.Handled = true;
			base.OnKeyPress(e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			string digits = KeepDigits(Text);
			if (digits != Text)
			{
				Text = digits;
				SelectionStart = Text.Length;
				return;
			}
			base.OnTextChanged(e);
		}

		/// <summary>The digits of a text, in order.</summary>
		public static string KeepDigits(string text)
		{
			System.Text.StringBuilder digits = new System.Text.StringBuilder();
			foreach (char c in text ?? string.Empty)
			{
				if (char.IsDigit(c))
					digits.Append(c);
			}
			return digits.ToString();
		}
	}
}
