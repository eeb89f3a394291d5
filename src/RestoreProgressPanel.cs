/*
 * Runs the restore wizard page that builds the list of changes to restore on a background thread
 * while a one-second timer checks whether the thread has ended. On entering the page, the chosen
 * restore source picks the work. It either compares the from snapshot with a fresh or stored to
 * snapshot, or queries deleted objects for the wizard's time range. Both paths sort the changes,
 * run the naming and synchronization mapping, and set fListBuilt only on success. Leaving the page
 * hands the built list to the wizard.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.ComponentModel;

using EllaVanLib;
using EllaVanLib.DataBase.AD;
using ADCRLib;
using ADCRLib.Filter;
using System.Diagnostics;
using System.Windows.Forms;

/// <summary>
/// Represents the wizard page where progress bar
/// is displayed and restore is being performed
/// </summary>
public sealed class RestoreProgressPanel: BaseForm
{
    private System.Windows.Forms.Label labelWizardWelcome;
    private System.Windows.Forms.ProgressBar m_ProgressBar;
    private System.Windows.Forms.Label label_Timer;
	/// <summary>
	/// Written by the worker thread and read when the page is left. It starts empty, so leaving
	/// before any build hands over an empty list.
	/// </summary>
	private System.Collections.ArrayList m_arrChanges = new System.Collections.ArrayList();
	/// <summary>
	/// Timer for updating progress time
	/// </summary>
	private System.Threading.Timer timerProgress = null;
	private System.Threading.Thread thread = null;
	/// <summary>
	/// The worker sets this as its last step. The timer callback reads it only once the thread is
	/// no longer alive.
	/// </summary>
	private bool fListBuilt = false;
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	public RestoreProgressPanel()
	{
		timerProgress = null;
		// This call is required by the Windows.Forms Designer.
        InitializeComponent();
	}

    /// <summary>
    /// Runs the builder's restore-wizard value mapping on every detail of every change element.
    /// Only the snapshot path calls it.
    /// </summary>
    private void MapPropertyValuesForAll(ADChangeBuilder adcb, ADChanges changes)
    {
        foreach (ADChangeElem cm in changes.changes)
        {
            foreach (ADChangeDetails change in cm.arrDetails)
            {
                adcb.MapPropertyValuesForRestoreWizard(change);
            }
        }
    }

	/// <summary>
	/// Invoked every time the timer ticks.
	/// </summary>
	/// <param name="stateInfo"></param>
	private void InvokeProgress(object stateInfo)
	{
		// System.Threading.Timer calls back on a pool thread, so the call is sent through Invoke
		// and the else branch runs on the UI thread.
		if (m_ProgressBar.InvokeRequired)
		{
			StatusUpdateHandler handler = new StatusUpdateHandler(InvokeProgress);
			Object[] args = {stateInfo};
			this.Invoke(handler, args);
		}
		else 
		{
			// While the worker is alive, each tick does nothing. The first tick after it ends
			// disposes the timer to stop further ticks.
			if (this.thread.IsAlive)
				return;
			timerProgress.Dispose();
			
			// On success the bar shows full and the done texts appear. With skipConfirmation only
			// Next is applied. Otherwise Back and Next are shown and the close button is disabled.
			if (this.fListBuilt)
			{
				m_ProgressBar.Style = ProgressBarStyle.Blocks;
				m_ProgressBar.Value = 100;
				this.labelWizardWelcome.Text = AppInfo.GetRestoreDoneText();
				this.label_Timer.Text = AppInfo.GetRestoreDoneDetailsText();

				if (false == WizardForm.skipConfirmation)
				{
					SetButtons(ButtonFlags.BackNext);
					GetWizard().DisableCloseButton();
				}
				else
				{
                    GetWizard().ApplyButtonFlags(ButtonFlags.Next);
				}
			}
			else
			{
				// On failure the wizard is marked as having no changes and is sent back to its
				// start page.
				GetWizard().SetHasChanges(false);
				GetWizard().NavigateToTarget(NavigationTarget.Start);
			}
		}
	}

	/// <summary>
	/// Occures when this wizard page becomes visible
	/// </summary>
	private void RestoreRunning_Entered(object sender, CancelEventArgs e)
	{
		Trace.TraceInformation("20170122--RestoreRunning_Entered");

		if (WizardForm.skipConfirmation)
		{
			GetWizard().Visible = true;
		}

		label_Timer.Text = MessageText.GetElapsedTimeText();
		m_ProgressBar.Value = 0;
		m_ProgressBar.Style = ProgressBarStyle.Marquee;

		// All buttons are off while the worker runs; only the close button stays enabled.
		SetButtons(ButtonFlags.None);
		GetWizard().EnableCloseButton();
		// The first tick comes at once (due time 0) and then one every 1000 ms until the callback
		// disposes the timer.
		timerProgress = new System.Threading.Timer(new TimerCallback(InvokeProgress), null, 0, 1000);

		this.labelWizardWelcome.Text = AppInfo.GetRestoreProgressText();
		// Only the two listed sources create a thread; any other restore source leaves the field
		// null and the Start call below throws.
		switch (GetWizard().GetRestoreSource())
		{
			case RestoreSource.RestoreFromSnapshots:
				this.thread = new Thread( 
					new ThreadStart(
						delegate 
						{
							ADDUMPLib.IADDumper dumper;

                            EllaVanLib.CEventLog.GetInstance().LogEvent("ADCR Restore", MessageText.GetRestoreStartedText());

							string strDataFile = string.Empty;
							string strSaveTo = string.Empty;
							string strDomainDnsName = string.Empty;
							string strDomainDN = string.Empty;

							try
							{
								// Files alone are used only for a period that does not run up to now
								// and has its to snapshot; any other takes a fresh snapshot from
								// the domain controller first.
								bool fAccessFilesOnly = !GetWizard().GetIsUpToNow() && !GetWizard().GetIsToSnapshotMissing();

								if (!fAccessFilesOnly)
								{
									AD_Utils.GetDomainParameters(GetWizard().GetTaskInfo().strDomainName, ref strDomainDnsName, ref strDomainDN);
									dumper = ADSnapshot.CreateADDumper();
									// The fresh snapshot goes to the temp folder under a name
									// derived from the domain DNS name. strSaveTo is that name
									// plus a string-table suffix.
									strDataFile = ADSnapshot.GetDataFileName(System.IO.Path.GetTempPath(), strDomainDnsName);
									strSaveTo = strDataFile + StringTable.GetString(638472590);

									System.Diagnostics.Trace.TraceInformation("Save temp snapshot to '{0}' for domain '{1}'.", strDataFile, strDomainDnsName);
									dumper.SaveADDump( strDomainDN, strDataFile, strSaveTo );
									System.Diagnostics.Trace.TraceInformation("DONE saved temp snapshot to '{0}' for domain '{1}'.", strDataFile, strDomainDnsName);
								}
								else
								{
									strDataFile = GetWizard().GetToSnapshotPath();
								}

								ADChangeBuilder adcb = new ADChangeBuilder(GetWizard().GetTaskInfo());
                                adcb.isRestoreWizard = true;

								ADChanges changes = null;
                                adcb.PropertiesFilter = new DatabaseModifiedPropertiesFilter();
                                // The properties filter is set before Compare2 diffs the from
                                // snapshot against the chosen to data file.
                                changes = adcb.Compare2(GetWizard().GetFromSnapshotPath(), strDataFile);

                                // m_arrChanges now refers to the same list as changes.changes, so
                                // sorting it orders the list that the later steps receive.
                                m_arrChanges = changes.changes;
                                ADChangeCompare cmp = new ADChangeCompare();
                                m_arrChanges.Sort(cmp);

                                adcb.ProcessPropNames(changes);

                                ADChangeProcessor.ExpandMultiValueDetails(changes.changes);

                                MapPropertyValuesForAll(adcb, changes);

								// The mapping steps have their own catch. A failure here is only
								// traced, and the sorted list from above is kept, with fListBuilt
								// still set to true.
								try
								{
                                    ADChanges adcSynchTemp = new ADChanges();

                                    // Elements selected by the fixed id string are taken out and
                                    // their omitted details marked deleted. The rest are cloned
                                    // and applied for the domain, then the taken elements are
                                    // moved back in before the list is sorted again.
                                    adcSynchTemp = ChangeListUtil.ExtractByObjectType("temp_dummy_id", changes);
                                    adcSynchTemp = ChangeListUtil.MarkOmittedDetailsDeleted(adcSynchTemp);

                                    changes = ChangeListUtil.CloneChangesAndApply(changes, GetWizard().GetTaskInfo().strDomainName, true);
                                    changes = ChangeListUtil.MoveChanges(adcSynchTemp, changes, true);

                                    m_arrChanges = changes.changes;
                                    m_arrChanges.Sort(cmp);
								}
								catch (Exception ex)
								{
									System.Diagnostics.Trace.TraceError("Exception during mapping: '{0}'.", ex.ToString());
								}
							}
							catch (Exception ex)
							{
								// Any other failure shows a message box from the worker thread,
								// adds the error to the summary, logs the finish and leaves
								// fListBuilt false. That sends the timer callback back to the
								// start page.
								MessageBox.Show(MessageText.GetRestoreErrorText() + ex.Message, MessageText.GetErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
								GetWizard().GetSummaryLines().Add(MessageText.GetRestoreErrorText() + ex.Message);
								EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.GetString(638476015), MessageText.GetRestoreFinishedText());
								fListBuilt = false;
								return;
							}

							EllaVanLib.CEventLog.GetInstance().LogEvent("ADCR Restore", MessageText.GetRestoreFinishedText());
							fListBuilt = true;
						}
						)
					);
				break;
			case RestoreSource.RestoreFromTombstone:
				this.thread = new Thread( 
					new ThreadStart(
						delegate 
						{
                            EllaVanLib.CEventLog.GetInstance().LogEvent("ADCR Restore", MessageText.GetRestoreStartedText());

							try
							{
								ADChangeBuilder adcb = new ADChangeBuilder(GetWizard().GetTaskInfo());
								ADChanges changes = new ADChanges();
								ChangeHistoryQuery deleted = new ChangeHistoryQuery(GetWizard().GetTaskInfo().strDomainName);
								// Here the list comes from deleted objects in the wizard's from-to
								// time range. It is copied into a fresh ADChanges so the same
								// naming and mapping steps can run. MapPropertyValuesForAll is not
								// called on this path.
								m_arrChanges = deleted.GetDeletedObjectChanges(GetWizard().GetFromTime(), GetWizard().GetToTime());
								((ArrayList)changes.changes).AddRange(m_arrChanges);

                                ADChangeCompare cmp = new ADChangeCompare();
                                m_arrChanges.Sort(cmp);
                                adcb.ProcessPropNames(changes);

								try
								{
                                    ADChanges adcSynchTemp = new ADChanges();

                                    adcSynchTemp = ChangeListUtil.ExtractByObjectType("temp_dummy_id", changes);
                                    adcSynchTemp = ChangeListUtil.MarkOmittedDetailsDeleted(adcSynchTemp);

                                    changes = ChangeListUtil.CloneChangesAndApply(changes, GetWizard().GetTaskInfo().strDomainName, true);
                                    changes = ChangeListUtil.MoveChanges(adcSynchTemp, changes, true);

                                    m_arrChanges = changes.changes;
                                    m_arrChanges.Sort(cmp);
								}
								catch (Exception ex)
								{
									System.Diagnostics.Trace.TraceError("Exception during mapping: '{0}'.", ex.ToString());
								}
							}
							catch (Exception ex)
							{
								MessageBox.Show(MessageText.GetRestoreErrorText() + ex.Message, MessageText.GetErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
								GetWizard().GetSummaryLines().Add(MessageText.GetRestoreErrorText() + ex.Message);
								EllaVanLib.CEventLog.GetInstance().LogEvent(StringTable.GetString(638476015), MessageText.GetRestoreFinishedText());
								fListBuilt = false;
								return;
							}

							EllaVanLib.CEventLog.GetInstance().LogEvent("ADCR Restore", MessageText.GetRestoreFinishedText());
							fListBuilt = true;
						}
						)
					);
				break;
		}
		this.thread.Start();
	}

	private void RestoreRunning_Leaving(object sender, MessageCancelEventArgs e)
	{
		SetButtons(ButtonFlags.None);
		// Runs as the page is left: buttons are turned off and the current list, possibly empty,
		// is passed to the wizard.
		GetWizard().SetChangeList(m_arrChanges);
	}

	protected override void Dispose( bool disposing )
	{
		// Disposes only the designer components, then calls the base form's Dispose.
		if( disposing && components != null )
		{
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	void InitializeComponent()
	{
        this.labelWizardWelcome = new System.Windows.Forms.Label();
        this.m_ProgressBar = new System.Windows.Forms.ProgressBar();
        this.label_Timer = new System.Windows.Forms.Label();
        this.SuspendLayout();
        this.labelWizardWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
        this.labelWizardWelcome.Location = new System.Drawing.Point(170, 12);
        this.labelWizardWelcome.Name = "labelWizardWelcome";
        this.labelWizardWelcome.Size = new System.Drawing.Size(287, 48);
        this.labelWizardWelcome.TabIndex = 36;
        this.labelWizardWelcome.Text = AppInfo.GetRestoreProgressText();
        this.m_ProgressBar.Location = new System.Drawing.Point(174, 133);
        this.m_ProgressBar.Name = "m_ProgressBar";
        this.m_ProgressBar.Size = new System.Drawing.Size(271, 23);
        this.m_ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
        this.m_ProgressBar.TabIndex = 37;
        this.label_Timer.Location = new System.Drawing.Point(171, 100);
        this.label_Timer.Name = "label_Timer";
        this.label_Timer.Size = new System.Drawing.Size(274, 30);
        this.label_Timer.TabIndex = 38;
        this.label_Timer.Text = "Elapsed time: 00:00:00";
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.Controls.Add(this.label_Timer);
        this.Controls.Add(this.m_ProgressBar);
        this.Controls.Add(this.labelWizardWelcome);
        this.Name = "RestoreRunning";
        this.Size = new System.Drawing.Size(497, 314);
        Leaving += new NotificationHandler(this.RestoreRunning_Leaving);
        Entered += new System.ComponentModel.CancelEventHandler(this.RestoreRunning_Entered);
        this.ResumeLayout(false);
    }
	#endregion

	/// <summary>
	/// The signature matches InvokeProgress, so the callback can be sent to the UI thread through
	/// Control.Invoke.
	/// </summary>
	private delegate void StatusUpdateHandler(object state);
}
