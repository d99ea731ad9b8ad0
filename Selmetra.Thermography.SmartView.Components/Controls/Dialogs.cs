using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// A message with buttons the caller adds (each closes the box; ClickedButton tells which) and,
    /// when IncludeDoNotTellMeAgainCheckBox is set, a "do not tell me again" check box whose state
    /// DoNotTellMeAgain gives afterwards.
    /// </summary>
    public class ExtendedMessageBox : Form
    {
        private readonly Label messageLabel = new Label();
        private readonly PictureBox iconBox = new PictureBox();
        private readonly CheckBox doNotTellCheckBox = new CheckBox();
        private readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel();

        public ExtendedMessageBox()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = Application.ProductName;
            ClientSize = new Size(420, 150);

            iconBox.SetBounds(12, 12, 32, 32);
            iconBox.SizeMode = PictureBoxSizeMode.CenterImage;
            messageLabel.SetBounds(56, 12, 352, 70);
            messageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            doNotTellCheckBox.SetBounds(56, 86, 352, 20);
            doNotTellCheckBox.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            doNotTellCheckBox.Text = LanguageLookup.GetString("DO_NOT_TELL_ME_AGAIN");
            doNotTellCheckBox.Visible = false;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.SetBounds(12, 110, 396, 32);
            buttonPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            Controls.AddRange(new Control[] { iconBox, messageLabel, doNotTellCheckBox, buttonPanel });
        }

        public string Message
        {
            get { return messageLabel.Text; }
            set { messageLabel.Text = value; }
        }

        private Icon messageBoxIcon;

        public Icon MessageBoxIcon
        {
            get { return messageBoxIcon; }
            set { messageBoxIcon = value; iconBox.Image = value == null ? null : value.ToBitmap(); }
        }

        public bool IncludeDoNotTellMeAgainCheckBox
        {
            get { return doNotTellCheckBox.Visible; }
            set { doNotTellCheckBox.Visible = value; }
        }

        public bool DoNotTellMeAgain
        {
            get { return doNotTellCheckBox.Visible && doNotTellCheckBox.Checked; }
        }

        /// <summary>Text of the button that closed the box (null when it was closed otherwise).</summary>
        public string ClickedButton { get; private set; }

        /// <summary>Adds a button; buttons stand right to left in the order they are added, the first is the default.</summary>
        public Button AddButton(string text)
        {
            Button button = new Button { Text = text, AutoSize = true, DialogResult = DialogResult.OK };
            button.Click += delegate { ClickedButton = text; };
            buttonPanel.Controls.Add(button);
            if (AcceptButton == null)
                AcceptButton = button;
            return button;
        }
    }

    /// <summary>The question asked before a file is overwritten.</summary>
    public class SaveFileForm : Form
    {
        public enum SaveFileResult { YesToAll, NoToAll, Cancel, Overwrite }

        private SaveFileResult result = SaveFileResult.Cancel;

        private SaveFileForm(string message)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Application.ProductName;
            ClientSize = new Size(460, 130);
            Label label = new Label { Text = message, AutoEllipsis = true };
            label.SetBounds(12, 12, 436, 70);
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft };
            buttons.SetBounds(12, 90, 436, 32);
            buttons.Controls.Add(MakeButton("CANCEL", "Cancel", SaveFileResult.Cancel));
            buttons.Controls.Add(MakeButton("NO_TO_ALL", "No to All", SaveFileResult.NoToAll));
            buttons.Controls.Add(MakeButton("YES_TO_ALL", "Yes to All", SaveFileResult.YesToAll));
            Button overwrite = MakeButton("OVERWRITE", "Overwrite", SaveFileResult.Overwrite);
            buttons.Controls.Add(overwrite);
            AcceptButton = overwrite;
            Controls.Add(label);
            Controls.Add(buttons);
        }

        private Button MakeButton(string phrase, string english, SaveFileResult answer)
        {
            Button button = new Button { Text = LanguageLookup.GetString(phrase) ?? english, AutoSize = true, DialogResult = DialogResult.OK };
            button.Click += delegate { result = answer; };
            if (answer == SaveFileResult.Cancel)
            {
                button.DialogResult = DialogResult.Cancel;
                CancelButton = button;
            }
            return button;
        }

        /// <summary>Asks the question; closing the box counts as Cancel.</summary>
        public static SaveFileResult ShowDialog(string message)
        {
            using (SaveFileForm form = new SaveFileForm(message))
            {
                form.ShowDialog();
                return form.result;
            }
        }
    }

    /// <summary>Lets the user choose a folder (Title over it, starting in InitialDirectory); FileName is the folder chosen.</summary>
    public class FolderSelectDialog
    {
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public string FileName { get; private set; }

        private class OwnerWindow : IWin32Window
        {
            public IntPtr Handle { get; set; }
        }

        /// <summary>True when a folder was chosen. hWndOwner is the owner window (IntPtr.Zero: none).</summary>
        public bool ShowDialog(IntPtr hWndOwner)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title ?? string.Empty;
                if (!string.IsNullOrEmpty(InitialDirectory) && Directory.Exists(InitialDirectory))
                    dialog.SelectedPath = InitialDirectory;
                DialogResult answer = hWndOwner == IntPtr.Zero ? dialog.ShowDialog() : dialog.ShowDialog(new OwnerWindow { Handle = hWndOwner });
                if (answer != DialogResult.OK)
                    return false;
                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
