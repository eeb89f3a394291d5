using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Windows.Forms;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using Xunit;

/// <summary>
/// The restore wizard driven through its own pages, as a person would press Next, in the test mode
/// that keeps DateRangeForm from taking and passing its own dates. The task folder is set for the
/// process, so these run apart from the other tests that use it.
/// </summary>
[Collection("TaskStore")]
public class RestoreWizardTests
{
	const string Probe = "cn=Restore Probe,ou=Computers,dc=test,dc=local";

	[Fact]
	public void ChangedAttributeIsListedAndItsCheckedRollbackReportedInTheSummary()
	{
		using (Setting setting = new Setting())
		{
			string before = "before " + Guid.NewGuid().ToString("N");
			string after = "after " + Guid.NewGuid().ToString("N");
			SetDescription(before);
			string first = setting.Snapshot();
			SetDescription(after);
			string second = setting.Snapshot();

			WizardForm wizard = setting.Start(first, second);
			wizard.HandleNextClick(null, null);
			wizard.HandleNextClick(null, null);
			PumpUntil(() => ((Button)wizard.AcceptButton).Enabled);
			wizard.HandleNextClick(null, null);

			ADChangeElem change = null;
			foreach (ADChangeElem listed in wizard.GetChangeList())
				if (listed.strObjectPath == "test.local/Computers/Restore Probe")
					change = listed;
			Assert.NotNull(change);
			Assert.Equal(ChangeType.Modified, change.ctChangeType);
			ADChangeDetails detail = Assert.Single((ADChangeDetails[])change.arrDetails.ToArray(typeof(ADChangeDetails)));
			Assert.Equal("description", detail.strPropName_Full);
			Assert.Equal(before, detail.strOldVal);
			Assert.Equal(after, detail.strNewVal);

			// Checking the change's box checks its object node and property node.
			foreach (TreeNode node in AllNodes(Find<TreeView>(wizard).Nodes))
				if (node.Tag == change || node.Tag == detail)
					node.StateImageIndex = 2;
			wizard.HandleNextClick(null, null);
			PumpUntil(() => wizard.GetSummaryLines().Count > 0);

			string result = (string)Assert.Single(wizard.GetSummaryLines());
			Assert.StartsWith("test.local/Computers/Restore Probe", result);
		}
	}

