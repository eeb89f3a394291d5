using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using ADCRLib;

using sessioninterfaces;

/// <summary>
/// Страница для выбора источника данных для отката и непосредственного выбора данных для отката.
/// </summary>
public sealed class RestoreForm : BaseForm
{
	/// <summary>
	/// Контейнер компонентов страницы.
	/// </summary>
	private IContainer components = null;
	/// <summary>
	/// Радио переключатель на выбор настроек БД AD для отката.
	/// </summary>
	private RadioButton rbADBD;
	/// <summary>
	/// Радио переключатель на выбор ActiveDirectory tombstone для отката.
	/// </summary>
	private RadioButton rbTombstone;
	/// <summary>
	/// Список доменов, для которых есть снимки БД AD.
	/// </summary>
	private ComboBox cboADBD;
	/// <summary>
	/// Список доменов для отката из tombstone.
	/// </summary>
	private ComboBox comboTombstone;
	/// <summary>
	/// Описание отката из БД AD.
	/// </summary>
	private Label label_;
	/// <summary>
	/// Описание отката из tombstone.
	/// </summary>
	private Label label1;
	/// <summary>
	/// Заголовок страницы.
	/// </summary>
	private Label label2;
	/// <summary>
	/// Список доступных снимков.
	/// </summary>
	private ComboBox comboBox;
	/// <summary>
	/// Флажок выбора конкретного снимка.
	/// </summary>
	private CheckBox checkBox;

	/// <summary>
	/// Настройки выбранного задания.
	/// </summary>
	private CTaskInfo taskInfo_ = null;

	/// <summary>
	/// Ближайший снимок не позже конечной даты (серверное время).
	/// </summary>
	private DateTime restoreToDateServerTime_ = DateTime.MinValue;
	/// <summary>
	/// Ближайший снимок не раньше конечной даты (серверное время).
	/// </summary>
	private DateTime restoreFromDateServerTime_ = DateTime.MinValue;
	/// <summary>
	/// Ближайший снимок не позже начальной даты (серверное время).
	/// </summary>
	private DateTime restoreToFactDateServerTime_ = DateTime.MinValue;
	/// <summary>
	/// Ближайший снимок не раньше начальной даты (серверное время).
	/// </summary>
	private DateTime restoreFromFactDateServerTime_ = DateTime.MinValue;
	/// <summary>
	/// Выбранный домен.
	/// </summary>
	private string selectedDomain_ = string.Empty;
	/// <summary>
	/// Признак того, что страница уже открывалась.
	/// </summary>
	private bool firstOpen_ = false;
	/// <summary>
	/// Список всех доступных дат и временем создания снимков.
	/// </summary>
	private List<DateTime> snapshotDates = new List<DateTime>();

	/// <summary>
	/// Создание страницы выбора источника данных для отката.
	/// </summary>
	public RestoreForm()
	{
		InitializeComponent();
		// Every task is offered for tombstone restore. The snapshot list is narrowed below.
		comboTombstone.Items.AddRange(Program.TaskNames.ToArray());

		List<string> dis = new List<string>();
		dis.AddRange(Program.TaskNames.ToArray());
		if (dis.Count > 0)
			comboTombstone.SelectedItem = comboTombstone.Items[0];
		// A domain is offered for snapshot restore only if its save folder exists and contains at
		// least one file matching the snapshot pattern.
		foreach (string dom in Program.TaskNames.ToArray())
		{
			string dompath = Program.GetSnapshotSettings(dom).strSavePath +
				StringTable.Get(638457612) + dom;
			if (Directory.Exists(dompath))
			{
				int count = Directory.GetFiles(dompath, StringTable.Get(638457604)).Length;
				if (count == 0)
					dis.Remove(dom);
			}
			else
				dis.Remove(dom);
		}	
		cboADBD.Items.AddRange(dis.ToArray());
		// Snapshot restore is the default when any domain qualifies; otherwise the page starts on
		// tombstone restore and the snapshot list is disabled.
		if (cboADBD.Items.Count != 0)
		{
			cboADBD.SelectedItem = cboADBD.Items[0];
			rbADBD.Checked = true;
			comboTombstone.Enabled = false;
		}
		else
		{
			rbTombstone.Checked = true;
			cboADBD.Enabled = false;	
		}
	}

