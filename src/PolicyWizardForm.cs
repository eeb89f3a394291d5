using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The policy wizard: shows its pages (PolicyWizardPage) one at a time with Back and Next, raising their
/// handlers. Next shows the page whose name the handlers left in the navigation message, or else
/// the page the current page named with SetNextPage; Back the page shown before. The step list on
/// the left shows the pages in the order their navigation implies (the rights page names the
/// locations page, that one the summary) and opens a page when clicked.
/// </summary>
public sealed class PolicyWizardForm : Form
{
	private readonly PolicyWizardData data;
	private readonly List<PolicyWizardPage> pages = new List<PolicyWizardPage>();
	private readonly Dictionary<PageId, PolicyWizardPage> pageIds = new Dictionary<PageId, PolicyWizardPage>();
	private readonly Stack<PolicyWizardPage> history = new Stack<PolicyWizardPage>();
	private PolicyWizardPage current;
	private ListBox steps;
	private Panel pagePanel;
	private Button backButton;
	private Button nextButton;
	private Button finishButton;
	private bool showing;

	public PolicyWizardForm(PolicyWizardData data)
	{
		this.data = data;
		InitializeComponent();
		PolicySummaryPage summary = new PolicySummaryPage();
		AddPage(new PolicyAssignmentForm(), "Rights", null);
		AddPage(new PolicyForm(), "Locations", PageId.Settings);
		AddPage(summary, "Summary", PageId.Summary);
		pageIds[PageId.Finish] = summary;
		ShowPage(pages[0], false);
	}

	public PolicyWizardData GetData() { return data; }
	public PolicyWizardPage GetCurrentPage() { return current; }

	private void AddPage(PolicyWizardPage page, string step, PageId? id)
	{
		page.SetWizardData(data);
		page.Location = new Point(0, 0);
		page.Visible = false;
		pages.Add(page);
		if (id.HasValue)
			pageIds[id.Value] = page;
		pagePanel.Controls.Add(page);
		steps.Items.Add(step);
	}

	/// <summary>Shows the page and raises its activation handlers; back pops the page left from the history.</summary>
	public void ShowPage(PolicyWizardPage page, bool back)
	{
		showing = true;
		if (current != null && current != page)
		{
			if (back)
			{
				if (history.Count > 0)
					history.Pop();
			}
			else
				history.Push(current);
			current.Visible = false;
		}
		current = page;
		page.Visible = true;
		page.RaiseActivate();
		steps.SelectedIndex = pages.IndexOf(page);
		bool last = page is PolicySummaryPage;
		nextButton.Enabled = !last;
		finishButton.Text = last ? "Finish" : "Cancel";
		backButton.Enabled = history.Count > 0;
		showing = false;
	}

	private PolicyWizardPage FindPage(string name)
	{
		foreach (PolicyWizardPage page in pages)
			if (page.Name == name)
				return page;
		return null;
	}

	private PolicyWizardPage PageFor(PageId id)
	{
		PolicyWizardPage page;
		return pageIds.TryGetValue(id, out page) ? page : pageIds[PageId.Finish];
	}

	/// <summary>Moves on from the current page as its handlers decide.</summary>
	public void GoNext()
	{
		string proposed = PageFor(current.GetNextPage()).Name;
		ValidationCancelEventArgs e = current.RaiseNext(proposed);
		// The handlers may have named another page by SetNextPage rather than by the message.
		Navigate(e, proposed, PageFor(current.GetNextPage()), false);
	}

	/// <summary>Goes back to the page shown before, unless the current page's handlers decide otherwise.</summary>
	public void GoBack()
	{
		if (history.Count == 0)
			return;
		PolicyWizardPage previous = history.Peek();
		ValidationCancelEventArgs e = current.RaiseBack(previous.Name);
		Navigate(e, previous.Name, previous, true);
	}

	/// <summary>
	/// Stays when a handler cancelled or named the current page; shows the page the message names
	/// when a handler changed it to one of the wizard's pages; otherwise the fallback page (for a
	/// message naming a page outside this wizard: the page the current page named with SetNextPage).
	/// </summary>
	private void Navigate(ValidationCancelEventArgs e, string proposed, PolicyWizardPage fallback, bool back)
	{
		if (e.Cancel)
			return;
		string target = e.GetValidationMessage();
		if (target == current.Name)
			return;
		PolicyWizardPage page = fallback;
		if (target != proposed)
		{
			page = FindPage(target);
			if (page == null)
				page = PageFor(current.GetNextPage());
			back = back && history.Count > 0 && page == history.Peek();
		}
		if (page != current)
			ShowPage(page, back);
	}

