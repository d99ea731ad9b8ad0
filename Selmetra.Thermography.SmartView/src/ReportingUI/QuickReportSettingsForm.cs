using System;
using System.Drawing;
using System.Windows.Forms;

using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    /// <summary>
    /// Report ▸ Quick Report Settings: the template the quick report uses and that template's report
    /// configuration (kept in the config manager under the template's name), edited with the report
    /// configuration control the wizard also uses.
    /// </summary>
    public class QuickReportSettingsForm : Form
    {
        private readonly IReportConfigManager configManager;
        private readonly ReportManager reportManager = new ReportManager();
        private readonly ComboBox templateComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ReportConfigurationCtrl reportConfigurationCtrl = new ReportConfigurationCtrl();

        public string ReportTemplateFolder { get; set; }

        public string ActiveTemplateName
        {
            get { return templateComboBox.SelectedItem as string; }
            set { activeTemplateName = value; }
        }
        private string activeTemplateName;

        public QuickReportSettingsForm(IReportConfigManager configManager, IReportHistoryManager historyManager)
        {
            this.configManager = configManager;
            Text = LanguageLookup.GetString("MENU_ITEM_QUICK_REPORT_SETTINGS_ELL").Replace("&", "").TrimEnd('.');
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(640, 560);

            Panel top = new Panel { Dock = DockStyle.Top, Size = new Size(640, 36) };
            templateComboBox.SetBounds(12, 8, 400, 21);
            top.Controls.Add(templateComboBox);
            Panel bottom = new Panel { Dock = DockStyle.Bottom, Size = new Size(640, 40) };
            Button ok = new Button { Text = LanguageLookup.GetString("OK"), DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            ok.SetBounds(472, 8, 75, 25);
            Button cancel = new Button { Text = LanguageLookup.GetString("CANCEL"), DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            cancel.SetBounds(553, 8, 75, 25);
            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            reportConfigurationCtrl.Dock = DockStyle.Fill;
            reportConfigurationCtrl.ReportHistoryManager = historyManager;
            Controls.Add(reportConfigurationCtrl);
            Controls.Add(top);
            Controls.Add(bottom);

            templateComboBox.SelectedIndexChanged += templateComboBox_SelectedIndexChanged;
            ok.Click += delegate { reportConfigurationCtrl.UpdateHistoriesFromControls(); };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (ReportTemplateFileInfo info in reportManager.SupportedReports())
                templateComboBox.Items.Add(info.DisplayName);
            int index = templateComboBox.Items.IndexOf(activeTemplateName ?? string.Empty);
            if (index < 0 && templateComboBox.Items.Count > 0)
                index = 0;
            templateComboBox.SelectedIndex = index;
        }

        private void templateComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string name = ActiveTemplateName;
            if (name == null)
                return;
            IReportTemplateInfo template = null;
            foreach (ReportTemplateFileInfo info in reportManager.SupportedReports())
                if (info.DisplayName == name)
                    template = reportManager.GetReportTemplateInfo(System.IO.Path.GetFileNameWithoutExtension(info.Filename));
            configManager.CreateIfMissing(name);
            reportConfigurationCtrl.ReportConfig = configManager[name];
            reportConfigurationCtrl.TemplateInfo = template;
        }
    }
}
