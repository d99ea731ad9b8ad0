/*
 * Progress window whose setters can be called from any thread: each setter that checks
 * InvokeRequired re-runs itself through Invoke on the UI thread. DescriptionText is a format
 * string filled with {0} for the current count and {1} for the total. The formatted result is also
 * used as the window title.
 */
using Selmetra.Thermography.IRAccess.Language;
using System;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public partial class ProgressDialog : Form
    {
        private int total;
        private int counter;
        private string description = "";

        public event EventHandler CancelClicked;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        private int Progress
        {
            set
            {
                if (progressBar.InvokeRequired)
                {
                    progressBar.Invoke(new MethodInvoker(() => { Progress = value; }));
                    return;
                }

                progressBar.Value = value;
            }
        }

        public string DescriptionText
        {
            set
            {
                if (labelDescription.InvokeRequired)
                {
                    labelDescription.Invoke(new MethodInvoker(() => { DescriptionText = value; }));
                    return;
                }

                description = value;
                // The stored format is reapplied here and whenever Total or Counter changes, so it
                // can be set before or after them.
                labelDescription.Text = String.Format(description, counter, total);
                Text = labelDescription.Text;
            }
        }

        public string CurrentProgressText
        {
            set
            {
                if (labelProgress.InvokeRequired)
                {
                    labelProgress.Invoke(new MethodInvoker(() => { CurrentProgressText = value; }));
                    return;
                }

                labelProgress.Text = value;
            }
        }

        public int Total
        {
            get { return total; }
            set
            {
                total = value;
                labelDescription.Text = String.Format(description, counter, total);
                Text = labelDescription.Text;
                // Update repaints the form at once, so the new text appears even while the UI
                // thread stays busy.
                Update();
            }
        }

        public int Counter
        {
            set
            {
                if (labelProgress.InvokeRequired)
                {
                    labelProgress.Invoke(new MethodInvoker(() => { Counter = value; }));
                    return;
                }

                // Takes a zero-based index and stores it one-based, and the bar shows
                // counter/(total+1). For example, index 4 with total 9 gives 5/10, which is 50
                // percent. With a total of zero or less only the count is stored.
                counter = value + 1;

                if (total > 0)
                {
                    Progress = (int)(((double)counter / (total + 1)) * 100);
                    labelDescription.Text = String.Format(description, counter, total);
                    Text = labelDescription.Text;
                    Update();
                }
            }
        }

        public void HideThreadSafe()
        {
            if (labelProgress.InvokeRequired)
            {
                labelProgress.Invoke(new MethodInvoker(Hide));
                return;
            }

            Hide();
        }

        /// <summary>
        /// Sets the progress label to a fixed, untranslated text and raises CancelClicked with null
        /// arguments. Stopping the work is left to the subscriber.
        /// </summary>
        private void CancelClick(object sender, EventArgs e)
        {
            CurrentProgressText = "Stopping";
            if (CancelClicked != null)
            {
                CancelClicked(this, null);
            }
        }
    }
}
