using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// Remembered placement of one form, kept in the user's settings file. Derived classes add their
    /// own user-scoped settings; each form keeps its values apart under its own settings key.
    /// </summary>
    [SettingsProvider(typeof(Selmetra.Thermography.SmartView.Base.Settings.SettingsProviderLocalFile))]
    public class FormSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Point Location
        {
            get { return (Point)this["Location"]; }
            set { this["Location"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Size Size
        {
            get { return (Size)this["Size"]; }
            set { this["Size"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public FormWindowState WindowState
        {
            get { return (FormWindowState)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }
    }

    /// <summary>
    /// Puts a form back where the user left it (when it loads) and remembers its placement (when it
    /// closes). Derived helpers restore and save more of the form by overriding ApplyConfiguration and
    /// SaveConfiguration.
    /// </summary>
    public class FormConfigurationHelper
    {
        protected Form form;
        protected FormSettings formSettings;

        public FormConfigurationHelper(Form form, FormSettings formSettings)
        {
            this.form = form;
            this.formSettings = formSettings;
            if (form != null && formSettings != null)
            {
                formSettings.SettingsKey = form.GetType().FullName;
                // The settings provider reads the key from the context (Mono does not put it there).
                formSettings.Context["SettingsKey"] = formSettings.SettingsKey;
                form.Load += new EventHandler(form_Load);
                form.FormClosing += new FormClosingEventHandler(form_FormClosing);
            }
        }

        private void form_Load(object sender, EventArgs e)
        {
            ApplyConfiguration();
        }

        private void form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!e.Cancel)
                SaveConfiguration();
        }

        /// <summary>Applies the stored settings again, e.g. after the form filled its lists.</summary>
        public void ReapplyConfiguration()
        {
            ApplyConfiguration();
        }

        /// <summary>Restores the stored bounds (when they lie on a screen) and window state.</summary>
        protected virtual void ApplyConfiguration()
        {
            if (form == null || formSettings == null)
                return;
            Size size = formSettings.Size;
            if (size.Width > 0 && size.Height > 0)
            {
                Rectangle bounds = new Rectangle(formSettings.Location, size);
                foreach (Screen screen in Screen.AllScreens)
                {
                    if (screen.WorkingArea.IntersectsWith(bounds))
                    {
                        form.StartPosition = FormStartPosition.Manual;
                        if (form.FormBorderStyle == FormBorderStyle.Sizable || form.FormBorderStyle == FormBorderStyle.SizableToolWindow)
                            form.Bounds = bounds;
                        else
                            form.Location = bounds.Location;
                        break;
                    }
                }
            }
            if (formSettings.WindowState == FormWindowState.Maximized)
                form.WindowState = FormWindowState.Maximized;
        }

        /// <summary>Stores the form's normal bounds and whether it was maximized.</summary>
        protected virtual void SaveConfiguration()
        {
            if (form == null || formSettings == null)
                return;
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            formSettings.Location = bounds.Location;
            formSettings.Size = bounds.Size;
            formSettings.WindowState = form.WindowState == FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal;
            formSettings.Save();
        }
    }
}
