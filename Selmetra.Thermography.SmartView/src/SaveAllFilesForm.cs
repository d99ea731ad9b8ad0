using System;
using System.Drawing;
using System.Windows.Forms;

using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// The question asked before a changed image is closed while several close: save it, save all,
    /// do not save it, save none, or cancel the closing. Prompt is the state before any answer.
    /// </summary>
    public class SaveAllFilesForm : Form
    {
        public enum SaveAllResult { Prompt, SaveCurrent, SaveAll, DontSaveCurrent, DontSaveAny, Cancel }

        private SaveAllResult result = SaveAllResult.Cancel;

        private SaveAllFilesForm(string message)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = LanguageLookup.GetString("FILE_MODIFIED");
            ClientSize = new Size(520, 130);
            Label label = new Label { Text = message, AutoEllipsis = true };
            label.SetBounds(12, 12, 496, 70);
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft };
            buttons.SetBounds(12, 90, 496, 32);
            Button cancel = MakeButton("CANCEL", SaveAllResult.Cancel);
            CancelButton = cancel;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(MakeButton("NO_TO_ALL", SaveAllResult.DontSaveAny));
            buttons.Controls.Add(MakeButton("NO", SaveAllResult.DontSaveCurrent));
            buttons.Controls.Add(MakeButton("YES_TO_ALL", SaveAllResult.SaveAll));
            Button yes = MakeButton("YES", SaveAllResult.SaveCurrent);
            buttons.Controls.Add(yes);
            AcceptButton = yes;
            Controls.Add(label);
            Controls.Add(buttons);
        }

        private Button MakeButton(string phrase, SaveAllResult answer)
        {
            Button button = new Button { Text = LanguageLookup.GetString(phrase), AutoSize = true, DialogResult = DialogResult.OK };
            button.Click += delegate { result = answer; };
            return button;
        }

        /// <summary>Asks the question; closing the box counts as Cancel.</summary>
        public static SaveAllResult ShowDialog(string message)
        {
            using (SaveAllFilesForm form = new SaveAllFilesForm(message))
            {
                form.ShowDialog();
                return form.result;
            }
        }
    }
}
