/*
 * Drives the Group Policy wizard's locations page against a file-based GPO store that is copied
 * fresh for the test, then checks that linking the audit GPO to the computers OU records an
 * enabled link and raises the GPO's version. CopySeed has to run before the wizard data is
 * created, because it points the static GpoStore.RootOverride at the copy. Click presses a private
 * button through reflection while a timer accepts and closes each modal dialog the button opens.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Stubs.GroupPolicy;
using Xunit;

[Collection("GPO store")]
public class GroupPolicyTests
{
	/// <summary>
	/// The GPO ID that PolicyWizardData.Create is expected to choose as the computer policy for the
	/// test domain; the test asserts this before using it.
	/// </summary>
	const string AuditGpo = "{6AC1786C-016F-11D2-945F-00C04FB984F9}";

	/// <summary>A fresh copy of the stand-in's seed (stubs/gpo) as the GPO store.</summary>
	internal static string CopySeed()
	{
		// The seed folder lies four levels above the build output folder; the path is made
		// absolute so that its length can be used to cut the relative part off each file path.
		string seed = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/gpo"));
		string root = Path.Combine(Path.GetTempPath(), "gpotest-" + Guid.NewGuid().ToString("N"));
		foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
		{
			// Substring(seed.Length + 1) removes the seed folder and its separator, so the
			// subfolder layout is rebuilt under the new root.
			string target = Path.Combine(root, file.Substring(seed.Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		GpoStore.RootOverride = root;
		return root;
	}

	/// <summary>Clicks the page's button; the dialogs it opens are closed as they appear.</summary>
	static void Click(Control page, string button)
	{
		// A Windows Forms timer ticks on the UI thread, so it fires only while the click's handler
		// pumps messages, as ShowDialog does. Each 200 ms tick closes at most one modal form with
		// OK.
		Timer closer = new Timer();
		closer.Interval = 200;
		closer.Tick += (sender, e) =>
		{
			foreach (Form form in Application.OpenForms)
				if (form.Modal)
				{
					form.DialogResult = DialogResult.OK;
					form.Close();
					break;
				}
		};
		closer.Start();
		((Button)page.GetType().GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).PerformClick();
		closer.Stop();
	}

	[Fact]
	public void LocationsPageLinksTheGpoAndRaisesItsVersion()
	{
		CopySeed();
		PolicyWizardData data = PolicyWizardData.Create("test.local");
		Assert.Equal(AuditGpo, data.ComputerPolicy.Policy_ID);
		PolicyForm page = new PolicyForm();
		page.SetWizardData(data);
		page.CreateControl();
		page.RaiseActivate();

		// uxCheck reads each location's link state first; before linking, the computers location
		// reports its link as missing.
		Click(page, "uxCheck");
		Assert.True(data.ComputerLocationItems[0].GetLinkState().IsMissing());
		Click(page, "uxLink");

		Assert.True(data.LinkSuccess);
		Assert.Contains(GpoStore.GetLinks("test.local", AuditGpo), l => l.Location == "ou=Computers,dc=test,dc=local" && l.IsEnabled());
		// The expected 3 depends on the version in the seeded store and on linking raising it.
		Assert.Equal(3, GpoStore.GetVersion("test.local", AuditGpo));
		// The refresh goes through WMI, which Mono lacks: its error is kept for the summary.
		Assert.Contains(data.LocationNotes.ToArray(), l => l.ToString().Contains("dc1.test.local"));
	}
}
