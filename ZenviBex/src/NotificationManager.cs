/*
 * Turns job outcomes (a printed or saved document, several kinds of print failure, a rejected
 * service password) into status reports and sends each one down a single channel chosen from the
 * flags on the shared SafeDataManager. When Dropbox or Box is in use and a destination is given, a
 * framed entry is appended to a log file in that destination folder, and with Box the log path is
 * then passed to a registered callback. Otherwise mobile print jobs are reported through a status
 * callback keyed by a GUID, and every remaining case is emailed through an SMTP client built from
 * the first known server settings for the account's domain. Message text comes from string
 * resources, filled in with the file name and, for some reports, the default printer's name;
 * success reports may also append one line per save location taken from optional job settings.
 * Both callbacks are set after construction and may stay unset, in which case the Box log
 * hand-off, or the whole mobile print report, is skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;

using EmailAccountDataNamespace;
using MobilePrintAPI;
using SMTPClient;
using Utilities;
using System.Drawing.Printing;

namespace ZenviBex
{
    /// <summary>
    /// Each public Send method repeats the same three-way routing (log file, mobile print callback,
    /// email) and differs only in its resource strings, its format arguments, the mobile print
    /// status and reason it reports, and whether copied-to lines are added.
    /// </summary>
    class NotificationManager
    {
        /// <summary>
        /// Supplies the routing flags (UseDropBox, UseBoxNet, UseMobilePrint) and the email domain,
        /// address and password used by the SMTP branch; it is read on every call, so flag changes
        /// take effect on the next report.
        /// </summary>
        private SafeDataManager m_oDataManager;
        /// <summary>
        /// Optional; when null, mobile print reports are not sent at all, because the email branch
        /// is reached only when mobile print is off or the destination is null.
        /// </summary>
        private MobilePrintManager.MobilePrintUpdateStatusDelegateMethod m_MobilePrintUpdateStatusCallback;
        /// <summary>
        /// Optional; when null, the Box history step after writing the log is skipped, but the log
        /// entry itself is still written.
        /// </summary>
        private BoxNetManager.BoxUpdateHistoryLogDelegateMethod m_BoxNetUpdateHistoryLogCallback;
        private StringResourceLoader.StringLoader m_oStringLoader;
        /// <summary>
        /// Platform newline used between log entry lines and before each copied-to line, so log and
        /// email text match the host's line ending.
        /// </summary>
        private string m_sNewLine = Environment.NewLine;
        /// <summary>
        /// Optional job settings; they are used only to list save locations in copied-to lines, and
        /// null means no such lines are added.
        /// </summary>
        private PrintJobSettings.JobSettings m_oJobSettings;
        private EmailAccountDataNamespace.KnownSMTPData m_oSMTPData;
        /// <summary>
        /// These three prefixes are matched by substring anywhere in a save location, not only at
        /// its start.
        /// </summary>
        private const string m_sFILE = "file:";
        private const string m_sDROPBOX = "dropbox:";
        private const string m_sBoxNet = "box:";

        /// <summary>
        /// Job settings default to null, so a manager built without them never adds copied-to
        /// lines. The SMTP data table and string loader are created once here and reused by every
        /// report.
        /// </summary>
        public NotificationManager(SafeDataManager oDataManager, PrintJobSettings.JobSettings oJobSettings = null)
        {
            this.m_oDataManager = oDataManager;
            this.m_oJobSettings = oJobSettings;
            m_oSMTPData = new EmailAccountDataNamespace.KnownSMTPData();
            m_oStringLoader = new StringResourceLoader.StringLoader();
        }

        /// <summary>
        /// May be called at any time before a report is sent; passing null turns mobile print
        /// reporting back off.
        /// </summary>
        public void SetMobilePrintUpdateStatusCallback(MobilePrintManager.MobilePrintUpdateStatusDelegateMethod callback)
        {
            this.m_MobilePrintUpdateStatusCallback = callback;
        }

        /// <summary>
        /// The callback receives the full path of the log file that was just appended to.
        /// </summary>
        public void SetBoxNetHistoryLogCallback(BoxNetManager.BoxUpdateHistoryLogDelegateMethod callback)
        {
            this.m_BoxNetUpdateHistoryLogCallback = callback;
        }

        /// <summary>
        /// A new PrinterSettings object describes the system default printer, so the name reported
        /// is the default printer's and not necessarily the one a job used.
        /// </summary>
        private string GetPrinterName()
        {
            string sReturnValue = "";
            PrinterSettings oPrinterSettings = new PrinterSettings();
            // When there is no valid default printer the empty string is returned, and the message
            // then shows an empty printer name instead of failing.
            if (oPrinterSettings.IsValid)
            {
                sReturnValue = oPrinterSettings.PrinterName;
            }

            return sReturnValue;
        }

        /// <summary>
        /// Reports a successful print. Routing order: with Dropbox or Box in use and a non-empty
        /// sSendStatusTo, the log entry is written and the method returns; an empty sSendStatusTo
        /// falls through to the next checks. Next, with mobile print on and a non-null
        /// sSendStatusTo, the callback is used if one is registered. Every other case sends an
        /// email, so sSendStatusTo is read as a folder, a job GUID or an email recipient depending
        /// on which branch is taken.
        /// </summary>
        public void SendPrintSuccessNotification(string sFileName, string sSendStatusTo = "")
        {
            // The printer name is read before routing because both the log branch and the email
            // branch format it into their text.
            string sPrinterName = GetPrinterName();

            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                // The default value "" is what sends a cloud-mode call past the log branch; null
                // passes this test and goes on to build a log path.
                if (sSendStatusTo != "")
                {
                    // In this branch sSendStatusTo is a folder; for a folder Jobs the log path
                    // becomes Jobs\ followed by the resource log name, so every report for that
                    // folder appends to one file.
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    // Month-day-year followed by a 12-hour time and an AM/PM designator; tt
                    // follows the current culture, so the stamp's text depends on the host's
                    // locale.
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_SUCCESS");
                    string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_DOCUMENT_NAME");
                    sMessage = string.Format(sMessage, sFileName);
                    string sSubmitted = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_SUBMITTED_TO");
                    sSubmitted = string.Format(sSubmitted, sPrinterName);

                    // The log branch appends copied-to lines to the "submitted to" line, which
                    // puts them just before the closing separator.
                    string sCopiedTo = GetCopiedToStatusMessage();
                    if (sCopiedTo != null)
                    {
                        sSubmitted += sCopiedTo;
                    }


                    // Entry layout is separator, timestamp, subject, document name line,
                    // submitted-to line (plus any copied-to lines), separator, each joined with
                    // the platform newline and without a trailing newline.
                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSubmitted + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    // A new StatusLogManager is created for each report and gets the log path, the
                    // full entry and the separator.
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    // The Box hand-off runs only after the log write returns, so the callback sees
                    // the file with the new entry; if only Dropbox is in use nothing further is
                    // done.
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    // Returning here keeps a logged report from also being sent by the mobile
                    // print or email branches.
                    return;
                }
            }
            // A null destination skips this branch even with mobile print on and reaches the email
            // branch instead.
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                // With mobile print on but no callback registered, nothing at all is reported,
                // since the else below belongs to the outer if.
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    // sSendStatusTo must hold a GUID string here; the Guid constructor throws
                    // FormatException for any other text, and that exception leaves this method.
                    Guid oJobId = new Guid(sSendStatusTo);
                    StatusReasonEnumList oReason = StatusReasonEnumList.JobCompletedSuccessfully;
                    StatusEnumList oStatus = StatusEnumList.Success;
                    // The reason text reuses the success subject resource, so the mobile print
                    // status shows the same wording as the email subject.
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_SUCCESS");
                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                // Host, port and SSL flag come from three separate lookups on the same domain and
                // are read at index 0, so each array must hold at least one entry and the three
                // must line up by index.
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                // A new SMTP client is built for each report; nothing is kept between calls.
                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_SUCCESS");
                string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_SUCCESS");
                // The email body template takes the file name as {0} and the printer name as {1},
                // unlike the log branch, which uses separate document-name and submitted-to lines.
                sMessage = string.Format(sMessage, sFileName, sPrinterName);

                // Copied-to lines are added to the end of the body; when GetCopiedToStatusMessage
                // returns null the body stays unchanged.
                string sCopiedTo = GetCopiedToStatusMessage();
                if (sCopiedTo != null)
                {
                    sMessage += sCopiedTo;
                }

                // Uses the polled account's stored password and address, with sSendStatusTo,
                // subject and body; any failure inside SendEmail comes back to the caller of this
                // method.
                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }

        }

        /// <summary>
        /// Reports a successful save with the same routing as the print success report, but it
        /// reads no printer name: the log entry has no submitted-to line, and the email body is the
        /// document-name template only.
        /// </summary>
        public void SendSaveSuccessNotification(string sFileName, string sSendStatusTo = "")
        {
            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_SUCCESS");
                    string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_DOCUMENT_NAME");
                    // The template gets only the file name; any copied-to lines are then added
                    // straight to this document-name line.
                    sMessage = string.Format(sMessage, sFileName);

                    string sCopiedTo = GetCopiedToStatusMessage();
                    if (sCopiedTo != null)
                    {
                        sMessage += sCopiedTo;
                    }

                    // With no submitted-to line, the entry has five parts: separator, timestamp,
                    // subject, message with copied-to lines, separator.
                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            // Mobile print reports a save exactly as it reports a successful print:
            // JobCompletedSuccessfully, Success, and the success subject text.
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    StatusReasonEnumList oReason = StatusReasonEnumList.JobCompletedSuccessfully;
                    StatusEnumList oStatus = StatusEnumList.Success;
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_SUCCESS");

                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_SUCCESS");
                // The email reuses the document-name template from the log branch rather than the
                // printer-aware success body.
                string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_DOCUMENT_NAME");
                sMessage = string.Format(sMessage, sFileName);
                string sCopiedTo = GetCopiedToStatusMessage();
                if (sCopiedTo != null)
                {
                    sMessage += sCopiedTo;
                }
                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }

        /// <summary>
        /// Builds one line per recognised save location, or returns null when there are no job
        /// settings, the list is null, or no entry matches. Each line starts with a newline, so the
        /// result can be appended directly after existing text.
        /// </summary>
        private string GetCopiedToStatusMessage()
        {
            string sCopiedToStatusMessage = null;
            
            if (this.m_oJobSettings != null)
            {
                // Each location that matches a prefix adds exactly one line, so two file locations
                // produce two identical Downloads lines.
                List<string> loOutputList = this.m_oJobSettings.GetSaveLocations();

                if (loOutputList != null)
                {
                    // Appending to a string that starts as null gives just the appended text, so
                    // the first match needs no special case.
                    foreach (string sOutput in loOutputList)
                    {
                        // Checks run in order file, dropbox, box and only the first match counts;
                        // an entry that matches none of them adds nothing.
                        if (sOutput.Contains(m_sFILE))
                        {
                            sCopiedToStatusMessage += m_sNewLine + string.Format(m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_COPIED_TO"), m_oStringLoader.GetString("IDS_DOWNLOADS"));
                        }
                        else if (sOutput.Contains(m_sDROPBOX))
                        {
                            // This test has to come before the Box test, because dropbox: contains
                            // box:; an entry dropbox:x matches both prefixes and is labelled
                            // Dropbox only because of this order.
                            sCopiedToStatusMessage += m_sNewLine + string.Format(m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_COPIED_TO"), "Dropbox");
                        }
                        else if (sOutput.Contains(m_sBoxNet))
                        {
                            // Example: locations file:a and box:b give a newline plus the
                            // Downloads copied-to line, then a newline plus the Box copied-to
                            // line.
                            sCopiedToStatusMessage += m_sNewLine + string.Format(m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_COPIED_TO"), "Box");
                        }
                    }
                }
            }
            // Callers test for null rather than empty, and an empty string is never returned
            // because every added line begins with a newline.
            return sCopiedToStatusMessage;
        }

        /// <summary>
        /// Reports a general print failure. It routes like the success report and keeps the
        /// submitted-to line in the log entry, but it adds no copied-to lines on any branch.
        /// </summary>
        public void SendPrintErrorNotification(string sFileName, string sSendStatusTo = "")
        {
            string sPrinterName = GetPrinterName();

            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    // Only the subject differs from the success log entry; the document-name and
                    // submitted-to lines use the same templates.
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_DOCUMENT_NAME");
                    sMessage = string.Format(sMessage, sFileName);
                    string sSubmitted = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_SUBMITTED_TO");
                    sSubmitted = string.Format(sSubmitted, sPrinterName);

                    // Same six-part layout as the print success entry, without any copied-to text
                    // before the closing separator.
                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSubmitted + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            // The mobile print branch shares the success report's GUID precondition; only the
            // status, reason and text differ.
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    // Mobile print reports a generic print error as a failed job with an unknown
                    // reason. The other failures below are reported as failed jobs too.
                    StatusReasonEnumList oReason = StatusReasonEnumList.Unknown;
                    StatusEnumList oStatus = StatusEnumList.Failed;
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");

                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                // The error body template takes the file name and printer name as {0} and {1}, the
                // same arguments as the success body.
                string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_ERROR");
                sMessage = string.Format(sMessage, sFileName, sPrinterName);

                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }

        /// <summary>
        /// Reports a print failure caused by margins. It reads no printer name, and both the log
        /// and the email use a single margins template filled with the file name only.
        /// </summary>
        public void SendPrintErrorMarginsNotification(string sFileName, string sSendStatusTo = "")
        {
            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    // This template gets one argument, so the printer name is not part of the
                    // report on any branch.
                    string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_ERROR_MARGINS");
                    sMessage = string.Format(sMessage, sFileName);

                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            // Mobile print reports this as a failed job with the Unknown reason, the same pair the
            // general print error uses.
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    StatusReasonEnumList oReason = StatusReasonEnumList.Unknown;
                    StatusEnumList oStatus = StatusEnumList.Failed;
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                // The email body is the same margins template as the log, so both channels carry
                // identical text apart from the log framing and timestamp.
                string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_ERROR_MARGINS");
                sMessage = string.Format(sMessage, sFileName);

                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }

        /// <summary>
        /// A timeout is distinguished only by its subject line in the log and the email. In mobile
        /// print it appears as a failed job with the JobProcessingExcededAllowedTime reason.
        /// </summary>
        public void SendPrintTimeoutErrorNotification(string sFileName, string sSendStatusTo = "")
        {
            // The printer name is needed because the timeout text reuses the general error body,
            // which takes the printer name as its second argument.
            string sPrinterName = GetPrinterName();

            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_TIMEOUT");
                    // The body is the general error template; what distinguishes this report is
                    // the timeout subject on the line above.
                    string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_ERROR");
                    sMessage = string.Format(sMessage, sFileName, sPrinterName);

                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    StatusReasonEnumList oReason = StatusReasonEnumList.JobProcessingExcededAllowedTime;
                    StatusEnumList oStatus = StatusEnumList.Failed;
                    // The mobile print reason text is the general error subject, not the timeout
                    // subject used in the log and email.
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                // Same subject and body pair as the log branch, so log and email agree for a
                // timeout.
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_TIMEOUT");
                string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_ERROR");
                sMessage = string.Format(sMessage, sFileName, sPrinterName);

                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }

        /// <summary>
        /// Used when no application on the agent can handle the document. In mobile print it is
        /// reported with the UnsupportedDocumentFormat reason.
        /// </summary>
        public void SendPrintErrorNoAppNotification(string sFileName, string sSendStatusTo = "")
        {
            // The printer name is read here, but neither the log nor the email template in this
            // method uses it.
            string sPrinterName = GetPrinterName();

            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    // The no-application template gets only the file name.
                    string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_ERROR_NO_APP");
                    sMessage = string.Format(sMessage, sFileName);

                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    // The same reason that SendUnsupportedPrintDocumentNotification reports, so
                    // mobile print cannot tell the two cases apart.
                    StatusReasonEnumList oReason = StatusReasonEnumList.UnsupportedDocumentFormat;
                    StatusEnumList oStatus = StatusEnumList.Failed;
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");

                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_ERROR_NO_APP");
                sMessage = string.Format(sMessage, sFileName);

                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }

        /// <summary>
        /// Reports a rejected service password. The first argument is that password rather than a
        /// file name, and it is formatted into the message on the log branch and the email branch
        /// alike.
        /// </summary>
        public void SendWrongServicePasswordNotification(string sIncorrectServicePassword, string sSendStatusTo = "")
        {
            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_INCORRECT_SERIVCE_PASSWORD");
                    // The supplied password becomes {0} of the message, so it appears as plain
                    // text in the log entry.
                    sMessage = string.Format(sMessage, sIncorrectServicePassword);

                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    // Mobile print gets a failed job with the Unknown reason; the password does
                    // not go into the callback's text.
                    StatusReasonEnumList oReason = StatusReasonEnumList.Unknown;
                    StatusEnumList oStatus = StatusEnumList.Failed;
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                // Same template and argument as the log branch, so the emailed body also contains
                // the supplied password.
                string sMessage = m_oStringLoader.GetString("IDS_STATUS_EMAIL_BODY_INCORRECT_SERIVCE_PASSWORD");
                sMessage = string.Format(sMessage, sIncorrectServicePassword);

                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }

        /// <summary>
        /// Reports a document type that cannot be printed; the text is filled with the file name
        /// and a website string from resources.
        /// </summary>
        public void SendUnsupportedPrintDocumentNotification(string sFileName, string sSendStatusTo = "")
        {
            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    string sMessage = m_oStringLoader.GetString("IDS_UNSUPPORTED_PRINT_DOCUMENT");
                    // {0} is the file name and {1} is the IDS_WEBSITE resource string, which is
                    // read from the loader on each call.
                    sMessage = string.Format(sMessage, sFileName, m_oStringLoader.GetString("IDS_WEBSITE"));

                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    // Failed with UnsupportedDocumentFormat, the same pair the no-application
                    // report uses.
                    StatusReasonEnumList oReason = StatusReasonEnumList.UnsupportedDocumentFormat;
                    StatusEnumList oStatus = StatusEnumList.Failed;
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");

                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                string sMessage = m_oStringLoader.GetString("IDS_UNSUPPORTED_PRINT_DOCUMENT");
                // Same two arguments as the log branch, so both channels show the same text.
                sMessage = string.Format(sMessage, sFileName, m_oStringLoader.GetString("IDS_WEBSITE"));

                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }

        /// <summary>
        /// Follows the same routing as the unsupported-document report but uses its own template.
        /// Mobile print gets the Unknown reason instead of UnsupportedDocumentFormat.
        /// </summary>
        public void SendUnsupportedPrintJobNotification(string sFileName, string sSendStatusTo = "")
        {
            if (m_oDataManager.UseDropBox || m_oDataManager.UseBoxNet)
            {
                if (sSendStatusTo != "")
                {
                    string sStatusLogName = sSendStatusTo + @"\" + m_oStringLoader.GetString("IDS_OBREFEN_PRINT_LOG_NAME");
                    string sSeparator = m_oStringLoader.GetString("IDS_LOG_DIVIDER");
                    string sDate = string.Format("{0:MM-dd-yyyy_hh-mm-ss-tt}", DateTime.Now);
                    string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                    // Same argument layout as the unsupported-document template: file name first,
                    // then the IDS_WEBSITE string.
                    string sMessage = m_oStringLoader.GetString("IDS_UNSUPPORTED_PRINT_JOB");
                    sMessage = string.Format(sMessage, sFileName, m_oStringLoader.GetString("IDS_WEBSITE"));

                    string sAll = sSeparator + m_sNewLine +
                        sDate + m_sNewLine +
                        sSubject + m_sNewLine +
                        sMessage + m_sNewLine +
                        sSeparator;

                    StatusLogManager oStatusLog = new StatusLogManager();
                    oStatusLog.LogMessage(sStatusLogName, sAll, sSeparator);
                    if (this.m_oDataManager.UseBoxNet && this.m_BoxNetUpdateHistoryLogCallback != null)
                    {
                        this.m_BoxNetUpdateHistoryLogCallback(sStatusLogName);
                    }
                    return;
                }
            }
            if (m_oDataManager.UseMobilePrint && sSendStatusTo != null)
            {
                if (this.m_MobilePrintUpdateStatusCallback != null)
                {
                    Guid oJobId = new Guid(sSendStatusTo);
                    // Unlike the document case, mobile print gets Unknown here, so this failure
                    // looks the same to the callback as a general print error.
                    StatusReasonEnumList oReason = StatusReasonEnumList.Unknown;
                    StatusEnumList oStatus = StatusEnumList.Failed;
                    String sReason = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");

                    this.m_MobilePrintUpdateStatusCallback(oJobId, oReason, oStatus, sReason);
                }
            }
            else
            {
                string[] strArrHost = m_oSMTPData.GetKnownSMTPHost(m_oDataManager.EmailDomain);
                int[] intArrPort = m_oSMTPData.GetKnownSMTPPort(m_oDataManager.EmailDomain);
                bool[] boolArrSSL = m_oSMTPData.GetKnownSMTPSSL(m_oDataManager.EmailDomain);

                string sServer = strArrHost[0];
                int iPort = intArrPort[0];
                bool bSSL = boolArrSSL[0];

                SMTPClient.SMTPClient oSMTPClient = new SMTPClient.SMTPClient(sServer, iPort, bSSL);
                string sSubject = m_oStringLoader.GetString("IDS_STATUS_EMAIL_SUBJECT_ERROR");
                string sMessage = m_oStringLoader.GetString("IDS_UNSUPPORTED_PRINT_JOB");
                sMessage = string.Format(sMessage, sFileName, m_oStringLoader.GetString("IDS_WEBSITE"));

                // As in every email branch, this call is reached when mobile print is off or the
                // destination is null, including a cloud-mode call with an empty destination.
                oSMTPClient.SendEmail(m_oDataManager.EmailPassword, m_oDataManager.EmailAddressToPoll, sSendStatusTo, sSubject, sMessage);
            }
        }
    }
}
