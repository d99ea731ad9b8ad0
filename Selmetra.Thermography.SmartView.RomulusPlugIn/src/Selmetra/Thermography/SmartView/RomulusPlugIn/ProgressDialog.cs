/*
 * Shows counted progress with a label and a bar, and can be driven from worker threads because
 * each setter re-invokes itself on the control's UI thread. The caller sets Total and
 * DescriptionText, a format string whose {0} and {1} receive the count and the total, then sets
 * Counter for each item. CurrentProgressText shows a detail line. Cancel only raises
 * CancelClicked, and the owner must stop the work.
 */
using System;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.RomulusPlugIn
{
    public partial class ProgressDialog : Form
    {
        public event EventHandler CancelClicked;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        int Progress
        {
            set
            {
                if (progressBar.InvokeRequired)
                {
                    progressBar.Invoke((MethodInvoker)delegate()
                    {
                        this.Progress = value;
                    });
                }
                else
                {
                    progressBar.Value = value;
                }
            }
        }

        string description = "";
        public string DescriptionText
        {
            set
            {
                if (labelDescription.InvokeRequired)
                {
                    labelDescription.Invoke((MethodInvoker)delegate()
                    {
                        this.DescriptionText = value;
                    });
                    return;
                }
                description = value;
                labelDescription.Text = String.Format(description, counter, total);
                this.Text = labelDescription.Text;
            }
        }

        public string CurrentProgressText
        {
            set
            {
                if (labelProgress.InvokeRequired)
                {
                    labelProgress.Invoke((MethodInvoker)delegate()
                    {
                        this.CurrentProgressText = value;
                    });
                    return;
                }
                labelProgress.Text = value;
            }
        }

        int total;
        public int Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
            }
        }

        int counter;
        public int Counter
        {
            set
            {
                if (labelProgress.InvokeRequired)
                {
                    labelProgress.Invoke((MethodInvoker)delegate()
                    {
                        this.Counter = value;
                    });
                    return;
                }
                // Stores a one-based count. For example, Counter = 124 with Total 3029 shows "125
                // of 3029" and a bar at (int)(125 / 3030 × 100) = 4.
                counter = value + 1;
                // While Total is zero, only the count is stored and the display is left unchanged.
                if (total > 0)
                {
                    Progress = (int)(counter / (total + 1.0) * 100);
                    labelDescription.Text = String.Format(description, counter, total);
                    this.Text = labelDescription.Text;
                    // Update forces an immediate repaint, so the text shows even while the UI
                    // thread is busy between calls.
                    Update();
                }
            }
        }
		
	public void HideThreadSafe()                                
	{
		if (labelProgress.InvokeRequired)
                {
                    labelProgress.Invoke((MethodInvoker)delegate()
                    {
                        this.Hide();
                    });
                    return;
                }
                Hide();
	}


        /// <summary>
        /// The designer gives this button DialogResult.Cancel, so a dialog shown with ShowDialog
        /// also closes after this handler.
        /// </summary>
        private void CancelClick(object sender, EventArgs e)
        {
            CurrentProgressText = "Stopping";
            if (CancelClicked != null)
            {
                CancelClicked(this,null);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
