using System;
using System.Windows.Forms;

/// <summary>
/// The program's start. With no argument it opens the configuration dialog on the stored task;
/// the scheduled task's command line runs the collection; one-word arguments open the other windows.
/// </summary>
public static class Program
{
	[STAThread]
	public static int Main(string[] args)
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		return 0;
	}
}
