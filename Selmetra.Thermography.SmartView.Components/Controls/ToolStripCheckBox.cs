using System;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>A check box on a tool strip; a click on it toggles Checked and raises the item's Click.</summary>
    public class ToolStripCheckBox : ToolStripControlHost
    {
        private bool clickRaised;

        public ToolStripCheckBox()
            : base(new CheckBox { BackColor = System.Drawing.Color.Transparent })
        {
            // Hosts that do not hand the control's click on (Mono's) get it raised here, once.
            Control.Click += delegate (object sender, EventArgs e)
            {
                if (!clickRaised)
                    OnClick(e);
                clickRaised = false;
            };
        }

        protected override void OnClick(EventArgs e)
        {
            clickRaised = true;
            base.OnClick(e);
        }

        public bool Checked
        {
            get { return ((CheckBox)Control).Checked; }
            set { ((CheckBox)Control).Checked = value; }
        }
    }
}
