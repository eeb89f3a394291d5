using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>The About box, reached from the window's system menu.</summary>
	public static class About
	{
		/// <summary>Menu id of the About item; the window's WndProc answers it.</summary>
		public const int MenuId = 775;
		/// <summary>The window message of a system menu command; its WParam is the item's menu id.</summary>
		public const int WM_SYSCOMMAND = 0x0112;
		private const int MF_SEPARATOR = 0x0800;
		private const int MF_STRING = 0x0000;

		public static string title = MessageText.ProductCaption();

		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

		/// <summary>Adds "About..." to the window's system menu. Where there is no such menu (X11 under Mono) nothing is added.</summary>
		public static void AppendSystemMenu(int hWnd)
		{
			try
			{
				IntPtr menu = GetSystemMenu(new IntPtr(hWnd), false);
				if (menu == IntPtr.Zero)
					return;
				AppendMenu(menu, MF_SEPARATOR, 0, string.Empty);
				AppendMenu(menu, MF_STRING, MenuId, "About...");
			}
			catch (Exception ex)
			{
				Trace.TraceInformation("No system menu: {0}", ex.Message);
			}
		}

		/// <summary>Shows the program's name and version.</summary>
		public static void Show()
		{
			Version version = Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().GetName().Version : typeof(About).Assembly.GetName().Version;
			MessageBox.Show(string.Format("{0}\nVersion {1}", title, version), "About " + title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	

		/// <summary>Code and version of the product, for update checks.</summary>
		public static string productCode = "SECURITY";
		public static string version = typeof(About).Assembly.GetName().Version.ToString();
	}
}
