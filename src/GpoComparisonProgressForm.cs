/*
 * Group policy changes between snapshots are compared on a worker thread, and a one-second
 * threading timer watches that thread from the UI thread. The show handler resets the page, starts
 * the timer and starts the worker chosen by change type. For computer settings, SaveNewSnapshot
 * may save a new snapshot and then compares it with the previous one. For user settings,
 * UseExistsGPOSnapshot only logs. The worker sets gpoChanges and saveSuccess. Once the thread is
 * no longer alive, the timer reads saveSuccess and updates the labels and wizard state, and OnNext
 * later passes gpoChanges to the settings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using EllaVanLib;
using EllaVanLib.DataBase.Shared;
using ADCRLib.ADUtils;

/// <summary>
/// Задает загружает снапшоты и запускает отчет
/// </summary>
public sealed class GpoComparisonProgressForm : BackgroundJobPage
{
	#region Private fields

	System.Windows.Forms.Label labelCaption;
	System.Windows.Forms.ProgressBar progressBar;
	System.Windows.Forms.Label labelPath;
	System.Windows.Forms.Label labelWarningExchange;
	/// <summary>
	/// This holds the sorted change list that the worker sets and that OnNext passes on. It stays
	/// empty until a comparison succeeds.
	/// </summary>
	ArrayList gpoChanges = new ArrayList();
	System.Threading.Timer timerExport = null;
	System.Threading.Thread threadExport = null;
	/// <summary>
	/// The worker thread writes this flag, and TimerCallback reads it on the UI thread only after
	/// the worker is no longer alive.
	/// </summary>
	bool saveSuccess = false;
	private System.ComponentModel.IContainer components = null;

	#endregion

	#region Public constructors

	/// <summary>
	/// Инициализирует экземпляр класса.
	/// </summary>
	public GpoComparisonProgressForm()
	{
		timerExport = null;  
		InitializeComponent();
	}
	#endregion

	#region Public override methods

	/// <summary>
	/// Передает запрос базовому классу.
	/// </summary>
	/// <param name="e">Аргументы запроса.</param>
	public override void ProcessRequest(LabelCancelEventArgs e)
	{
		base.ProcessRequest(e);
	}

	#endregion

	#region Private methods NEW

	/// <summary>
	/// Сохраняет новые снэпшоты 
	/// </summary>
	private void SaveNewSnapshot()
	{
		CEventLog.GetInstance().LogEvent(StringTable.Get(638472635), MessageText.BackgroundOperationStarted());
		string snapshotName = string.Empty, dataBaseDir = string.Empty;
		try
		{
			// A new snapshot is saved only when the settings ask to load or compare snapshots.
			// Otherwise the current snapshot name is reused as the comparison target.
			if (GetSettings().IsLoadSnapshot()
               || GetSettings().IsCompareSnapshot())
			{
				//Save snapshots
                ADCRLib.GPSnapshot.SaveSnapshot(GetSettings().GetDataPath(), DateTime.Now, out snapshotName, out dataBaseDir);
			}
			else
			{
				snapshotName = GetSettings().GetCurrentSnapshotName();
			}

			ADCRLib.GPChangeBuilder changeBuilder = new ADCRLib.GPChangeBuilder(Program.CurrentTaskInfo);
			// The previous snapshot is compared with the chosen one. The result is copied into an
			// ArrayList so that it can be sorted with GPChangeCompare.
			EllaVanLib.DataBase.GP.GPChanges changes = changeBuilder.Compare(GetSettings().GetPreviousSnapshotName(), snapshotName);
			ArrayList outChanges = new ArrayList();
			outChanges.AddRange(changes.changes);
			this.gpoChanges = outChanges;
			ADCRLib.GPChangeCompare comparer = new ADCRLib.GPChangeCompare();
			this.gpoChanges.Sort(comparer);

		}
		catch (Exception e)
		{
			// This runs on the worker thread. The return skips the later finished log and the
			// success flag, so saveSuccess stays false.
			MessageBox.Show(MessageText.CouldNotLoadPolicySettings() + e.Message, MessageText.InformationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			GetSettings().GetOutMessages().Add(MessageText.CouldNotLoadPolicySettings() + e.Message);
			string err = string.Format(MessageText.SaveSnapshotFailed(), e.Message);
			CEventLog.GetInstance().LogEvent(StringTable.Get(638476015), MessageText.BackgroundOperationFinished());
			saveSuccess = false;
			return;
		}

		CEventLog.GetInstance().LogEvent(StringTable.Get(638472635), MessageText.BackgroundOperationFinished());
		saveSuccess = true;
	}

	/// <summary>
	/// Усзпользует существующии снэпшоты
	/// </summary>
	private void UseExistsGPOSnapshot()
	{
		// Nothing here touches gpoChanges, so this path leaves the list as it was and ends with
		// saveSuccess set to true.
		CEventLog.GetInstance().LogEvent(StringTable.Get(638472635), MessageText.BackgroundOperationStarted());
		try
		{
		}
		catch (Exception e)
		{
			MessageBox.Show(MessageText.CouldNotLoadPolicySettings() + e.Message, MessageText.InformationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			GetSettings().GetOutMessages().Add(MessageText.CouldNotLoadPolicySettings() + e.Message);
			string err = String.Format(MessageText.SaveSnapshotFailed(), e.Message);
			CEventLog.GetInstance().LogEvent(StringTable.Get(638476015), MessageText.BackgroundOperationFinished());
			saveSuccess = false;
		}
		CEventLog.GetInstance().LogEvent(StringTable.Get(638472635), MessageText.BackgroundOperationFinished());
		saveSuccess = true;
	}
	private void TimerCallback(object state)
	{
		// Timer ticks arrive on a thread pool thread. Invoke runs this same method again on the UI
		// thread and waits for it to finish.
		if (progressBar.InvokeRequired)
		{
			object[] p = new object[] { state };
			Invoke(new UpdateProgressDelegate(TimerCallback), p);
		}
		else
		{
			if (timerExport != null && !threadExport.IsAlive)
			{
				// The timer is disposed and cleared on the first tick after the worker ends, so the
				// ticks already queued behind it find none and the result is handled once.
				timerExport.Dispose();
				timerExport = null;
				if (saveSuccess)
				{
					progressBar.Style = ProgressBarStyle.Blocks;
					progressBar.Value = 100;
					// Change types other than Computer and User leave both labels unchanged.
					if (GetSettings().GetChangeType() == ChangeType.Computer)
					{
						labelPath.Text = MessageText.ComputerSettingsProcessed();
						labelCaption.Text = MessageText.ComputerSettingsProcessed();
					}
					else if (GetSettings().GetChangeType() == ChangeType.User)
					{
						labelPath.Text = MessageText.UserSettingsProcessed();
						labelCaption.Text = MessageText.UserSettingsProcessed();
					}
					labelWarningExchange.Visible = true;
					// In test mode, the show handler already joins the worker and runs the
					// application, so the wizard state change and the save are skipped.
					if (!ChangeListForm.RunInTestMode)
					{
						SetWizardState(WizardState.PreProcessGPO_wait);
						GetSettings().Save();
					}
				}
				else
				{
					// On failure, the settings are marked unsuccessful and moved to the error
					// stage, and the page's labels are left unchanged.
					GetSettings().SetSaveIsSuccessful(false);
					GetSettings().SetApplicationStage(Stage.Error);
				}
			}
		}
	}
	/// <summary>
	/// Передает найденные изменения дальше
	/// </summary>
	private void OnNext(Object sender, LabelCancelEventArgs e)
	{
		// The wizard state is cleared before the change list is handed to the settings for the
		// next page.
		SetWizardState(WizardState.None);
		GetSettings().SetChanges(gpoChanges);
	}
	#endregion

	#region Private UI/Design methods
	/// <summary>
	/// Disposes of all components.
	/// </summary>
	/// <param name="disposing">True to dispose unmanaged resources too.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Initializes fields and events.
	/// </summary>
	private void InitializeComponent()
	{
		this.labelCaption = new System.Windows.Forms.Label();
		this.progressBar = new System.Windows.Forms.ProgressBar();
		this.labelPath = new System.Windows.Forms.Label();
		this.labelWarningExchange = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// labelCaption
		// 
		this.labelCaption.Font = new System.Drawing.Font(StringTable.Get(638457791), 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
		this.labelCaption.Location = new System.Drawing.Point(170, 12);
		this.labelCaption.Name = StringTable.Get(638456766);
		this.labelCaption.Size = new System.Drawing.Size(287, 48);
		this.labelCaption.TabIndex = 36;
		this.labelCaption.Text = StringTable.Get(638496666);
		// 
		// progressBar
		// 
		this.progressBar.Location = new System.Drawing.Point(174, 133);
		this.progressBar.Name = StringTable.Get(638467798);
		this.progressBar.Size = new System.Drawing.Size(271, 23);
		this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
		this.progressBar.TabIndex = 37;
		// 
		// labelPath
		// 
		this.labelPath.Location = new System.Drawing.Point(171, 100);
		this.labelPath.Name = StringTable.Get(638456701);
		this.labelPath.Size = new System.Drawing.Size(274, 30);
		this.labelPath.TabIndex = 38;
		this.labelPath.Text = StringTable.Get(638475995);
		// 
		// labelWarningExchange
		// 
		this.labelWarningExchange.Location = new System.Drawing.Point(171, 274);
		this.labelWarningExchange.Name = StringTable.Get(638456060);
		this.labelWarningExchange.Size = new System.Drawing.Size(274, 19);
		this.labelWarningExchange.TabIndex = 40;
		this.labelWarningExchange.Text = StringTable.Get(638496637);
        this.labelWarningExchange.Visible = false;
		// 
		// GpoComparisonProgressForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.Controls.Add(this.labelWarningExchange);
		this.Controls.Add(this.labelPath);
		this.Controls.Add(this.progressBar);
		this.Controls.Add(this.labelCaption);
		this.Name = StringTable.Get(638475929);
		this.Size = new System.Drawing.Size(497, 314);
		AddNextHandler(new ChangeHandler(this.OnNext));
		AddShowHandler(new System.ComponentModel.CancelEventHandler(
			(sender, e) =>
			{
				this.labelPath.Text = MessageText.WaitingSomeTime();
				this.progressBar.Value = 0;
				this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
				this.labelWarningExchange.Visible = false;

				SetWizardState(WizardState.None);
				GetSettings().ResetState();
				this.timerExport = new System.Threading.Timer(TimerCallback, null, 0, 1000);
				if (GetSettings().GetChangeType() == ChangeType.Computer)
				{
					this.labelCaption.Text = MessageText.ComputerSettingsProcess();
					this.threadExport = new System.Threading.Thread(new System.Threading.ThreadStart(this.SaveNewSnapshot));
				}
				else if (GetSettings().GetChangeType() == ChangeType.User)
				{
					this.labelCaption.Text = MessageText.UserSettingsProcess();
					this.threadExport = new System.Threading.Thread(new System.Threading.ThreadStart(this.UseExistsGPOSnapshot));
				}
				this.threadExport.Start();
				if (ChangeListForm.RunInTestMode)
				{
					this.threadExport.Join();
					GetSettings().RunApplication(null, null);
				}
			}
			));

		this.ResumeLayout(false);
	}
	/// <summary>
	/// This delegate matches TimerCallback's signature, so Invoke can call it again on the UI
	/// thread.
	/// </summary>
	private delegate void UpdateProgressDelegate(object p0);
    #endregion
}
