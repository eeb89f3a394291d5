using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ADCRLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.GP;
using Stubs.GroupPolicy;
using Xunit;

/// <summary>
/// Test classes that share this collection name do not run in parallel with one another.
/// </summary>
[Collection("GPO store")]
public class GpoComparisonTests
{
	/// <summary>
	/// Checks only the page's direct child controls, not controls nested inside them.
	/// </summary>
	static bool HasText(Control page, string text)
	{
		foreach (Control control in page.Controls)
			if (control.Text == text)
				return true;
		return false;
	}

	[Fact]
	public void ProgressPageListsTheSettingChangedSinceTheLastSnapshot()
	{
		GroupPolicyTests.CopySeed();
		// The last part of the snapshot folder path is the domain name.
		string dataPath = Path.Combine(Path.GetTempPath(), "gpcompare-" + Guid.NewGuid().ToString("N"), "test.local");
		Directory.CreateDirectory(dataPath);
		string first, folder;
		GPSnapshot.SaveSnapshot(dataPath, DateTime.Now.AddHours(-1), out first, out folder);
		// AuditDSAccess in the machine scope changes after the snapshot was saved; the value it
		// replaces is 3.
		GpoStore.SetSetting("test.local", "{6AC1786C-016F-11D2-945F-00C04FB984F9}", GpoStore.MachineScope, "Event Audit", "AuditDSAccess", "1");

		GpoWizardSettings settings = new GpoWizardSettings(dataPath);
		GpoComparisonProgressForm page = new GpoComparisonProgressForm();
		page.SetSettings(settings);
		page.CreateControl();
		// Requests from the settings go straight to the page's ProcessRequest.
		settings.SetApplication((sender, e) => page.ProcessRequest(new LabelCancelEventArgs()));
		// Test mode is on only around OnActivate and is switched off in finally, so it does not
		// carry over into other tests.
		ChangeListForm.RunInTestMode = true;
		try
		{
			page.OnActivate(new CancelEventArgs());
		}
		finally
		{
			ChangeListForm.RunInTestMode = false;
		}
		// The page's timer reports the end on this thread: let it run, so it stops.
		for (int i = 0; i < 60 && !HasText(page, MessageText.ComputerSettingsProcessed()); i++)
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(50);
		}
		Assert.True(HasText(page, MessageText.ComputerSettingsProcessed()));

		// The comparison used the snapshot saved above as the previous one and found exactly one
		// change.
		Assert.Equal(first, settings.GetPreviousSnapshotName());
		GPChangeElem change = Assert.IsType<GPChangeElem>(Assert.Single(settings.GetChanges()));
		Assert.Equal("Security audit policy", change.strGPODisplayName);
		GPChangeContainer container = Assert.Single(change.arrGPChangeContainer.ToArray()) as GPChangeContainer;
		Assert.Equal(@"Computer Configuration\Event Audit", container.Path);
		GPChangeDetails detail = Assert.Single(container.arrGPChangeDetails);
		Assert.Equal(ChangeType.Modified, detail.ctChangeType);
		Assert.Equal("AuditDSAccess", detail.strName);
		Assert.Equal("3", detail.OldValue[0]);
		Assert.Equal("1", detail.Value[0]);
	}

	[Fact]
	public void WizardShowsAllOfAPageLargerThanItsPagePanel()
	{
		GpoChangesPage page = new GpoChangesPage(new GpoWizardSettings(Path.GetTempPath()));
		// The page is made larger than the wizard's page panel.
		page.Size = new System.Drawing.Size(600, 400);
		using (WizardForm wizard = new WizardForm(new System.Collections.Generic.List<IPluginPage> { page }))
		{
			wizard.Show();
			// Showing the wizard makes the page's host exactly as large as the page.
			Assert.Equal(page.Size, page.Parent.ClientSize);
		}
	}
}
