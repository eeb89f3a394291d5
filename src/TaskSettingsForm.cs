/*
 * A modal dialog that edits one CTaskInfo: the constructor builds the controls, then SetParams
 * copies the task's credentials, SSL flags and report time into them. Checkbox handlers keep
 * dependent fields enabled in step. In the free edition (Program.IsFullVersion false) the SSL and
 * time handlers undo any change, show a limitation message and disable the schedule controls.
 * OkClick runs VerifyFields and, only when it passes, writes back into the same CTaskInfo object
 * the caller passed in; Cancel closes without writing. The secondary-credential fields are reached
 * only through their public getters and setters.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ADCRLib;
using System.Globalization;
using ADCR2ConsoleSynchronization;

public sealed class TaskSettingsForm : Form
{
	#region Data

	IContainer components;

	Button button1;
	Button button2;
	Label label5;
	PictureBox pictureBox1;
	CheckBox checkBoxUseAuth;
	MaskedTextBox textBoxUserName;
	Label labelUserName;
	MaskedTextBox textBoxPassword;
	Label labelPassword;
	CheckBox checkBoxUseSSL;
	CheckBox checkBoxSSLImplicit;

	private EllaVanLib.Controls.HelpIcon imageEncryptionComboInfo;
	private Label labelTimeOfDay;
	private DateTimePicker TimeOfDayDateTimePicker;
	private CheckBox secondDaySetupValuesChBox;
	private Label label1;
	private Label label2;
	private TextBox tbSecondPeriodUserName;
	private MaskedTextBox tbSecondPeriodPassword;
	private EllaVanLib.Controls.HelpIcon firstPeriodInfoIcon;

	private CTaskInfo m_taskInfo;
	/// <summary>
	/// The report time forced in the free edition; its date part is the same base date
	/// SetReportTime uses, so comparisons with the picker go by TimeOfDay.
	/// </summary>
	private DateTime defaultDateTime;
	/// <summary>
	/// May be null; SetScheduleEnabled checks for that before calling it.
	/// </summary>
	private MainForm m_owner;

	#endregion

	#region Dispose

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool rDisposing )
	{
		if( rDisposing && (components != null) )
		{
			components.Dispose();
		}
		base.Dispose( rDisposing );
	}

	#endregion

	#region Designer Generated Code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSettingsForm));
        this.button1 = new System.Windows.Forms.Button();
        this.button2 = new System.Windows.Forms.Button();
        this.label5 = new System.Windows.Forms.Label();
        this.pictureBox1 = new System.Windows.Forms.PictureBox();
        this.checkBoxUseAuth = new System.Windows.Forms.CheckBox();
        this.textBoxUserName = new System.Windows.Forms.MaskedTextBox();
        this.labelUserName = new System.Windows.Forms.Label();
        this.textBoxPassword = new System.Windows.Forms.MaskedTextBox();
        this.labelPassword = new System.Windows.Forms.Label();
        this.checkBoxUseSSL = new System.Windows.Forms.CheckBox();
        this.checkBoxSSLImplicit = new System.Windows.Forms.CheckBox();
        this.labelTimeOfDay = new System.Windows.Forms.Label();
        this.TimeOfDayDateTimePicker = new System.Windows.Forms.DateTimePicker();
        this.secondDaySetupValuesChBox = new System.Windows.Forms.CheckBox();
        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.tbSecondPeriodUserName = new System.Windows.Forms.TextBox();
        this.tbSecondPeriodPassword = new System.Windows.Forms.MaskedTextBox();
        this.imageEncryptionComboInfo = new EllaVanLib.Controls.HelpIcon();
        this.firstPeriodInfoIcon = new EllaVanLib.Controls.HelpIcon();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        this.SuspendLayout();
        // 
        // button1
        // 
        this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.button1.Location = new System.Drawing.Point(180, 309);
        this.button1.Name = "button1";
        this.button1.Size = new System.Drawing.Size(75, 23);
        this.button1.TabIndex = 9;
        this.button1.Text = EllaVanLib.ResourceEx.STR_BTN_OK;
        this.button1.UseVisualStyleBackColor = true;
        this.button1.Click += new System.EventHandler(this.OkClick);
        // 
        // button2
        // 
        this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.button2.Location = new System.Drawing.Point(259, 309);
        this.button2.Name = "button2";
        this.button2.Size = new System.Drawing.Size(75, 23);
        this.button2.TabIndex = 10;
        this.button2.Text = EllaVanLib.ResourceEx.STR_BTN_CANCEL;
        this.button2.UseVisualStyleBackColor = true;
        this.button2.Click += new System.EventHandler(this.CancelClick);
        // 
        // label5
        // 
        this.label5.Location = new System.Drawing.Point(50, 13);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(283, 35);
        this.label5.TabIndex = 0;
        this.label5.Text = "Set up Active Directory Changes Reporter to start as a task";
        // 
        // pictureBox1
        // 
        this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
        this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
        this.pictureBox1.InitialImage = null;
        this.pictureBox1.Location = new System.Drawing.Point(12, 12);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Size = new System.Drawing.Size(32, 32);
        this.pictureBox1.TabIndex = 31;
        this.pictureBox1.TabStop = false;
        // 
        // checkBoxUseAuth
        // 
        this.checkBoxUseAuth.AutoSize = true;
        this.checkBoxUseAuth.Location = new System.Drawing.Point(12, 89);
        this.checkBoxUseAuth.Name = "checkBoxUseAuth";
        this.checkBoxUseAuth.Size = new System.Drawing.Size(148, 17);
        this.checkBoxUseAuth.TabIndex = 3;
        this.checkBoxUseAuth.Text = "Use alternate credentials";
        this.checkBoxUseAuth.UseVisualStyleBackColor = true;
        this.checkBoxUseAuth.CheckedChanged += new System.EventHandler(this.checkBoxUseAuth_CheckedChanged);
        // 
        // textBoxUserName
        // 
        this.textBoxUserName.Enabled = false;
        this.textBoxUserName.Location = new System.Drawing.Point(95, 112);
        this.textBoxUserName.Name = "textBoxUserName";
        this.textBoxUserName.Size = new System.Drawing.Size(238, 20);
        this.textBoxUserName.TabIndex = 5;
        // 
        // labelUserName
        // 
        this.labelUserName.AutoSize = true;
        this.labelUserName.Location = new System.Drawing.Point(28, 115);
        this.labelUserName.Name = "labelUserName";
        this.labelUserName.Size = new System.Drawing.Size(61, 13);
        this.labelUserName.TabIndex = 4;
        this.labelUserName.Text = "Account (*)";
        // 
        // textBoxPassword
        // 
        this.textBoxPassword.Enabled = false;
        this.textBoxPassword.Location = new System.Drawing.Point(95, 138);
        this.textBoxPassword.Name = "textBoxPassword";
        this.textBoxPassword.Size = new System.Drawing.Size(238, 20);
        this.textBoxPassword.TabIndex = 7;
        this.textBoxPassword.UseSystemPasswordChar = true;
        // 
        // labelPassword
        // 
        this.labelPassword.AutoSize = true;
        this.labelPassword.Location = new System.Drawing.Point(28, 141);
        this.labelPassword.Name = "labelPassword";
        this.labelPassword.Size = new System.Drawing.Size(56, 13);
        this.labelPassword.TabIndex = 6;
        this.labelPassword.Text = "Password";
        // 
        // checkBoxUseSSL
        // 
        this.checkBoxUseSSL.AutoSize = true;
        this.checkBoxUseSSL.Location = new System.Drawing.Point(12, 173);
        this.checkBoxUseSSL.Name = "checkBoxUseSSL";
        this.checkBoxUseSSL.Size = new System.Drawing.Size(288, 17);
        this.checkBoxUseSSL.TabIndex = 8;
        this.checkBoxUseSSL.Text = "ADCR2Console connects to isqlplus.exe using SSL (--) - - - - - - ";
        this.checkBoxUseSSL.UseVisualStyleBackColor = true;
        this.checkBoxUseSSL.CheckedChanged += new System.EventHandler(this.checkBoxUseSSL_CheckedChanged);
        // 
        // checkBoxSSLImplicit
        // 
        this.checkBoxSSLImplicit.AutoSize = true;
        this.checkBoxSSLImplicit.Location = new System.Drawing.Point(31, 196);
        this.checkBoxSSLImplicit.Name = "checkBoxSSLImplicit";
        this.checkBoxSSLImplicit.Size = new System.Drawing.Size(188, 17);
        this.checkBoxSSLImplicit.TabIndex = 32;
        this.checkBoxSSLImplicit.Text = "ADCR2Console connects in LOGON mode";
        this.checkBoxSSLImplicit.UseVisualStyleBackColor = true;
        // 
        // labelTimeOfDay
        // 
        this.labelTimeOfDay.AutoSize = true;
        this.labelTimeOfDay.Location = new System.Drawing.Point(9, 60);
        this.labelTimeOfDay.Name = "labelTimeOfDay";
        this.labelTimeOfDay.Size = new System.Drawing.Size(85, 13);
        this.labelTimeOfDay.TabIndex = 34;
        this.labelTimeOfDay.Text = "Time of task execution:";
        // 
        // TimeOfDayDateTimePicker
        // 
        this.TimeOfDayDateTimePicker.CustomFormat = EllaVanLib.ResourceEx.STR_DELIVERY_TIME_FORMAT;
        this.TimeOfDayDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.TimeOfDayDateTimePicker.Location = new System.Drawing.Point(259, 56);
        this.TimeOfDayDateTimePicker.Name = "TimeOfDayDateTimePicker";
        this.TimeOfDayDateTimePicker.ShowUpDown = true;
        this.TimeOfDayDateTimePicker.Size = new System.Drawing.Size(75, 20);
        this.TimeOfDayDateTimePicker.TabIndex = 114;
        this.TimeOfDayDateTimePicker.ValueChanged += new System.EventHandler(this.TimeOfDayDateTimePicker_ValueChanged);
        // 
        // secondDaySetupValuesChBox
        // 
        this.secondDaySetupValuesChBox.AutoSize = true;
        this.secondDaySetupValuesChBox.Location = new System.Drawing.Point(12, 228);
        this.secondDaySetupValuesChBox.Name = "secondDaySetupValuesChBox";
        this.secondDaySetupValuesChBox.Size = new System.Drawing.Size(283, 17);
        this.secondDaySetupValuesChBox.TabIndex = 115;
        this.secondDaySetupValuesChBox.Text = "Set alternate credentials to report on the first day of month";
        this.secondDaySetupValuesChBox.UseVisualStyleBackColor = true;
        this.secondDaySetupValuesChBox.CheckedChanged += new System.EventHandler(this.secondDaySetupValuesChBox_CheckedChanged);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Enabled = false;
        this.label1.Location = new System.Drawing.Point(28, 254);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(61, 13);
        this.label1.TabIndex = 116;
        this.label1.Text = "Account (*)";
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Enabled = false;
        this.label2.Location = new System.Drawing.Point(28, 280);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(56, 13);
        this.label2.TabIndex = 117;
        this.label2.Text = "Password";
        // 
        // tbSecondPeriodUserName
        // 
        this.tbSecondPeriodUserName.Enabled = false;
        this.tbSecondPeriodUserName.Location = new System.Drawing.Point(95, 251);
        this.tbSecondPeriodUserName.Name = "tbSecondPeriodUserName";
        this.tbSecondPeriodUserName.Size = new System.Drawing.Size(238, 20);
        this.tbSecondPeriodUserName.TabIndex = 118;
        // 
        // tbSecondPeriodPassword
        // 
        this.tbSecondPeriodPassword.Enabled = false;
        this.tbSecondPeriodPassword.Location = new System.Drawing.Point(95, 277);
        this.tbSecondPeriodPassword.Name = "tbSecondPeriodPassword";
        this.tbSecondPeriodPassword.Size = new System.Drawing.Size(238, 20);
        this.tbSecondPeriodPassword.TabIndex = 119;
        this.tbSecondPeriodPassword.UseSystemPasswordChar = true;
        // 
        // imageEncryptionComboInfo
        // 
        this.imageEncryptionComboInfo.Image = ((System.Drawing.Image)(resources.GetObject("imageEncryptionComboInfo.Image")));
        this.imageEncryptionComboInfo.Location = new System.Drawing.Point(225, 197);
        this.imageEncryptionComboInfo.Name = "imageEncryptionComboInfo";
        this.imageEncryptionComboInfo.Size = new System.Drawing.Size(16, 16);
        this.imageEncryptionComboInfo.TabIndex = 33;
        this.imageEncryptionComboInfo.TabStop = false;
        this.imageEncryptionComboInfo.ToolTipText = MessageText.GetSslConnectionTooltip();
        // 
        // firstPeriodInfoIcon
        // 
        this.firstPeriodInfoIcon.Image = ((System.Drawing.Image)(resources.GetObject("firstPeriodInfoIcon.Image")));
        this.firstPeriodInfoIcon.Location = new System.Drawing.Point(301, 229);
        this.firstPeriodInfoIcon.Name = "firstPeriodInfoIcon";
        this.firstPeriodInfoIcon.Size = new System.Drawing.Size(16, 16);
        this.firstPeriodInfoIcon.TabIndex = 120;
        this.firstPeriodInfoIcon.TabStop = false;
        this.firstPeriodInfoIcon.ToolTipText = "Note: The account must have sufficient rights to report on the whole domain.";
        // 
        // TaskSettingsForm
        // 
        this.AcceptButton = this.button1;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.CancelButton = this.button2;
        this.ClientSize = new System.Drawing.Size(346, 344);
        this.Controls.Add(this.firstPeriodInfoIcon);
        this.Controls.Add(this.tbSecondPeriodPassword);
        this.Controls.Add(this.tbSecondPeriodUserName);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.secondDaySetupValuesChBox);
        this.Controls.Add(this.TimeOfDayDateTimePicker);
        this.Controls.Add(this.labelTimeOfDay);
        this.Controls.Add(this.imageEncryptionComboInfo);
        this.Controls.Add(this.checkBoxSSLImplicit);
        this.Controls.Add(this.checkBoxUseSSL);
        this.Controls.Add(this.textBoxPassword);
        this.Controls.Add(this.labelPassword);
        this.Controls.Add(this.textBoxUserName);
        this.Controls.Add(this.labelUserName);
        this.Controls.Add(this.checkBoxUseAuth);
        this.Controls.Add(this.pictureBox1);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.button1);
        this.Controls.Add(this.button2);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormNTaskSchedulerSetup";
        this.ShowInTaskbar = false;
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Setup task";
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

	}

	#endregion

	#region Constructor

	/// <summary>
	/// The options of taskInfo, opened from the configuration dialog owner (told when the options
	/// are limited to the free edition). The free edition's report time is that of a new task.
	/// </summary>
	public TaskSettingsForm( MainForm owner, CTaskInfo taskInfo )
	{
		InitializeComponent();
		m_owner = owner;
		// Takes the reporting time of a freshly built CTaskInfo as minutes past midnight on the
		// base date; for example 90 minutes gives 01:30.
		defaultDateTime = TimeOfDayDateTimePicker.MinDate.AddYears( 100 ).AddMinutes( new CTaskInfo().dReportingTime );
		SetParams( taskInfo );
	}

	#endregion

	#region Common

	public TimeSpan GetReportTime()
	{
		return TimeOfDayDateTimePicker.Value.TimeOfDay;
	}

	public void SetReportTime( TimeSpan time )
	{
		// US English (LCID 1033) gets its own time format; every other culture shares the other
		// one.
		TimeOfDayDateTimePicker.CustomFormat = CultureInfo.CurrentCulture.LCID == 1033 ?
			EllaVanLib.ResourceEx.STR_TIME_TASK_USF_FORMAT :
			EllaVanLib.ResourceEx.STR_TIME_TASK_FORMAT;

		// The date part is a fixed base inside the picker's range; GetReportTime reads back only
		// the time of day.
		TimeOfDayDateTimePicker.Value = TimeOfDayDateTimePicker.MinDate.AddYears( 100 ).Add( time );
	}

	public bool IsUseAuthChecked()
	{
		return this.checkBoxUseAuth.Checked;
	}

	public bool IsUseSslChecked()
	{
		return this.checkBoxUseSSL.Checked;
	}

	public bool IsUseImplicitSslChecked()
	{
		return this.checkBoxSSLImplicit.Checked;
	}

	public string GetUserName()
	{
		return this.textBoxUserName.Text;
	}

	public string GetPassword()
	{
		return this.textBoxPassword.Text;
	}

	public string GetSecondaryUserName()
	{
		return this.tbSecondPeriodUserName.Text;
	}

	public void SetSecondaryUserName( string value )
	{
		this.tbSecondPeriodUserName.Text = value;
	}

	public string GetSecondaryPassword()
	{
		return this.tbSecondPeriodPassword.Text;
	}

	public void SetSecondaryPassword( string value )
	{
		this.tbSecondPeriodPassword.Text = value;
	}

	public bool IsUseSecondaryChecked()
	{
		return this.secondDaySetupValuesChBox.Checked;
	}

	public void SetUseSecondaryChecked( bool value )
	{
		this.secondDaySetupValuesChBox.Checked = value;
	}

	public void SetUseSecondaryEnabled( bool value )
	{
		this.secondDaySetupValuesChBox.Enabled = value;
	}
	#endregion

	#region Private

	private void SetParams( CTaskInfo taskInfo )
	{
		this.imageEncryptionComboInfo.ToolTipText = EllaVanLib.ResourceEx.STR_SSL_CONNECTION_MODE_USING_TOOLTIP;
		this.firstPeriodInfoIcon.ToolTipText = MessageText.GetDomainRightsRequirement();

		m_taskInfo = taskInfo;
		// Setting Checked raises checkBoxUseAuth_CheckedChanged only if the value changes, so
		// EnableAlternativeAccount is also called at the end to bring the fields in line either
		// way.
		this.checkBoxUseAuth.Checked = m_taskInfo.bUseAuth;
		this.textBoxUserName.Text = m_taskInfo.strUserName;
		this.textBoxPassword.Text = m_taskInfo.strUserPassword;
		// In the free edition a stored true raises checkBoxUseSSL_CheckedChanged, which clears the
		// box again, shows the limitation message and disables the schedule controls.
		this.checkBoxUseSSL.Checked = m_taskInfo.bUseSSL;
		this.checkBoxSSLImplicit.Enabled = m_taskInfo.bUseSSL;
		this.checkBoxSSLImplicit.Checked = m_taskInfo.bUseSSLImplicit;
		// The stored value is minutes past midnight, truncated to whole minutes by the int cast;
		// the free edition uses the default time instead, which the picker's ValueChanged check
		// then finds equal.
		SetReportTime( Program.IsFullVersion ? 
			new TimeSpan( 0, (int)m_taskInfo.dReportingTime, 0 ) :
			defaultDateTime.TimeOfDay );

		this.pictureBox1.Image = MessageText.GetProductLogo().ToBitmap();

		EnableAlternativeAccount( checkBoxUseAuth.Checked );
	}

	private void CancelClick( object sender, System.EventArgs e )
	{
		this.Close();
	}

	private void OkClick( object sender, System.EventArgs e )
	{
		if( !VerifyFields() )
		{
			return;
		}
		m_taskInfo.bUseAuth = this.checkBoxUseAuth.Checked;
		// When alternate credentials are off, the previously stored name and password stay as they
		// were.
		if( m_taskInfo.bUseAuth )
		{
			m_taskInfo.strUserName = this.textBoxUserName.Text;
			m_taskInfo.strUserPassword = this.textBoxPassword.Text;
		}
		m_taskInfo.bUseSSL = checkBoxUseSSL.Checked;
		m_taskInfo.bUseSSLImplicit = checkBoxSSLImplicit.Checked;
		// The report time goes into m_taskInfo as total minutes only here, so Cancel keeps the
		// stored time and Enter on the picker takes the time shown.
		m_taskInfo.dReportingTime = this.GetReportTime().TotalMinutes;
		this.Close();
	}

	private bool VerifyFields()
	{
		// The loop runs once and only gives each check a break exit: the first failing check shows
		// its message, focuses its field and leaves formIsCorrect false.
		bool formIsCorrect = false;
		while( true )
		{
			if( this.checkBoxUseAuth.Checked && this.textBoxUserName.Text.Length == 0 )
			{
				ShowErrorMessage( MessageText.GetNoUserMessage() );
				textBoxUserName.Focus();
				break;
			}

			if( this.checkBoxUseAuth.Checked && this.textBoxPassword.Text.Length == 0 )
			{
				ShowErrorMessage( MessageText.GetNoPasswordMessage() );
				textBoxPassword.Focus();
				break;
			}

			// Secondary credentials are checked only when their checkbox is ticked.
			if( !this.secondDaySetupValuesChBox.Checked )
			{
				formIsCorrect = true;
				break;
			}
			
			if( this.tbSecondPeriodUserName.Text.Length == 0 )
			{
				ShowErrorMessage( MessageText.GetSecondaryUserNameWarning() );
				this.tbSecondPeriodUserName.Focus();
				break;
			}
			if( this.tbSecondPeriodPassword.Text.Length == 0 )
			{
				ShowErrorMessage( MessageText.GetSecondaryPasswordWarning() );
				this.tbSecondPeriodPassword.Focus();
				break;
			}
			
			formIsCorrect = true;
			break;
		}
		return formIsCorrect;
	}

	private void ShowErrorMessage( string text )
	{
		MessageBox.Show( text, MessageText.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error );
	}

	private void checkBoxUseAuth_CheckedChanged( object sender, EventArgs e )
	{
		EnableAlternativeAccount( this.checkBoxUseAuth.Checked );
	}
	
	private void checkBoxUseSSL_CheckedChanged( object sender, EventArgs e )
	{
		// In the full edition the implicit option is usable only while SSL is on. In the free
		// edition, clearing Checked re-enters this handler with Checked false, which matches
		// neither branch, so it does not loop.
		if( Program.IsFullVersion )
		{
			this.checkBoxSSLImplicit.Enabled = this.checkBoxUseSSL.Checked;
		}
		else if( this.checkBoxUseSSL.Checked )
		{
			this.checkBoxUseSSL.Checked = false;
			MessageBox.Show( MessageText.GetTrialLimitationMessage(), MessageText.GetTrialLimitationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			SetScheduleEnabled( false );
		}
	}

	private void TimeOfDayDateTimePicker_ValueChanged( object sender, EventArgs e )
	{
		// Resetting Value raises ValueChanged again, but the time then matches defaultDateTime, so
		// this branch does not run a second time.
		if( !Program.IsFullVersion && ( this.TimeOfDayDateTimePicker.Value.TimeOfDay != defaultDateTime.TimeOfDay ) )
		{
			this.TimeOfDayDateTimePicker.Value = defaultDateTime;
			this.SetScheduleEnabled( false );
			MessageBox.Show( MessageText.GetTrialLimitationMessage(), MessageText.GetTrialLimitationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
		}
	}

	public void SetSecondaryEnabled( bool enable )
	{
		this.label1.Enabled = enable;
		this.label2.Enabled = enable;
		this.tbSecondPeriodUserName.Enabled = enable;
		this.tbSecondPeriodPassword.Enabled = enable;
	}

	public void SetScheduleEnabled( bool enable )
	{
		// The owner is told to disable its history options on every call, whatever the value of
		// enable.
		if( m_owner != null )
			m_owner.DisableHistoryOptions();

		this.labelTimeOfDay.Enabled = enable;
		this.TimeOfDayDateTimePicker.Enabled = enable;
		this.checkBoxUseSSL.Enabled = enable;
		this.checkBoxSSLImplicit.Enabled = enable;
	}

	private void EnableAlternativeAccount( bool enable )
	{
		textBoxUserName.Enabled = enable;
		textBoxPassword.Enabled = enable;
		labelUserName.Enabled = enable;
		labelPassword.Enabled = enable;
	}

	private void secondDaySetupValuesChBox_CheckedChanged( object sender, EventArgs e )
	{
		// The secondary fields only change their Enabled state here, so their text is kept while
		// they are disabled.
		SetSecondaryEnabled( this.secondDaySetupValuesChBox.Checked );
	}
	#endregion
}
