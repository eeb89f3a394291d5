using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// The example named in the README: opens SelectionDialog with two customizations and prints the
/// one chosen (nothing when the dialog is cancelled).
/// </summary>
public static class SelectionDialogExample
{
	/// <summary>The two customizations offered; "p1n" is the one the dialog preselects.</summary>
	public static Dictionary<string, string> Customizations()
	{
		Dictionary<string, string> customizations = new Dictionary<string, string>();
		customizations.Add("standard", "p1n");
		customizations.Add("extended", "p2x");
		return customizations;
	}

	/// <summary>The chosen customization, or null when the dialog was cancelled.</summary>
	public static string Choose(SelectionDialog dialog)
	{
		return dialog.ShowDialog() == DialogResult.OK ? dialog.GetSelectedValue() : null;
	}

	public static int Run()
	{
		using (SelectionDialog dialog = new SelectionDialog(Customizations()))
		{
			string choice = Choose(dialog);
			Console.WriteLine(choice == null ? "Cancelled" : "Chosen: " + choice);
			return choice == null ? 1 : 0;
		}
	}
}