	/// <summary>
	/// Освобождение ресурсов.
	/// </summary>
	/// <param name="disposing">Установлено в true, если необходимо освободить управляемые ресурсы; иначе — false.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Код, автоматически созданный конструктором форм Windows
	/// <summary>
	/// Обязательный метод для поддержки конструктора - не изменяйте 
	/// содержимое данного метода при помощи редактора кода.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(RestoreForm));
		this.rbADBD = new RadioButton();
		this.rbTombstone = new RadioButton();
		this.cboADBD = new ComboBox();
		this.cboADBD.Sorted = true;
		this.comboTombstone = new ComboBox();
		this.comboTombstone.Sorted = true;
		this.label_ = new Label();
		this.label1 = new Label();
		this.label2 = new Label();
		this.comboBox = new ComboBox();
		this.checkBox = new CheckBox();
		this.SuspendLayout();

		this.rbADBD.AutoSize = true;
		this.rbADBD.Checked = true;
		this.rbADBD.Location = new Point(184, 48);
		this.rbADBD.Name = "rbADBD";
		this.rbADBD.Size = new Size(160, 17);
		this.rbADBD.TabIndex = 0;
		this.rbADBD.TabStop = true;
		this.rbADBD.Text = AppInfo.GetRestoreFromDatabaseText();
		this.rbADBD.UseVisualStyleBackColor = true;
		this.rbADBD.CheckedChanged += delegate(object sender, EventArgs e)
		{
			if (((RadioButton)sender).Checked)
			{
				if (cboADBD.Items.Count <= 0)
				{
					MessageBox.Show(MessageText.GetNoDatabasesWarning(),
						MessageText.GetTitle(),
						MessageBoxButtons.OK,
						MessageBoxIcon.Asterisk);
					rbTombstone.Checked = true;
				}
				else
				{
					this.comboTombstone.Enabled = false;
					this.cboADBD.Enabled = true;
					if (this.comboBox.Items.Count > 0)
						EnableSnapshotChoice(true);
				}
			}
		};
		
		this.rbTombstone.AutoSize = true;
		this.rbTombstone.Location = new Point(184, 185);
		this.rbTombstone.Name = "rbTombstone";
		this.rbTombstone.Size = new Size(230, 17);
		this.rbTombstone.TabIndex = 1;
		this.rbTombstone.Text = AppInfo.GetRestoreFromTombstoneText();
		this.rbTombstone.UseVisualStyleBackColor = true;
		this.rbTombstone.CheckedChanged += new EventHandler(this.On_ActiveDirectoryTombstoneCheckedChanged);

		this.cboADBD.DropDownStyle = ComboBoxStyle.DropDownList;
		this.cboADBD.FormattingEnabled = true;
		this.cboADBD.Location = new Point(203, 114);
		this.cboADBD.Name = "comboAvailableDBs";
		this.cboADBD.Size = new Size(194, 21);
		this.cboADBD.TabIndex = 2;
		this.cboADBD.SelectedIndexChanged += new EventHandler(this.On_DBFileSelected);

		this.comboTombstone.FormattingEnabled = true;
		this.comboTombstone.Location = new Point(203, 273);
		this.comboTombstone.Name = "comboTombstone";
		this.comboTombstone.Size = new Size(194, 21);
		this.comboTombstone.TabIndex = 3;

		this.label_.Location = new Point(200, 68);
		this.label_.Name = "label1";
		this.label_.Size = new Size(277, 40);
		this.label_.TabIndex = 4;
		this.label_.Text = StringTable.Get(638457494);

		this.label1.Location = new Point(200, 205);
		this.label1.Name = "label2";
		this.label1.Size = new Size(276, 65);
		this.label1.TabIndex = 5;
		this.label1.Text = resources.GetString("label1.Text");

		this.label2.AutoSize = true;
		this.label2.Font = new Font("Segoe UI", 14F);
		this.label2.Location = new Point(170, 12);
		this.label2.Name = "header";
		this.label2.Size = new Size(205, 24);
		this.label2.TabIndex = 6;
		this.label2.Text = StringTable.Get(638457747);

		this.comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBox.FormattingEnabled = true;
		this.comboBox.Location = new Point(203, 158);
		this.comboBox.Name = "comboBox";
		this.comboBox.Size = new Size(194, 21);
		this.comboBox.TabIndex = 7;