	[Fact]
	public void PeriodEndingOnASnapshotIsComparedUpToThatSnapshot()
	{
		using (Setting setting = new Setting())
		{
			DateTime time = DateTime.UtcNow.AddHours(-3);
			time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Utc);
			string first = setting.EmptySnapshot(time);
			string second = setting.EmptySnapshot(time.AddHours(1));
			setting.EmptySnapshot(time.AddHours(2));

			WizardForm wizard = setting.Start(first, second);
			wizard.HandleNextClick(null, null);
			wizard.HandleNextClick(null, null);

			Assert.Equal(time.AddHours(1), wizard.GetToTime());
			Assert.EndsWith(Path.GetFileName(second), wizard.GetToSnapshotPath());
			Assert.EndsWith(Path.GetFileName(first), wizard.GetFromSnapshotPath());
			PumpUntil(() => ((Button)wizard.AcceptButton).Enabled);
		}
	}

	[Fact]
	public void PeriodPastEverySnapshotOnASecondPassIsNotTakenFromTheFirst()
	{
		using (Setting setting = new Setting())
		{
			DateTime time = DateTime.UtcNow.AddHours(-3);
			time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Utc);
			string first = setting.EmptySnapshot(time);
			string second = setting.EmptySnapshot(time.AddHours(1));

			WizardForm wizard = setting.Start(first, second);
			wizard.HandleNextClick(null, null);
			wizard.HandleNextClick(null, null);
			PumpUntil(() => ((Button)wizard.AcceptButton).Enabled);

			// Back (the wizard's back button) to the period, which now starts and ends after the last snapshot.
			Button back = Find<Button>(wizard, "aah");
			back.PerformClick();
			back.PerformClick();
			wizard.SetFromTime(time.AddHours(1.5));
			wizard.SetToTime(time.AddHours(2));
			wizard.HandleNextClick(null, null);
			wizard.HandleNextClick(null, null);

			Assert.True(wizard.GetIsToSnapshotMissing());
			Assert.Equal(DateTime.Now.Date.ToUniversalTime(), wizard.GetToTime());
			// With no snapshot at its end, the list is made against a fresh snapshot of the directory.
			PumpUntil(() => ((Button)wizard.AcceptButton).Enabled);
		}
	}

	[Fact]
	public void ChangesToRollBackAreGroupedByType()
	{
		using (Setting setting = new Setting())
		{
			ArrayList changes = new ArrayList();
			foreach (string type in new string[] { "user", "computer", "user", "computer" })
			{
				ADChangeElem change = new ADChangeElem();
				change.strObjectType = type;
				change.strObjectPath = "test.local/Users/" + changes.Count;
				changes.Add(change);
			}
			WizardForm wizard = setting.Start(setting.EmptySnapshot(DateTime.UtcNow), setting.EmptySnapshot(DateTime.UtcNow.AddSeconds(1)));
			wizard.SetChangesToRollBack(changes);
			// The rollback page, which sorts the changes before rolling them back.
			wizard.NavigateToTarget((NavigationTarget)4);

			string order = string.Empty;
			foreach (ADChangeElem change in changes)
				order += change.strObjectType + " ";
			Assert.Equal("computer computer user user ", order);
		}
	}

	/// <summary>A task folder of its own with a task of test.local, and its snapshot folder.</summary>
	sealed class Setting : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "restoretest-" + Guid.NewGuid().ToString("N"));
		readonly string tasks;
		readonly CTaskInfo task = new CTaskInfo();
		WizardForm wizard;

		public Setting()
		{
			tasks = Environment.GetEnvironmentVariable(TaskInfoXMLManager.TaskFolderVariable);
			Environment.SetEnvironmentVariable(TaskInfoXMLManager.TaskFolderVariable, Path.Combine(root, "tasks"));
			ChangeListForm.RunInTestMode = true;
			task.strDomainName = "test.local";
			task.strSavePath = Path.Combine(root, "save");
			new TaskInfoXMLManager().SaveTaskInfo(TaskInfoXMLManager.GetTaskFilePath("test.local"), task);
			// RestoreForm offers a domain whose folder, named with its hidden separator, holds a
			// file named as its hidden pattern.
			string marker = task.strSavePath + StringTable.Get(638457612) + "test.local";
			Directory.CreateDirectory(marker);
			File.WriteAllText(Path.Combine(marker, StringTable.Get(638457604)), string.Empty);
		}

		/// <summary>
		/// A snapshot of the stand-in in the domain's folder, and its copy where the wizard's
		/// hidden path separator puts it.
		/// </summary>
		public string Snapshot()
		{
			string file, errors;
			ADSnapshot.SaveSnapshot(task, out file, out errors, false, 3);
			return CopyForWizard(file);
		}

		/// <summary>A snapshot of the given time with no objects, and its copy for the wizard.</summary>
		public string EmptySnapshot(DateTime time)
		{
			string folder = ADSnapshot.GetDataPath(task.strSavePath, "test.local");
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, ADSnapshot.ConstructFileName(time));
			File.WriteAllText(file, "<ADSnapshot domain=\"test.local\" />");
			return CopyForWizard(file);
		}

		string CopyForWizard(string file)
		{
			File.Copy(file, ADSnapshot.GetDataPath(task.strSavePath, "test.local") + StringTable.Get(638457612) + Path.GetFileName(file));
			return file;
		}

		/// <summary>The wizard shown on its first page, with the period from one snapshot to the other.</summary>
		public WizardForm Start(string first, string second)
		{
			wizard = Program.CreateRestoreWizard();
			wizard.Show();
			Application.DoEvents();
			wizard.SetStartDate(ADSnapshot.ParseFileName(first).ToLocalTime());
			wizard.SetEndDate(ADSnapshot.ParseFileName(second).ToLocalTime());
			wizard.SetFromTime(ADSnapshot.ParseFileName(first));
			wizard.SetToTime(ADSnapshot.ParseFileName(second));
			return wizard;
		}

		public void Dispose()
		{
			// Disposed, not closed: the wizard refuses to close while its Cancel is off.
			if (wizard != null)
				wizard.Dispose();
			ChangeListForm.RunInTestMode = false;
			Environment.SetEnvironmentVariable(TaskInfoXMLManager.TaskFolderVariable, tasks);
			Directory.Delete(root, true);
		}
	}

	static void PumpUntil(Func<bool> done)
	{
		DateTime end = DateTime.Now.AddSeconds(60);
		while (!done())
		{
			Assert.True(DateTime.Now < end, "The wizard did not get there in time.");
			Application.DoEvents();
			System.Threading.Thread.Sleep(50);
		}
	}

	static T Find<T>(Control parent, string name = null) where T : Control
	{
		foreach (Control child in parent.Controls)
		{
			if (child is T && child.Visible && (name == null || child.Name == name))
				return (T)child;
			T found = Find<T>(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	static IEnumerable AllNodes(TreeNodeCollection nodes)
	{
		foreach (TreeNode node in nodes)
		{
			yield return node;
			foreach (TreeNode child in AllNodes(node.Nodes))
				yield return child;
		}
	}

	static void SetDescription(string value)
	{
		using (DirectoryEntry entry = EllaVanLib.AD_Utils.GetDomainEntry("test.local", Probe))
		{
			entry.Properties["description"].Value = value;
			entry.CommitChanges();
		}
	}
}
