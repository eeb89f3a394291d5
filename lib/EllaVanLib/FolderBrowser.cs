using System;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>Options of the folder browser.</summary>
	[Flags]
	public enum BrowseFlags
	{
		BIF_RETURNONLYFSDIRS = 0x0001,
		BIF_STATUSTEXT = 0x0004,
		BIF_EDITBOX = 0x0010,
		BIF_NEWDIALOGSTYLE = 0x0040,
		/// <summary>The new dialog style with the edit box.</summary>
		BIF_USENEWUI = BIF_NEWDIALOGSTYLE | BIF_EDITBOX
	}

	/// <summary>Picks a folder: the title above the tree, the new-folder button with BIF_NEWDIALOGSTYLE.</summary>
	public class FolderBrowser
	{
		public string Title = string.Empty;
		public BrowseFlags Flags = BrowseFlags.BIF_RETURNONLYFSDIRS;
		/// <summary>The folder picked (also the one the browser starts on).</summary>
		public string DirectoryPath = string.Empty;

		public DialogResult ShowDialog(IWin32Window owner)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = Title;
				dialog.ShowNewFolderButton = (Flags & BrowseFlags.BIF_NEWDIALOGSTYLE) != 0;
				if (!string.IsNullOrEmpty(DirectoryPath) && System.IO.Directory.Exists(DirectoryPath))
					dialog.SelectedPath = DirectoryPath;
				DialogResult result = dialog.ShowDialog(owner);
				if (result == DialogResult.OK)
					DirectoryPath = dialog.SelectedPath;
				return result;
			}
		}
	}
}