		this.checkBox.AutoSize = true;
		this.checkBox.Location = new Point(203, 141);
		this.checkBox.Name = "checkBox";
		this.checkBox.Size = new Size(184, 17);
		this.checkBox.TabIndex = 8;
		this.checkBox.Text = AppInfo.GetRestoreToLatestText();
		this.checkBox.UseVisualStyleBackColor = true;
		this.checkBox.CheckedChanged += new EventHandler(this.OnRestoreToLatestSnapshotCheckedChanged);

		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.checkBox);
		this.Controls.Add(this.comboBox);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.label_);
		this.Controls.Add(this.comboTombstone);
		this.Controls.Add(this.cboADBD);
		this.Controls.Add(this.rbTombstone);
		this.Controls.Add(this.rbADBD);
		this.Name = "RestoreFromSnapshotsPage";
		this.Size = new Size(497, 315);
		Entering += delegate(object sender, MessageCancelEventArgs e)
		{
			Trace.TraceInformation(StringTable.Get(638457089));
		};
		Leaving += new NotificationHandler(this.OnLeaving);
		Entered += new CancelEventHandler(OnEntered);
		ResumeLayout(false);
		PerformLayout();

	}
	#endregion

	/// <summary>
	/// Only the date part of the end date is used. The time of day is dropped before the value is
	/// converted from local time to UTC.
	/// </summary>
	private DateTime GetEndDayStartUtc()
	{
		int year = GetWizard().GetEndDate().Year;
		int month = GetWizard().GetEndDate().Month;
		int day = GetWizard().GetEndDate().Day;
		DateTime dt = new DateTime(year, month, day, 0, 0, 0);
		return dt.ToUniversalTime();
	}

	/// <summary>
	/// Заполнение списка снимков для выбранного домена.
	/// </summary>
	private void SynchronizeSnapshotTables()
	{
		// Until RefreshSnapshots sets firstOpen_, this only disables the snapshot controls. The
		// constructor selects the first item in cboADBD, which raises SelectedIndexChanged before
		// the page is ever entered, so no snapshot files are read at construction time.
		if (cboADBD.Items.Count < 1 || !firstOpen_)
		{
			EnableSnapshotChoice(false);
			return;
		}

		EnableSnapshotChoice(true);				
		string domainToShow = cboADBD.Text;

		GetWizard().SetTaskInfo(Program.GetSnapshotSettings(domainToShow));
		taskInfo_ = GetWizard().GetTaskInfo();

		try
		{
			List<DateTime> dt = ADSnapshot.GetAvailableSnapshots(taskInfo_.strSavePath,
				domainToShow);

			// Keeps only snapshots with from time <= date <= to time, with both ends
			// inclusive. For example, with from time 10:00, to time 12:00 and snapshots at
			// 9:00, 10:00 and 12:00, the 10:00 and 12:00 snapshots stay.
			dt = GetDatesInRange(dt, GetWizard().GetFromTime(),
				GetWizard().GetToTime(), true, true);

			snapshotDates = dt;

			snapshotDates.Sort();
			comboBox.Items.Clear();
			if (snapshotDates.Count >= 1)
			{
				foreach (DateTime dt2 in snapshotDates)
					comboBox.Items.Add(dt2.ToLocalTime().ToString());
				// The dates are sorted ascending, so the newest snapshot in the range is
				// preselected.
				comboBox.SelectedIndex = comboBox.Items.Count - 1;
				Trace.TraceInformation("Totally {0} database snapshots are loaded",
				snapshotDates.Count);
			}
			else
			{
				EnableSnapshotChoice(false);
				Trace.TraceInformation("No database snapshots to select");
			}
		}

		catch (Exception e)
		{
			Trace.TraceError(e.ToString());
			EnableSnapshotChoice(false);
		}
	}
	private void EnableSnapshotChoice(bool enable)
	{
		if (enable)
		{
			checkBox.Enabled = true;
			if (!checkBox.Checked)
				comboBox.Enabled = false;
			return;
		}
		// A false argument also unchecks checkBox and disables both controls. A true argument
		// enables only checkBox, and comboBox follows checkBox.Checked.
		checkBox.Checked = comboBox.Enabled = checkBox.Enabled = enable;
	}
	/// <summary>
	/// Установка путей к файлам снимков по выбранным датам.
	/// </summary>
	private void SetDates()
	{
		string filePathFrom = ADSnapshot.GetDataPath(taskInfo_.strSavePath, taskInfo_.strDomainName);
		GetWizard().SetFromSnapshotPath(filePathFrom + StringTable.Get(638457612) +
			ADSnapshot.ConstructFileName(GetWizard().GetFromTime()));

		// Up to now the to-snapshot path is left as already set, and only the from-snapshot path
		// is rebuilt from the from time.
		bool IsRestoreFromFilled = GetWizard().GetIsUpToNow();
		if (!IsRestoreFromFilled)
			GetWizard().SetToSnapshotPath(filePathFrom + StringTable.Get(638457612) +
				ADSnapshot.ConstructFileName(GetWizard().GetToTime()));
	}
	/// <summary>
	/// Проверка правильности выбора настроек и наката с возможностью выбора только самого последнего снепшота.
	/// </summary>
	/// <returns>Метод возвращает False, если проверка подтверждает некорректность выбора снепшота для наката.
	/// Иначе возвращает True.</returns>
	private bool CheckTimes()
	{
		Trace.TraceInformation("Calculating the constraints of the control...");
		bool backflag = true;

		WizardForm wizard = GetWizard();
		List<DateTime> dt = ADSnapshot.GetAvailableSnapshots(taskInfo_.strSavePath,
			taskInfo_.strDomainName);
		wizard.SetSnapshotTimes(dt);

		List<DateTime> snapshotDates = dt;
		snapshotDates.Sort();

		// Calculating the extreme values of rollback controller range
		restoreToDateServerTime_ = restoreFromDateServerTime_ = DateTime.MinValue;
		restoreToFactDateServerTime_ = restoreFromFactDateServerTime_ = DateTime.MinValue;
		int i = 0;
		// The list is sorted, so the last index that matches wins. restoreTo becomes the latest
		// snapshot <= from time, and restoreFrom becomes the earliest snapshot >= from time. For
		// example, with snapshots at 1, 3 and 5 and a from time of 4, restoreTo is 3 and
		// restoreFrom is 5. A field stays MinValue when no snapshot matches.
		for (i = 0; i < snapshotDates.Count; i++)
		{
			if (snapshotDates[i] <= GetWizard().GetFromTime() &&
				(i == snapshotDates.Count - 1 || snapshotDates[i + 1] >= GetWizard().GetFromTime()))
				restoreToDateServerTime_ = snapshotDates[i];

			if (snapshotDates[i] >= GetWizard().GetFromTime() &&
			   (i == 0 || snapshotDates[i - 1] < GetWizard().GetFromTime()))
				restoreFromDateServerTime_ = snapshotDates[i];
		}

		if (!GetWizard().GetIsUpToNow())
		{
			// The to time is used only outside up-to-now periods; for those it is not recalculated
			// here.
			for (i = 0; i < snapshotDates.Count; i++)
			{
				if (snapshotDates[i] <= GetWizard().GetToTime() &&
					(i == snapshotDates.Count - 1 || snapshotDates[i + 1] >= GetWizard().GetToTime()))
					restoreToFactDateServerTime_ = snapshotDates[i];

				if (snapshotDates[i] >= GetWizard().GetToTime() &&
				   (i == 0 || snapshotDates[i - 1] < GetWizard().GetToTime()))
					restoreFromFactDateServerTime_ = snapshotDates[i];
			}

		}
		// When no snapshot exists at or after the to time, the to time falls back to
		// today's local midnight in UTC and the to snapshot is marked missing.
		if (restoreFromFactDateServerTime_ == DateTime.MinValue && !GetWizard().GetIsUpToNow())
		{
			GetWizard().SetToTime(DateTime.Now.Date.ToUniversalTime());
			GetWizard().SetIsToSnapshotMissing(true);
		}
		else
			if (!GetWizard().GetIsUpToNow())
				GetWizard().SetToTime(restoreFromFactDateServerTime_);

		// If rollback end time exceeds rollback interval and interval is not empty - show warning
		if ((GetWizard().GetFromTime() - restoreToDateServerTime_ > new TimeSpan(24, 0, 0) &&
			restoreToDateServerTime_ != DateTime.MinValue))
		{
			string date = GetWizard().GetStartDate().Date.ToShortDateString();
			string time = Shared_Methods.GetDateTimeStringRegional(restoreToDateServerTime_.ToLocalTime());
			string text = string.Format(MessageText.GetSnapshotDialogMessage(), date, time);

			if (MessageBox.Show(text, MessageText.GetTitle() + StringTable.Get(638456865) + MessageText.GetWarningTitle(),
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
				backflag = false;
			else
				GetWizard().SetFromTime(restoreToDateServerTime_);
		}
		// View warning if single snapshot will restored and it is located not newer than rollback end time
		else
			if (restoreToDateServerTime_ == DateTime.MinValue && restoreFromDateServerTime_ < GetWizard().GetToTime())
			{
				string date = GetWizard().GetStartDate().Date.ToShortDateString();
				string time = Shared_Methods.GetDateTimeStringRegional(restoreFromDateServerTime_.ToLocalTime());
				string text = string.Format(MessageText.GetSnapshotDialogMessage(), date, time);

				if (MessageBox.Show(text, MessageText.GetTitle() + StringTable.Get(638456865) + MessageText.GetWarningTitle(),
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
					backflag = false;
				else
					GetWizard().SetFromTime(restoreFromDateServerTime_);
			}
			// If NO snapshots found - show warning
			else
				if (restoreToDateServerTime_ == DateTime.MinValue && (restoreFromDateServerTime_ >= GetWizard().GetToTime() ||
					restoreFromDateServerTime_ == DateTime.MinValue))
				{
					if (MessageBox.Show(MessageText.GetNoSnapshotFoundMessage(),
					MessageText.GetTitle() + StringTable.Get(638456865) + MessageText.GetWarningTitle(),
					MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
						backflag = false;
				}
				else
					GetWizard().SetFromTime(restoreToDateServerTime_);

		return backflag;
	}

	/// <summary>
	/// Отбор дат снимков, попадающих в заданный диапазон.
	/// </summary>
	/// <param name="snapshotTimes">Набор даты и времени выгрузки снимков.</param>
	/// <param name="snapshotRangeStart">Начало диапазона или null.</param>
	/// <param name="snapshotRangeEnd">Конец диапазона или null.</param>
	/// <param name="inclStart">Включать ли начало диапазона.</param>
	/// <param name="inclEnd">Включать ли конец диапазона.</param>
	/// <returns>Даты снимков внутри диапазона.</returns>
	private List<DateTime> GetDatesInRange(List<DateTime> snapshotTimes, DateTime? snapshotRangeStart,
		DateTime? snapshotRangeEnd, bool inclStart, bool inclEnd)
	{
		List<DateTime> foundTimes = new List<DateTime>();
		foreach (DateTime date in snapshotTimes)
			if ((snapshotRangeStart == null || IsAfter(date, (DateTime)snapshotRangeStart, inclStart)) &&
				(snapshotRangeEnd == null || IsBefore(date, (DateTime)snapshotRangeEnd, inclEnd)))
				foundTimes.Add(date);
		return foundTimes;
	}
	private List<DateTime> GetDatesInRange(List<DateTime> snapshotTimes, DateTime snapshotRangeStart, bool inclStart)
	{
		return GetDatesInRange(snapshotTimes, snapshotRangeStart, null, inclStart, true);
	}
	private bool IsAfter(DateTime snapshotTime, DateTime refTime, bool inclusive)
	{
		if (inclusive)
			return snapshotTime >= refTime;
		return snapshotTime > refTime;
	}
	private bool IsBefore(DateTime snapshotTime, DateTime refTime, bool inclusive)
	{
		if (inclusive)
			return snapshotTime <= refTime;
		return snapshotTime < refTime;
	}
	/// <summary>
	/// Returns the smallest date in the list, or DateTime.MaxValue for an empty list.
	/// </summary>
	private DateTime GetEarliestDate(List<DateTime> dates)
	{
		DateTime earliest = System.DateTime.MaxValue;
		foreach (DateTime date in dates)
			if (date < earliest)
				earliest = date;
		return earliest;
	}

	/// <summary>
	/// Установка дат отката по выбранному снимку.
	/// </summary>
	private void CorrectTimes()
	{
		Trace.TraceInformation("Correct times for current snapshot {0}",
			snapshotDates[comboBox.SelectedIndex]);
		DateTime nextSnapshot = DateTime.MaxValue;

		DateTime chosenSnapshot = snapshotDates[comboBox.SelectedIndex];
		List<DateTime> dt = ADSnapshot.GetAvailableSnapshots(taskInfo_.strSavePath,
			selectedDomain_);
		// This is the start of the end date's day (local midnight) expressed in UTC.
		DateTime restoreToDate = GetEndDayStartUtc();
		// Keeps snapshots taken on or after that midnight.
		dt = GetDatesInRange(dt, restoreToDate, true);
		// Keeps snapshots strictly after the chosen one. Combined with the previous filter,
		// GetEarliestDate then yields the first snapshot that follows the chosen one.
		dt = GetDatesInRange(dt, chosenSnapshot, false);
		dt.Sort();
		Trace.TraceInformation("Found {0} snaps before current snapshot", dt.Count);
		// When there is no later snapshot, the to time becomes today's local midnight in UTC
		// and the to snapshot is marked missing, as in CheckTimes.
		if (dt.Count == 0)
		{
			DateTime time = DateTime.Now;
			time = time.Date;
			nextSnapshot = time.ToUniversalTime();
			GetWizard().SetIsToSnapshotMissing(true);
		}
		else
			nextSnapshot = GetEarliestDate(dt);

		GetWizard().SetSnapshotTimes(snapshotDates);
		GetWizard().SetFromTime(chosenSnapshot);
		GetWizard().SetToTime(nextSnapshot);
	}
	/// <summary>
	/// Установка путей к файлам снимков домена по умолчанию.
	/// </summary>
	private void SetDefaultSnapshotPaths()
	{
		try
		{
			string constructPath = ADSnapshot.GetDataPath(
				CTaskInfo.GetDefaultRepositoryPath(GetWizard().GetTaskInfo().mbFullVersion), WizardForm.defaultDomain);
			GetWizard().GetTaskInfo().strDomainName = WizardForm.defaultDomain;
			Trace.TraceInformation(StringTable.Get(638456970) + constructPath);
			GetWizard().SetFromSnapshotPath(constructPath + StringTable.Get(638457612) +
					ADSnapshot.ConstructFileName(GetWizard().GetFromTime()));
			GetWizard().SetToSnapshotPath(constructPath + StringTable.Get(638457612) +
					ADSnapshot.ConstructFileName(GetWizard().GetToTime()));
		}
		catch (Exception e)
		{
			Trace.TraceWarning(StringTable.Get(638456941) + e.ToString());
		}
	}
	/// <summary>
	/// Подготовка данных для отката из снимков.
	/// </summary>
	private bool SetDataForRollback()
	{
		bool validSettings = true;
		GetWizard().SetRestoreSource(RestoreSource.RestoreFromSnapshots);
		selectedDomain_ = cboADBD.Text;
		GetWizard().SetTaskInfo(Program.GetSnapshotSettings(selectedDomain_));
		taskInfo_ = GetWizard().GetTaskInfo();

		try
		{
			// With a specific snapshot chosen, its date is taken as is. Otherwise the dates are
			// checked against the available snapshots and may ask the user to confirm a shifted
			// from time.
			if (checkBox.Checked)
				CorrectTimes();
			else
				if (!CheckTimes())
				validSettings = false; // проверка на корректность дат снепшотов

			// Configure paths for data file and controls log file
			SetDates();
			Trace.TraceInformation(StringTable.Get(638457285), GetWizard().GetRestoreSource());
			Trace.TraceInformation("Path to control log file is {0}", GetWizard().GetToSnapshotPath());
			Trace.TraceInformation("Path to control log file is {0}", GetWizard().GetFromSnapshotPath());
			Trace.TraceInformation("Domain is {0}", GetWizard().GetTaskInfo().strDomainName);
		}
		catch (Exception e)
		{
			Trace.TraceError(e.Message);
			GetWizard().GetSummaryLines().Add(MessageText.GetOperationErrorMessage() + e.Message);
			GetWizard().SetHasChanges(false);
			MessageBox.Show(MessageText.GetOperationErrorMessage() + e.Message, MessageText.GetErrorTitle(),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			// After an exception validSettings is still true, so leaving is not cancelled and the
			// wizard goes straight to the summary.
			GetWizard().NavigateToTarget(NavigationTarget.Summary);
		}
		return validSettings;
	}
	private bool TestTombstoneRestore()
	{
		bool validSettings = true;
		GetWizard().SetRestoreSource(RestoreSource.RestoreFromTombstone);
		selectedDomain_ = comboTombstone.Text;

		// An empty domain name skips the directory lookup entirely.
		if (String.IsNullOrEmpty(selectedDomain_))
		{
			string text = MessageText.GetTombstoneRestoreFailMessage();
			if (MessageBox.Show(text, MessageText.GetTitle() + StringTable.Get(638456865) + MessageText.GetWarningTitle(),
				MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
				validSettings = false;
		}

		string currentDomain = string.Format(MessageText.GetDomainUnavailableMessage(), selectedDomain_);

		if (validSettings)
			try
			{
				// FindOne contacts the domain. A failed bind or lookup throws, and an empty result
				// returns null. Both cases show the same unavailable-domain warning and keep the
				// user on the page.
				SearchResult searchResult;
				using (DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + selectedDomain_))
				using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry, StringTable.Get(638457164)))
					searchResult = searcher.FindOne();

				if (searchResult != null)
				{
					// The tombstone path starts from fresh task settings that carry only the
					// domain name.
					GetWizard().SetTaskInfo(new CTaskInfo());
					GetWizard().GetTaskInfo().strDomainName = selectedDomain_;
					taskInfo_ = GetWizard().GetTaskInfo();
				}
				else
				{
					if (MessageBox.Show(currentDomain, MessageText.GetTitle() + StringTable.Get(638456865) + MessageText.GetWarningTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
						validSettings = false;
				}
			}
			catch (Exception)
			{
				if (MessageBox.Show(currentDomain, MessageText.GetTitle() + StringTable.Get(638456865) + MessageText.GetWarningTitle(),
						MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
					validSettings = false;
			}

		if (validSettings)
		{
			Trace.TraceInformation(StringTable.Get(638457285), GetWizard().GetRestoreSource());
			Trace.TraceInformation("Domain is {0}", GetWizard().GetTaskInfo().strDomainName);
		}
		return validSettings;
	}

	private void RefreshSnapshots()
	{
		// This must be set before synchronizing, otherwise SynchronizeSnapshotTables only disables
		// the controls.
		firstOpen_ = true;
		SynchronizeSnapshotTables();
		// Clears any missing-snapshot mark left by an earlier pass through CheckTimes or CorrectTimes.
		GetWizard().SetIsToSnapshotMissing(false);
	}

	private void OnEntered(object sender, CancelEventArgs e)
	{
		RefreshSnapshots();

		Trace.TraceInformation(StringTable.Get(638457170));
		SetButtons(ButtonFlags.Back | ButtonFlags.Next | ButtonFlags.Cancel);
		// In unattended mode the page advances at once, and OnLeaving then uses the default domain
		// paths.
		if (WizardForm.skipConfirmation)
			GetWizard().HandleNextClick(null, null);
	}

	/// <summary>
	/// Обработка ухода со страницы.
	/// </summary>
	/// <param name="sender">Источник события.</param>
	/// <param name="e">Параметры события.</param>
	private void OnLeaving(object sender, MessageCancelEventArgs e)
	{
		if (WizardForm.skipConfirmation)
			SetDefaultSnapshotPaths();
		else
			if (rbADBD.Checked == true)
			{
				// Leaving is cancelled whenever validation returns false, which keeps the user on
				// this page.
				e.Cancel = !SetDataForRollback();
			}
			else
				if (rbTombstone.Checked == true)
				{
					e.Cancel = !TestTombstoneRestore();
				}
	}

	private void On_ActiveDirectoryTombstoneCheckedChanged(object sender, EventArgs e)
	{
		if (((RadioButton)sender).Checked)
		{
			comboTombstone.Enabled = true;
			cboADBD.Enabled = false;
			// Choosing tombstone unchecks and disables the snapshot picker, so a later switch back
			// starts with the latest-snapshot mode.
			EnableSnapshotChoice(false);
		}

	}

	private void On_DBFileSelected(object sender, EventArgs e)
	{
		SynchronizeSnapshotTables();
	}

	private void OnRestoreToLatestSnapshotCheckedChanged(object sender, EventArgs e)
	{
		// Only a checked box lets the user pick a specific snapshot.
		comboBox.Enabled = checkBox.Checked;
	}
}
