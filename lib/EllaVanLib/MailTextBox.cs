using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>
	/// A box of mail addresses, separated by ; , blanks or new lines. On validation every address
	/// must be an address (name@domain) or a bare name (to which the domain is added when mailing);
	/// with CheckForEmpty the box may not be empty. A fault shows its message and keeps the focus.
	/// </summary>
	public class MailTextBox : TextBox
	{
		private static readonly Regex AddressPattern = new Regex(@"^[^@\s;,""<>()\[\]]+(@[^@\s;,""<>()\[\]]+\.[^@\s;,""<>()\[\].]+)?$");

		/// <summary>An empty box fails validation.</summary>
		[DefaultValue(true)]
		public bool CheckForEmpty { get; set; } = true;

		public MailTextBox()
		{
		}

		/// <summary>The first text that is no address; null when every address is good (and the box not empty while CheckForEmpty).</summary>
		public static string FindInvalidAddress(string text, bool checkForEmpty)
		{
			string[] addresses = (text ?? string.Empty).Split(new char[] { ';', ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (addresses.Length == 0)
				return checkForEmpty ? string.Empty : null;
			foreach (string address in addresses)
			{
				if (!AddressPattern.IsMatch(address))
					return address;
			}
			return null;
		}

		protected override void OnValidating(CancelEventArgs e)
		{
			base.OnValidating(e);
			if (e.Cancel || !Enabled)
				return;
			string invalid = FindInvalidAddress(Text, CheckForEmpty);
			if (invalid == null)
				return;
			e.Cancel = true;
			MessageBox.Show(FindForm(), invalid.Length == 0 ? MessageText.GetStr_MailAddressMissing() : string.Format(MessageText.GetStr_InvalidMailAddress(), invalid),
				MessageText.GetStr_Mes_Title(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			SelectAll();
		}
	}
}
