using System;

namespace ADCRLib.EllaVanRegistry.RegistryClasses
{
	/// <summary>The program-wide settings kept under the product's registry key.</summary>
	public class ADChangeReporterKeys
	{
		public const string ShowNextStepsDialogName = "DisplayDialog_7.1";

		/// <summary>
		/// 0: the next-steps dialog is not shown after saving a task; any other value (and a
		/// missing or unreadable one) shows it.
		/// </summary>
		public int ShowNextStepsDialog
		{
			get
			{
				int value;
				return int.TryParse(RegistryMethods.GetRegistryKey(string.Empty, string.Empty, ShowNextStepsDialogName), out value) ? value : 1;
			}
		}
	}
}