	/// <summary>What the wizard did, one line each, as the summary page shows and the start prints.</summary>
	public string DescribeOutcome()
	{
		StringBuilder text = new StringBuilder();
		text.AppendLine("GPO: " + data.ComputerPolicy.DisplayName + " " + data.ComputerPolicy.Policy_ID + " in " + data.ComputerDomain);
		text.AppendLine("Locations: " + string.Join("; ", data.GetLocations().ToArray()));
		foreach (PolicyRecord record in data.ComputerRecords)
			text.AppendLine("  " + record.Location + ": " + record.State);
		text.AppendLine("Locations linked: " + data.LinkSuccess + (data.SkipLinking ? " (linking skipped)" : string.Empty));
		text.AppendLine("Rights assigned: " + data.PolicyAssigned + (data.PolicyAssignmentSkipped ? " (assignment skipped)" : string.Empty));
		if (data.HasError)
			text.AppendLine("Error on page " + data.ErrorPage + ": " + data.ErrorMessage);
		foreach (object line in data.LocationNotes)
			text.AppendLine("Note: " + line);
		foreach (object line in data.ErrorList)
			text.AppendLine("Error: " + line);
		text.AppendLine("Last step: " + data.LastAction);
		return text.ToString();
	}

	private void InitializeComponent()
	{
		this.steps = new ListBox();
		this.pagePanel = new Panel();
		this.backButton = new Button();
		this.nextButton = new Button();
		this.finishButton = new Button();
		this.SuspendLayout();
		this.steps.Location = new Point(8, 8);
		this.steps.Size = new Size(150, 306);
		this.steps.SelectedIndexChanged += (sender, e) =>
		{
			if (!showing && steps.SelectedIndex >= 0 && pages[steps.SelectedIndex] != current)
				ShowPage(pages[steps.SelectedIndex], false);
		};
		this.pagePanel.Location = new Point(8, 8);
		this.pagePanel.Size = new Size(497, 316);
		this.backButton.Text = "< Back";
		this.backButton.Location = new Point(260, 334);
		this.backButton.Size = new Size(75, 23);
		this.backButton.Click += (sender, e) => GoBack();
		this.nextButton.Text = "Next >";
		this.nextButton.Location = new Point(340, 334);
		this.nextButton.Size = new Size(75, 23);
		this.nextButton.Click += (sender, e) => GoNext();
		this.finishButton.Text = "Cancel";
		this.finishButton.Location = new Point(425, 334);
		this.finishButton.Size = new Size(75, 23);
		this.finishButton.Click += (sender, e) => Close();
		this.ClientSize = new Size(513, 366);
		// The pages keep their left 170 pixels free; the step list stands there, above the page panel.
		this.Controls.Add(this.steps);
		this.Controls.Add(this.pagePanel);
		this.Controls.Add(this.backButton);
		this.Controls.Add(this.nextButton);
		this.Controls.Add(this.finishButton);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Group policy wizard";
		this.Icon = MessageText.AppIcon();
		this.ResumeLayout(false);
	}

	/// <summary>The stored task's domain when the Group Policy stand-in holds it, else the stand-in's first domain.</summary>
	public static string TaskDomain()
	{
		Program.CurrentTaskInfo = ADCRLib.ConfigFileEngine.TaskInfoUpgradeManager.LoadCurrentTask();
		string domain = Program.CurrentTaskInfo.strDomainName;
		if (!Stubs.GroupPolicy.GpoStore.DomainExists(domain))
		{
			List<string> domains = Stubs.GroupPolicy.GpoStore.GetDomains();
			if (domains.Count > 0)
				domain = domains[0];
		}
		Console.WriteLine("Domain: " + domain);
		return domain;
	}

	/// <summary>
	/// The start argument: opens the wizard on the task's domain in the Group Policy stand-in and
	/// prints what it did when it closes.
	/// </summary>
	public static int Run(string domain)
	{
		PolicyWizardData data = PolicyWizardData.Create(domain);
		using (PolicyWizardForm wizard = new PolicyWizardForm(data))
		{
			Application.Run(wizard);
			Console.WriteLine(wizard.DescribeOutcome());
		}
		return data.HasError ? 1 : 0;
	}
}

/// <summary>The last page of the policy wizard: what the pages did.</summary>
public sealed class PolicySummaryPage : PolicyWizardPage
{
	private Label title;
	private TextBox outcome;

	public PolicySummaryPage()
	{
		this.title = new Label();
		this.outcome = new TextBox();
		this.SuspendLayout();
		this.title.Font = new Font(FontFamily.GenericSansSerif, 14F);
		this.title.Location = new Point(170, 12);
		this.title.Size = new Size(315, 30);
		this.title.Text = "Summary";
		this.outcome.Location = new Point(171, 50);
		this.outcome.Size = new Size(315, 250);
		this.outcome.Multiline = true;
		this.outcome.ReadOnly = true;
		this.outcome.ScrollBars = ScrollBars.Vertical;
		this.Controls.Add(this.title);
		this.Controls.Add(this.outcome);
		this.Name = "PolicySummaryPage";
		this.Size = new Size(497, 314);
		this.RegisterActivateHandler((sender, e) =>
		{
			PolicyWizardForm wizard = FindForm() as PolicyWizardForm;
			if (wizard != null)
				outcome.Text = wizard.DescribeOutcome().Replace("\n", Environment.NewLine).Replace("\r\r", "\r");
		});
		this.ResumeLayout(false);
	}
}
