/*
 * Mails change reports and subscription messages for a domain. SendReports forwards to
 * SendReportsMail, which always sends the AD report mail and then, when the task info enables
 * them, an Exchange mail and a GP mail. For each mail it rebuilds the attachment list, picks a
 * custom or default subject and calls SendReportMail. SendReportMail sends one message per
 * recipient through SendMail, which hands it to ADCRLib.MessageMailer, and records each failure in
 * the shared LastError field. The three subscription methods each fill SubscriptionMailParameters
 * for one provider and pass them to SubscriptionUtils.SendSubscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Diagnostics;
using System.Windows.Forms;
using ADCRLib;
using EllaVanLib;
using SI = sessioninterfaces;
using EllaVan.ChangeReporterProviderLib;

/// <summary>
/// Sends change-audit reports by mail and subscription reports. LastError keeps the message of the
/// last failed send, and each mail's send to its recipients clears it first.
/// </summary>
sealed class ReportWriter
{
    /// <summary>
    /// Cleared at the start of each SendReportMail call and overwritten by each failed recipient.
    /// After SendReportsMail it therefore holds only the last failure of the last mail sent, or
    /// stays empty if that mail had none.
    /// </summary>
    public string    LastError = String.Empty;

    public ReportWriter()
    {
    }

    /// <summary>
    /// Sends with only the AD body and attachment; the GP and Exchange bodies and attachment paths
    /// are empty. If bCollectExchange or bCollectGP is set, those mails get the fallback body built
    /// from the matching error text.
    /// </summary>
    public bool SendReports(ADCRLib.CTaskInfo  taskInfo,
                            string unusedText,
                            string body,
                            string attachmentPath)
    {
        return this.SendReportsMail(taskInfo,
                                    String.Empty,
                                    unusedText,
                                    body,
                                    attachmentPath,
                                    String.Empty,
                                    String.Empty,
                                    String.Empty,
                                    String.Empty);
    }

    public bool SendReportsMail(ADCRLib.CTaskInfo  taskInfo,
                                string unusedFirst,
                                string unusedSecond,
                                string adBody,
                                string attachmentPath,
                                string gpAttachmentPath,
                                string exchangeAttachmentPath,
                                string gpBody,
                                string exchangeBody)
    {
        bool    customSubject = false;
        // When this returns true, the custom subject texts are used for all three mails; otherwise
        // the default texts are used.
        customSubject = ADCRLib.MessageMailer.CheckReportSubjectRegistrySettings();

        List<string>    attachments = new List<string>();

        #region ADCR2
        System.Diagnostics.Trace.TraceInformation(StringTable.bzt(638472935));
        #endregion

        // Each mail rebuilds the list from scratch. The AD attachment goes on every mail, and
        // Exchange and GP add their own file after it.
        attachments.Clear();
        if (! String.IsNullOrEmpty(attachmentPath))
            attachments.Add(attachmentPath);

        string    subject;
        if (customSubject)
            subject = MessageText.bix();
        else
            subject = MessageText.bja();
        // The subject ends with a separator string and the domain name, and the same pattern is
        // used for all three mails.
        subject = subject + StringTable.bzt(638472874) + taskInfo.strDomainName;
        // The AD mail is always sent, to lstAdminAddrs, with strError feeding the fallback body if
        // adBody is empty. The footer is the MessageText template filled with the resolved host
        // and domain.
        this.SendReportMail(adBody, attachments, taskInfo.lstAdminAddrs, taskInfo.strError, taskInfo, subject, String.Format(MessageText.bia(),
                                                                                     ChangeReportGenerator.ResolveHostAndDomain()));

#region ADCR2
        Trace.TraceInformation(StringTable.bzt(638472892));

#endregion
        // Exchange mail: recipients come from lstExchangeAdminAddrs, and its fallback body uses
        // strErrorEcr.
        if (taskInfo.bCollectExchange)
        {
#region ADCR2
            Trace.TraceInformation(StringTable.bzt(638472808));
#endregion
            attachments.Clear();
            if (! String.IsNullOrEmpty(attachmentPath))
                attachments.Add(attachmentPath);

            if (! String.IsNullOrEmpty(exchangeAttachmentPath))
                attachments.Add(exchangeAttachmentPath);

            if (customSubject)
                subject = MessageText.biy();
            else
                subject = MessageText.bjb();
            subject = subject + StringTable.bzt(638472874) + taskInfo.strDomainName;
            this.SendReportMail(exchangeBody, attachments, taskInfo.lstExchangeAdminAddrs, taskInfo.strErrorEcr, taskInfo, subject, String.Format(MessageText.bhz(), ChangeReportGenerator.ResolveHostAndDomain()));
#region ADCR2
            Trace.TraceInformation(StringTable.bzt(638472744));
#endregion
        }

        if (taskInfo.bCollectGP)
        {
#region ADCR2
            Trace.TraceInformation(StringTable.bzt(638472721));
            Trace.TraceInformation(StringTable.bzt(638473180));
#endregion
            attachments.Clear();
            if (! String.IsNullOrEmpty(attachmentPath))
                attachments.Add(attachmentPath);

            // The GP file is attached only when GPSnapshot.EnableGPO() is true and the path is
            // non-empty. Otherwise the GP mail carries only the AD attachment.
            if (GPSnapshot.EnableGPO() && null != gpAttachmentPath && gpAttachmentPath.Length > 0)
                attachments.Add(gpAttachmentPath);

            if (customSubject)
                subject = MessageText.biz();
            else
                subject = MessageText.bjc();
            subject = subject + StringTable.bzt(638472874) + taskInfo.strDomainName;
            this.SendReportMail(gpBody, attachments, taskInfo.lstPolicyAdminAddrs, taskInfo.strErrorGP, taskInfo, subject, String.Format(MessageText.big(), ChangeReportGenerator.ResolveHostAndDomain()));
#region ADCR2
            Trace.TraceInformation(StringTable.bzt(638473129));
#endregion
        }
        // Returns true once the enabled mails have been attempted. Per-recipient failures show
        // through LastError, the trace and the event log.
        return true;
    }

    /// <summary>
    /// Sends a separate message to each recipient, so a failure for one address does not stop the
    /// rest. Returns false if any recipient failed, and true otherwise, including when the list is
    /// empty or holds only empty entries.
    /// </summary>
    private bool SendReportMail(string          body,
                                List<string>    attachments,
                                ArrayList       recipients,
                                string          errorText,
                                ADCRLib.CTaskInfo  taskInfo,
                                string          subject,
                                string          footer)
    {
        MailMessage    message;
        int    i;
        bool    success = true;

        this.LastError = String.Empty;
        foreach (string recipient in recipients)
        {
            if (String.IsNullOrEmpty(recipient))
                continue;

            message = new MailMessage();
            message.Subject = subject;
            message.IsBodyHtml = true;
            // An empty body is replaced by a notice built from the domain name, errorText and the
            // footer. A non-empty body is sent as is, without the footer.
            if (body.Length <= 0)
            {
                message.Body = MessageText.bku();
                message.Body = message.Body + String.Format(MessageText.bih(),
                                                            taskInfo.strDomainName,
                                                            errorText) + StringTable.bzt(638473104) + footer;
                message.Body += MessageText.bkt();
            }
            else
            {
                message.Body = body;
            }

            for (i = 0; i < attachments.Count; i++)
            {
                // Paths that don't exist are skipped without any message, so a mail can go out
                // with fewer attachments than listed.
                if (File.Exists(attachments[i]))
                {
                    // Each message gets its own Attachment objects, which are released in the
                    // finally block together with that message.
                    Attachment  attachment = new Attachment(attachments[ i]);
                    message.Attachments.Add(attachment);
                }
            }

            message.To.Clear();
            try
            {
                // Adding the address inside the try means a malformed address fails only that
                // recipient; the error is reported through the general catch.
                message.To.Add(recipient);
                Trace.TraceInformation(String.Format(StringTable.bzt(638473067), recipient));
                SendMail(taskInfo, message);
                Trace.TraceInformation(String.Format(StringTable.bzt(638473032), recipient));
            }
            catch (COMException comException)
            {
                success = false;
                this.LastError = comException.Message + (null != comException.InnerException ? comException.InnerException.Message : String.Empty);
                String warning = String.Format(MessageText.bmm(), recipient, this.LastError);
                Trace.TraceWarning(warning + Environment.NewLine + comException.ToString());
                CEventLog.GetInstance().LogEvent(StringTable.bzt(638473041), warning);
            }
            catch (Exception exception)
            {
                success = false;
                this.LastError = exception.Message + (null != exception.InnerException ? exception.InnerException.Message : String.Empty);
                String warning = String.Format(MessageText.bmm(), recipient, this.LastError);
                Trace.TraceWarning(warning + Environment.NewLine + exception.ToString());
                CEventLog.GetInstance().LogEvent(StringTable.bzt(638473041), warning);
            }
            finally
            {
                // Mono's MailMessage.Dispose leaves the attachments' files open, so they go first.
                message.Attachments.Dispose();
                message.Dispose();
            }
        }
        return success;
    }

   private void SendMail(ADCRLib.CTaskInfo          taskInfo,
                         System.Net.Mail.MailMessage  message)
    {
        ADCRLib.MessageMailer   mailer = new ADCRLib.MessageMailer();
        mailer.SendMail(taskInfo, message);
    }

    /// <summary>
    /// Builds subscription mail parameters for the AD provider and sends them with the task's SMTP
    /// settings; the per-recipient results come back in results.
    /// </summary>
    public void SendAdSubscription(ADCRLib.CTaskInfo  taskInfo, out string[]  results)
    {
        SI.SubscriptionMailParameters    parameters = new SI.SubscriptionMailParameters();
        parameters.Provider = SI.eSessionProvider.spAdcr;
        parameters.ManagedObjectName = taskInfo.strDomainName;
        bool    customSubject = false;

        // A failing registry check is swallowed and leaves customSubject false, so the product
        // name falls back to Program.DirectoryProductName.
        try
        {
            customSubject = ADCRLib.MessageMailer.CheckReportSubjectRegistrySettings();
        }
        catch
        {
        }
        parameters.ProductName = customSubject ? MessageText.bji() : Program.DirectoryProductName;
        // Unlike the Exchange and GP versions, the license warning is used here without
        // String.Format filling in the host and domain.
        parameters.Header = ChangeReportGenerator.GetLicenseWarningHtml(Program.License);
        parameters.Footer = String.Format(MessageText.bia(), ChangeReportGenerator.ResolveHostAndDomain());
        // If the SMTP user already contains the separator string, it is used as the sender
        // unchanged. Otherwise the separator and the domain name are appended to it.
        parameters.Sender = taskInfo.strSmtpUser.Contains(StringTable.bzt(638472982)) ? taskInfo.strSmtpUser : taskInfo.strSmtpUser + StringTable.bzt(638472982) +
                                                                                      taskInfo.strDomainName;
        // The subscription file path is found from the encoded domain name together with the
        // provider.
        parameters.SubscriptionFilePath = SI.Shared_Methods.GetProviderSubscriptionFilePath(SI.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName), SI.eSessionProvider.spAdcr);
        SubscriptionUtils.SendSubscription(taskInfo.GetSMTPSettings(), parameters, out results);
    }

    /// <summary>
    /// Same steps as SendAdSubscription, but with the Exchange provider and
    /// Program.MailServerProductName, and without a custom-subject check.
    /// </summary>
    public void SendExchangeSubscription(CTaskInfo  taskInfo, out string[]  results)
    {
        SI.SubscriptionMailParameters    parameters = new SI.SubscriptionMailParameters();
        parameters.Provider = SI.eSessionProvider.spECR;
        parameters.ManagedObjectName = taskInfo.strDomainName;
        parameters.ProductName = Program.MailServerProductName;
        parameters.Header = String.Format(ChangeReportGenerator.GetLicenseWarningHtml(Program.License),
                                          ChangeReportGenerator.ResolveHostAndDomain());
        parameters.Footer = String.Format(MessageText.bia(), ChangeReportGenerator.ResolveHostAndDomain());
        parameters.Sender = taskInfo.strSmtpUser.Contains(StringTable.bzt(638472982)) ? taskInfo.strSmtpUser : taskInfo.strSmtpUser + StringTable.bzt(638472982) +
                                                                                      taskInfo.strDomainName;
        parameters.SubscriptionFilePath = SI.Shared_Methods.GetProviderSubscriptionFilePath(SI.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName), SI.eSessionProvider.spECR);
        SubscriptionUtils.SendSubscription(taskInfo.GetSMTPSettings(), parameters, out results);
    }

    /// <summary>
    /// Same steps again for the GP provider, with Program.GroupPolicyProductName as the product
    /// name.
    /// </summary>
    public void SendGpSubscription(CTaskInfo  taskInfo, out string[]  results)
    {
        SI.SubscriptionMailParameters    parameters = new SI.SubscriptionMailParameters();
        parameters.Provider = SI.eSessionProvider.spGpcr;
        parameters.ManagedObjectName = taskInfo.strDomainName;
        parameters.ProductName = Program.GroupPolicyProductName;
        parameters.Header = String.Format(ChangeReportGenerator.GetLicenseWarningHtml(Program.License),
                                          ChangeReportGenerator.ResolveHostAndDomain());
        parameters.Footer = String.Format(MessageText.bia(), ChangeReportGenerator.ResolveHostAndDomain());
        parameters.Sender = taskInfo.strSmtpUser.Contains(StringTable.bzt(638472982)) ? taskInfo.strSmtpUser : taskInfo.strSmtpUser + StringTable.bzt(638472982) +
                                                                                      taskInfo.strDomainName;
        parameters.SubscriptionFilePath = SI.Shared_Methods.GetProviderSubscriptionFilePath(SI.Shared_Methods.ConvertNormalToEncodedManObjName(taskInfo.strDomainName), SI.eSessionProvider.spGpcr);
        SubscriptionUtils.SendSubscription(taskInfo.GetSMTPSettings(), parameters, out results);

    }
}
