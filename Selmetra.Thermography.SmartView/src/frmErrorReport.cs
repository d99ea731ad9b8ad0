/*
 * Shows a modal error-report dialog that lets the user send a report of a failure to a web address
 * or open an e-mail about it. The constructor fills the shared POST_VALUES array with the subject
 * and report text, and puts the report, split into lines, in a hidden list box that the details
 * label toggles. On send, btnSend_Click appends a block with the dialog GUID, e-mail, UI culture
 * and the user's action text, posts the name, subject and message fields through Http.Post, and
 * reports the outcome in a message box. The mail link opens a mailto link that carries the same
 * GUID, and the context menu copies the report to the clipboard.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.Diagnostics;
using System.Text;

using LanguageLookup =  Selmetra.Thermography.IRAccess.Language.LanguageLookup;
using Http =            Selmetra.Thermography.SmartView.WebUpdate.Http;
using WebUtils =        Selmetra.Thermography.SmartView.WebUpdate.WebUtils;

#endregion

namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// The two buttons carry DialogResult OK and Cancel, so when the form is shown with ShowDialog,
    /// either click closes it after its handler returns.
    /// </summary>
    public class frmErrorReport : Form
    {
        /// <summary>
        /// Owns cmsErrorMsg, which is created with this container, and is released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label lbErrorReportInfo;
        private ListBox lbxErrorReportMsg;
        private Button btnSend;
        private Button btnDontSend;
        private Label lbDetails;
        private Label lbCiriticalError;
        private TextBox tbAction;
        private Label lbErrorCause;
        private ContextMenuStrip cmsErrorMsg;
        private ToolStripMenuItem copyToolStripMenuItem;
        private Label lEmail;
        private TextBox tbEmailAddress;
        private Panel panel1;
        private LinkLabel linkLabelEmailUs;

        /// <summary>
        /// Target of the post; set by the constructor and read only in btnSend_Click.
        /// </summary>
        private String errorReportURL = String.Empty;
        /// <summary>
        /// Built once in the constructor and used only as the clipboard text.
        /// </summary>
        private String detailedErrorMessage = String.Empty;
        /// <summary>
        /// Kept separately from the POST_VALUES subject so the mail link uses the bare message
        /// without the "Error Report: " prefix.
        /// </summary>
        private string exceptionMessage = String.Empty;
        /// <summary>
        /// One identifier per dialog, placed in both the posted report and the e-mail body so the
        /// two can be matched.
        /// </summary>
        private Guid errorGUID = System.Guid.NewGuid();

        /// <summary>
        /// Form field names and fixed values for the post; each name is paired with the value at
        /// the same index.
        /// </summary>
        private const String POST_PARM_NAME = "name";
        private const String POST_VALUE_NAME = "SmartView";

        private const String POST_PARM_SUBJECT = "subject";
        private const String POST_VALUE_SUBJECT = "Error Report";

        private const String POST_PARM_MESSAGE = "message";
        private const String POST_RESPONSE_OK = "Message sent successfully";

        /// <summary>
        /// Order must match POST_VALUES and the POST_IDX constants: name, subject, message.
        /// </summary>
        private static String[] POST_PARMS = { POST_PARM_NAME, POST_PARM_SUBJECT, POST_PARM_MESSAGE };
        /// <summary>
        /// Static and shared by every instance of this form; the constructor overwrites the subject
        /// and message slots, so the last dialog created sets what any open dialog posts.
        /// </summary>
        private static String[] POST_VALUES = { POST_VALUE_NAME, "", "" };

        /// <summary>
        /// Indexes shared by POST_PARMS and POST_VALUES.
        /// </summary>
        private const int POST_IDX_NAME = 0;
        private const int POST_IDX_SUBJECT = 1;
        private const int POST_IDX_MSG = 2;

        /// <summary>
        /// The error report text must not be null; it is split and shown in the details list.
        /// </summary>
        public frmErrorReport(String ExceptionMessage, String ErrorReport, String ErrorReportURL)
        {
            exceptionMessage = ExceptionMessage; 
            // Controls must exist before updateTranslations assigns their localized text.
            this.InitializeComponent();
            this.updateTranslations();

            this.errorReportURL = ErrorReportURL;
            // Must run after POST_VALUES exists; writes the static array, not a per-instance copy.
            POST_VALUES[POST_IDX_SUBJECT] = "Error Report: " + ExceptionMessage;
            // The message slot starts as the raw report; btnSend_Click later appends the user's
            // block to it.
            POST_VALUES[POST_IDX_MSG] = ErrorReport;

            // Appends to an empty string, so for the message "Bad value" and the report "a\r\nb"
            // the result is "Error Report: Bad value\r\n\r\na\r\nb".
            detailedErrorMessage += "Error Report: " + ExceptionMessage + "\r\n\r\n" + ErrorReport;

            // Carriage returns become spaces and the text is split on line feeds, so a "\r\n"
            // report yields one list item per line with a trailing space.
            this.lbxErrorReportMsg.Items.AddRange(ErrorReport.Replace((char)13, ' ').Split((char)10));
            // Details start collapsed; lbDetails_Click toggles them.
            this.lbxErrorReportMsg.Visible = false;
        }

        /// <summary>
        /// The first toggle replaces the designer minimum height of 205 with 344, and both branches
        /// then keep 344.
        /// </summary>
        private void lbDetails_Click(object sender, EventArgs e)
        {
            this.lbxErrorReportMsg.Visible = !this.lbxErrorReportMsg.Visible;

            if (this.lbxErrorReportMsg.Visible)
            {
                // Expanding sets a fixed height of 625; collapsing restores 344 (580 - 236), which
                // is also kept as the minimum height in both states.
                this.Height = 625;
                this.MinimumSize = new Size(this.MinimumSize.Width, 580 - 236);
            }
            else
            {
                this.MinimumSize = new Size(this.MinimumSize.Width, 580 - 236);
                this.Height = 580 - 236;
            }
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Both buttons are disabled and the form repainted before the blocking post so a
            // second click cannot resend while the request runs.
            btnSend.Enabled = false;
            btnDontSend.Enabled = false;
            Refresh();
            // The previous wait-cursor state is restored at the end, including after a failed
            // post.
            bool activeCursorState = Application.UseWaitCursor;
            Application.UseWaitCursor = true;

            // AppendLine ends each part with Environment.NewLine, giving a leading blank line,
            // then "ERROR:<guid>", "Email:<text>", "Language:<culture>", "Action:" and the trimmed
            // action text on lines of their own.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            // The same GUID goes into the mailto body, so a posted report and an e-mail can be
            // matched.
            sb.AppendLine("ERROR:" + errorGUID.ToString());
            // Read even though the e-mail panel starts hidden; an empty box gives just "Email:".
            sb.AppendLine("Email:" + tbEmailAddress.Text.Trim());
            sb.AppendLine("Language:" + LanguageLookup.CurrentUICulture);
            sb.AppendLine("Action:");
            sb.AppendLine(tbAction.Text.Trim());

            // The report body is appended on every click rather than rebuilt, so each send adds
            // another copy of the user block to the stored message.
            POST_VALUES[POST_IDX_MSG] = POST_VALUES[POST_IDX_MSG] + sb.ToString();
            try
            {
                String strResponse = "";
                // Only HTTP 200 counts as success; the response text is not compared with
                // POST_RESPONSE_OK.
                if (Http.Post(this.errorReportURL, POST_PARMS, POST_VALUES, ref strResponse) == HttpStatusCode.OK)
                {
                    // The localized success text uses "%1" as its line break marker.
                    MessageBox.Show(
                        LanguageLookup.GetString("MSG_MESSAGE_SENT_SUCCESSFULLY").Replace("%1", Environment.NewLine),
                        LanguageLookup.GetString("STR_ERROR_REPORT_CONFIRMATION"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(
                        LanguageLookup.GetString("MSG_NOT_SENT") +
                        Environment.NewLine +
                        LanguageLookup.GetString("MSG_COULD_NOT_CONNECT"),
                        LanguageLookup.GetString("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // The raw exception text is shown first, followed by the same localized failure
                // message as a non-OK status.
                MessageBox.Show(ex.Message);
                MessageBox.Show(
                        LanguageLookup.GetString("MSG_NOT_SENT") +
                        Environment.NewLine +
                        LanguageLookup.GetString("MSG_COULD_NOT_CONNECT"),
                        LanguageLookup.GetString("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Restores the state captured before the post, after success, a non-OK status or a
            // caught exception.
            Application.UseWaitCursor = activeCursorState;
        }

        /// <summary>
        /// Only disables the buttons; closing is left to the button's Cancel dialog result.
        /// </summary>
        private void btnDontSend_Click(object sender, EventArgs e)
        {
            // Prevents a send click while the Cancel result closes the dialog.
            btnSend.Enabled = false;
            btnDontSend.Enabled = false;
            Refresh();
        }

        /// <summary>
        /// Overwrites the designer's English defaults with strings from LanguageLookup, including
        /// the window title.
        /// </summary>
        private void updateTranslations()
        {
            lbErrorReportInfo.Text = LanguageLookup.GetString("ERROR_REPORT_FORM_LB_ERROR_REPORT_INFO");
            btnSend.Text = LanguageLookup.GetString("ERROR_REPORT_FORM_BTN_SEND");
            btnDontSend.Text = LanguageLookup.GetString("ERROR_REPORT_FORM_BTN_DONT_SEND");
            lbDetails.Text = LanguageLookup.GetString("ERROR_REPORT_FORM_LB_DETAILS"); 
            lbCiriticalError.Text = LanguageLookup.GetString("ERROR_REPORT_FORM_LB_CRITICAL_ERROR");
            lbErrorCause.Text = LanguageLookup.GetString("ERROR_REPORT_FORM_LB_ERROR_CAUSE");
            this.Text = LanguageLookup.GetString("STR_CRITICAL_ERROR");
            copyToolStripMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_COPY");
            lEmail.Text = LanguageLookup.GetString("ERROR_REPORT_FORM_ENTER_E_MAIL_ADDRESS_OPTIONAL");
            linkLabelEmailUs.Text = LanguageLookup.GetString("MESSAGE_IF_YOU_CAN_PROVIDE_ADDITIONAL_DETAILS");
        }

        /// <summary>
        /// Uses the string fixed in the constructor, so later edits to the action box do not appear
        /// in the copy.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the heading plus the full report, without the user's description or e-mail;
            // true keeps it on the clipboard after exit.
            Clipboard.SetDataObject(detailedErrorMessage, true);
        }

        /// <summary>
        /// Builds a mailto link to WebUtils.ErrorEmail and passes it to Process.Start, which leaves
        /// it to the system's registered mail handler.
        /// </summary>
        private void linkLabelEmailUs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            //check to see if the exception message is too long for send
            String ExceptionMessage = exceptionMessage;
            // Subjects of more than 120 characters are cut to 119; exactly 120 passes unchanged.
            if (ExceptionMessage.Length > 120)
                ExceptionMessage = ExceptionMessage.Substring(0, 119);

            //build out the email address
            StringBuilder message = new StringBuilder();
            message.Append("mailto:" + WebUtils.ErrorEmail);
            // The subject and body are not URL-encoded, so '&', '?' or '#' in the exception text
            // changes how the mail client splits the link.
            message.Append("?subject=" + ExceptionMessage);
            // For example, a localized STR_ERROR of "Error" gives a body of "Error:" followed by
            // the dialog GUID.
            message.Append("&body=" + LanguageLookup.GetString("STR_ERROR") + ":" + errorGUID.ToString());

            try
            {
                // Failures to start a mail handler are swallowed so the dialog stays usable.
                Process.Start(message.ToString());
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Releases the components container and its context menu before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the details list starts hidden and four pixels tall, the e-mail panel
        /// and its controls start hidden, and the client area is 572 by 310. Its label and button
        /// texts are replaced by updateTranslations right after this runs.
        /// </summary>
        private void InitializeComponent()
        {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmErrorReport));
        this.lbErrorReportInfo = new System.Windows.Forms.Label();
        this.lbxErrorReportMsg = new System.Windows.Forms.ListBox();
        this.cmsErrorMsg = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.btnSend = new System.Windows.Forms.Button();
        this.btnDontSend = new System.Windows.Forms.Button();
        this.lbDetails = new System.Windows.Forms.Label();
        this.lbCiriticalError = new System.Windows.Forms.Label();
        this.tbAction = new System.Windows.Forms.TextBox();
        this.lbErrorCause = new System.Windows.Forms.Label();
        this.lEmail = new System.Windows.Forms.Label();
        this.tbEmailAddress = new System.Windows.Forms.TextBox();
        this.panel1 = new System.Windows.Forms.Panel();
        this.linkLabelEmailUs = new System.Windows.Forms.LinkLabel();
        this.cmsErrorMsg.SuspendLayout();
        this.panel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // lbErrorReportInfo
        // 
        this.lbErrorReportInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.lbErrorReportInfo.Location = new System.Drawing.Point(12, 48);
        this.lbErrorReportInfo.Name = "lbErrorReportInfo";
        this.lbErrorReportInfo.Size = new System.Drawing.Size(548, 23);
        this.lbErrorReportInfo.TabIndex = 0;
        this.lbErrorReportInfo.Text = "Would you like to send an error report to the Selmetra Website to help improve our so" +
            "ftware?";
        this.lbErrorReportInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // lbxErrorReportMsg
        // 
        this.lbxErrorReportMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.lbxErrorReportMsg.ContextMenuStrip = this.cmsErrorMsg;
        this.lbxErrorReportMsg.FormattingEnabled = true;
        this.lbxErrorReportMsg.Location = new System.Drawing.Point(12, 110);
        this.lbxErrorReportMsg.Name = "lbxErrorReportMsg";
        this.lbxErrorReportMsg.Size = new System.Drawing.Size(548, 4);
        this.lbxErrorReportMsg.TabIndex = 1;
        this.lbxErrorReportMsg.Visible = false;
        // 
        // cmsErrorMsg
        // 
        this.cmsErrorMsg.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem});
        this.cmsErrorMsg.Name = "cmsErrorMsg";
        this.cmsErrorMsg.Size = new System.Drawing.Size(103, 26);
        this.cmsErrorMsg.Text = "Copy";
        // 
        // copyToolStripMenuItem
        // 
        this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
        this.copyToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
        this.copyToolStripMenuItem.Text = "Copy";
        this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
        // 
        // btnSend
        // 
        this.btnSend.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
        this.btnSend.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.btnSend.Location = new System.Drawing.Point(121, 275);
        this.btnSend.Name = "btnSend";
        this.btnSend.Size = new System.Drawing.Size(122, 23);
        this.btnSend.TabIndex = 2;
        this.btnSend.Text = "Send Report";
        this.btnSend.UseVisualStyleBackColor = true;
        this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
        // 
        // btnDontSend
        // 
        this.btnDontSend.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
        this.btnDontSend.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnDontSend.Location = new System.Drawing.Point(331, 275);
        this.btnDontSend.Name = "btnDontSend";
        this.btnDontSend.Size = new System.Drawing.Size(122, 23);
        this.btnDontSend.TabIndex = 3;
        this.btnDontSend.Text = "Don\'t Send";
        this.btnDontSend.UseVisualStyleBackColor = true;
        this.btnDontSend.Click += new System.EventHandler(this.btnDontSend_Click);
        // 
        // lbDetails
        // 
        this.lbDetails.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.lbDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
        this.lbDetails.ForeColor = System.Drawing.SystemColors.Highlight;
        this.lbDetails.Location = new System.Drawing.Point(12, 82);
        this.lbDetails.Name = "lbDetails";
        this.lbDetails.Size = new System.Drawing.Size(548, 24);
        this.lbDetails.TabIndex = 4;
        this.lbDetails.Text = "Report Details";
        this.lbDetails.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.lbDetails.Click += new System.EventHandler(this.lbDetails_Click);
        // 
        // lbCiriticalError
        // 
        this.lbCiriticalError.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.lbCiriticalError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
        this.lbCiriticalError.Location = new System.Drawing.Point(12, 20);
        this.lbCiriticalError.Name = "lbCiriticalError";
        this.lbCiriticalError.Size = new System.Drawing.Size(548, 23);
        this.lbCiriticalError.TabIndex = 5;
        this.lbCiriticalError.Text = "A critical error occured in the application. We are sorry for the inconvenience.";
        this.lbCiriticalError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // tbAction
        // 
        this.tbAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.tbAction.Location = new System.Drawing.Point(12, 174);
        this.tbAction.Multiline = true;
        this.tbAction.Name = "tbAction";
        this.tbAction.Size = new System.Drawing.Size(548, 56);
        this.tbAction.TabIndex = 1;
        // 
        // lbErrorCause
        // 
        this.lbErrorCause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.lbErrorCause.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.lbErrorCause.Location = new System.Drawing.Point(12, 154);
        this.lbErrorCause.Name = "lbErrorCause";
        this.lbErrorCause.Size = new System.Drawing.Size(548, 23);
        this.lbErrorCause.TabIndex = 8;
        this.lbErrorCause.Text = "Action that caused the error (Please be as detailed as possible)";
        this.lbErrorCause.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // lEmail
        // 
        this.lEmail.AutoSize = true;
        this.lEmail.Dock = System.Windows.Forms.DockStyle.Left;
        this.lEmail.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.lEmail.Location = new System.Drawing.Point(0, 0);
        this.lEmail.Name = "lEmail";
        this.lEmail.Size = new System.Drawing.Size(148, 13);
        this.lEmail.TabIndex = 9;
        this.lEmail.Text = "Enter e-mail address (optional)";
        this.lEmail.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
        this.lEmail.Visible = false;
        // 
        // tbEmailAddress
        // 
        this.tbEmailAddress.Dock = System.Windows.Forms.DockStyle.Left;
        this.tbEmailAddress.Location = new System.Drawing.Point(148, 0);
        this.tbEmailAddress.Name = "tbEmailAddress";
        this.tbEmailAddress.Size = new System.Drawing.Size(226, 20);
        this.tbEmailAddress.TabIndex = 10;
        this.tbEmailAddress.Visible = false;
        // 
        // panel1
        // 
        this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.panel1.Controls.Add(this.tbEmailAddress);
        this.panel1.Controls.Add(this.lEmail);
        this.panel1.Location = new System.Drawing.Point(12, 127);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(548, 24);
        this.panel1.TabIndex = 11;
        this.panel1.Visible = false;
        // 
        // linkLabelEmailUs
        // 
        this.linkLabelEmailUs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.linkLabelEmailUs.Location = new System.Drawing.Point(12, 233);
        this.linkLabelEmailUs.Name = "linkLabelEmailUs";
        this.linkLabelEmailUs.Size = new System.Drawing.Size(551, 30);
        this.linkLabelEmailUs.TabIndex = 12;
        this.linkLabelEmailUs.TabStop = true;
        this.linkLabelEmailUs.Text = "If you can provide additional details or files, including images, to help us iden" +
            "tify the source of the problem please send them by clicking here.";
        this.linkLabelEmailUs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelEmailUs_LinkClicked);
        // 
        // frmErrorReport
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(572, 310);
        this.Controls.Add(this.linkLabelEmailUs);
        this.Controls.Add(this.lbCiriticalError);
        this.Controls.Add(this.panel1);
        this.Controls.Add(this.lbDetails);
        this.Controls.Add(this.tbAction);
        this.Controls.Add(this.btnDontSend);
        this.Controls.Add(this.lbErrorCause);
        this.Controls.Add(this.btnSend);
        this.Controls.Add(this.lbxErrorReportMsg);
        this.Controls.Add(this.lbErrorReportInfo);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(580, 205);
        this.Name = "frmErrorReport";
        this.ShowIcon = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Critical Error";
        this.cmsErrorMsg.ResumeLayout(false);
        this.panel1.ResumeLayout(false);
        this.panel1.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

        }
        }

}
