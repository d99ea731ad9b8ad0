/*
 * Keeps a tabbed panel of checkboxes, radio buttons, history-backed text, RTF, colour and image
 * selectors, a chart combo box and a summary table in step with one IReportConfig. Assigning
 * ReportConfig runs OnNewReportConfig, which loads every control while initializingControls is
 * set. After that, each change handler copies the edited value back into the config and, for
 * history-backed fields, raises a per-field flag that UpdateHistoriesFromControls later turns into
 * history entries. Assigning TemplateInfo after the config runs OnNewTemplateInfo, which uses
 * SetControlState to force, lock or free controls per report element. The colour override
 * checkboxes and colour selectors drive each other, and paired guard flags stop that loop.
 */
namespace Selmetra.Thermography.SmartView.ReportingUI
{
  using System;
  using System.ComponentModel;
  using System.Data;
  using System.Text;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Collections;
  using System.Collections.Generic;

  using Selmetra.Thermography.SmartView;
  using Selmetra.Thermography.SmartView.Components;
  using Selmetra.Thermography.IRAccess;
  using Selmetra.Thermography.IRAccess.Language;
  using Language = Selmetra.Thermography.IRAccess.Language;

  using Selmetra.Thermography.SmartView.ReportingUI;


  /// <summary>
  /// A user control that provides a panel of user controls that allow for
  /// configuration of reports.
  /// </summary>
  public class ReportConfigurationCtrl : UserControl
  {
    /// <summary>
    /// Template rules for which report elements are forced, hidden or optional. Also supplies the
    /// default primary and secondary colours used when no override is set.
    /// </summary>
    private IReportTemplateInfo templateInfo;
    /// <summary>
    /// Source of the history lists that the text, colour and image selectors offer. It is also the
    /// target that UpdateHistoriesFromControls writes new entries into.
    /// </summary>
    private IReportHistoryManager reportHistoryManager;
    /// <summary>
    /// True while controls are being set from code. Every change handler checks it, so that loading
    /// values into controls neither writes them back into the report config nor marks them as user
    /// changes for the history.
    /// </summary>
    private bool initializingControls;
    /// <summary>
    /// Re-entrancy guards for the colour pair. Each override checkbox handler and colour selector
    /// handler changes the other's control. These flags let each one know it was triggered by the
    /// other, so the two never bounce back and forth.
    /// </summary>
    private bool handlingPrimaryColorOverrideChange;
    /// <summary>
    /// Set only while primaryColorSelector_ColorChanged runs. While it is true, ticking the
    /// override box keeps the colour the user just picked in the selector.
    /// </summary>
    private bool handlingPrimaryColorChange;
    /// <summary>
    /// Secondary counterpart of handlingPrimaryColorOverrideChange. It is set while
    /// overrideSecondaryColorCheckBox_CheckedChanged runs.
    /// </summary>
    private bool handlingSecondaryColorOverrideChange;
    /// <summary>
    /// Set while secondaryColorSelector_ColorChanged runs, so the override handler it triggers
    /// leaves the picked colour in place.
    /// </summary>
    private bool handlingSecondaryColorChange;
    /// <summary>
    /// One flag per history-backed field. A flag is set only when the user edits that field.
    /// OnNewReportConfig clears them all, so UpdateHistoriesFromControls records only what the user
    /// actually typed or picked.
    /// </summary>
    private bool reportTitleHasChanged;
    private bool reportSubtitleHasChanged;
    private bool companyNameHasChanged;
    /// <summary>
    /// Set by companyContactSelector_RtfChanged. The history later receives the control's plain
    /// Text.
    /// </summary>
    private bool companyContactHasChanged;
    private bool clientNameHasChanged;
    private bool clientContactHasChanged;
    private bool pageHeaderHasChanged;
    private bool pageFooterHasChanged;
    private bool reportSummaryHasChanged;
    /// <summary>
    /// The primary and secondary colour flags both feed the single ColorHistory, so two changed
    /// colours add two entries there.
    /// </summary>
    private bool primaryColorHasChanged;
    private bool secondaryColorHasChanged;
    /// <summary>
    /// The font flags are cleared in OnNewReportConfig, but no handler in this class sets them.
    /// </summary>
    private bool normalFontHasChanged;
    private bool heading1FontHasChanged;
    private bool heading2FontHasChanged;
    private bool heading3FontHasChanged;
    /// <summary>
    /// The three image flags are set only by the selectors' ImageChanged handlers. Toggling an
    /// include checkbox alone therefore adds nothing to any history.
    /// </summary>
    private bool titlePageImageHasChanged;
    private bool logoImageHasChanged;
    private bool watermarkImageHasChanged;
    /// <summary>
    /// Set by reportSummaryTableCtrl_SummaryFieldsChanged. It makes UpdateHistoriesFromControls
    /// walk the config's summary fields and add each named value to its own history.
    /// </summary>
    private bool reportSummaryTableHasChanged;
    private LanguageLookup languageLookup;
    /// <summary>
    /// Name of the closest supported UI culture for the creating thread. It is computed once in the
    /// constructor.
    /// </summary>
    private string language;

    /// <summary>
    /// Maps each graph combo box index to its chart type. Index 0 is the blank entry and maps to
    /// null, meaning no chart type. The map is rebuilt in OnNewReportConfig together with the combo
    /// box items, so indexes and types always stay paired.
    /// </summary>
    private Dictionary<int, ProfileCtrl.ChartTypes?> graphDisplayComboBoxMapping =
      new Dictionary<int, ProfileCtrl.ChartTypes?>(0);

    /// <summary>
    /// Horizontal offset in pixels used to indent a sub-option panel under the checkbox that owns
    /// it.
    /// </summary>
    private static int indentSize = 16;

    /// <summary>
		/// This is the property that sets the reports configuration on this modal.
		/// </summary>
		/// <value>
		/// The report config.
		/// </value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public IReportConfig ReportConfig
    {
      get
      {
        // The backing field is used directly throughout this class. Assigning through the setter
        // instead would reload every control.
        return reportConfig_reallyPrivate;
      }
      set
      {
        // Store the config first, because OnNewReportConfig reads the field to fill the controls.
        this.reportConfig_reallyPrivate = value;
        // Refills every control from the new config. A null value clears the controls and disables
        // the panels.
        OnNewReportConfig();
      }
    }
    /// <summary>
    /// Every handler reads and writes this field directly. Null means no config: handlers then
    /// write nothing, and OnNewReportConfig disables the section panels.
    /// </summary>
    private IReportConfig reportConfig_reallyPrivate = null;

    /// <summary>
    /// Hidden from the Properties window like ReportConfig. Callers assign it at run time.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public IReportTemplateInfo TemplateInfo
    {
      get
      {
        return this.templateInfo;
      }
      set
      {
        // Template rules are applied only if a report config is already set. Set ReportConfig
        // first, otherwise this assignment has no effect on the controls.
        this.templateInfo = value;
        // Re-evaluates every report element against the new rules. A null template makes every
        // element optional, which re-enables rule-driven controls but leaves their ticks as they
        // are.
        OnNewTemplateInfo();
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public IReportHistoryManager ReportHistoryManager
    {
      get
      {
        return this.reportHistoryManager;
      }
      set
      {
        // Assigning the manager immediately binds its history lists to the selectors. A null
        // manager leaves the current bindings untouched.
        this.reportHistoryManager = value;
        SetControlHistories();
      }
    }

    /// <summary>
    /// Order matters here: culture lookup, then the designer layout, then translated captions, then
    /// the shared image folder. No config is loaded yet, so until ReportConfig is assigned the
    /// handlers write nothing.
    /// </summary>
    public ReportConfigurationCtrl()
    {
      languageLookup = new LanguageLookup();
      // Picks the closest supported language for the current thread and keeps its UI culture name
      // as a string.
      language = OSLanguageHandler
            .GetClosestSupportedLanguage(System.Threading.Thread.CurrentThread)
            .UICulture.ToString();

      // InitializeComponent must run before UpdateTranslations, because translation writes into
      // the controls it creates. This includes Items[1] of both colour selectors.
      InitializeComponent();
      UpdateTranslations();

      // Initialize the image folder for each image selector
      this.watermarkSelector.ImageFolder =
          SmartView.Properties.Settings.Default.VisibleLightImageFolder;
      // All three image selectors get the same stored folder setting. ImageFolderChanged keeps
      // them in step after the user changes it in any one of them.
      this.companyLogoSelector.ImageFolder =
          SmartView.Properties.Settings.Default.VisibleLightImageFolder;
      this.titlePageImageSelector.ImageFolder =
          SmartView.Properties.Settings.Default.VisibleLightImageFolder;
    }

    /// <summary>
    /// Standard handler pattern: a user change is copied into exactly one config flag, and only
    /// when a config is present.
    /// </summary>
    private void includePaletteCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // Both tests are needed. Without the first, loading would echo every value straight back
      // into the config. Without the second, there would be no object to write into.
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImagePalette = includePaletteCheckBox.Checked;
      }
    }

    /// <summary>
    /// Same guarded pattern for the infrared reference image flag.
    /// </summary>
    private void includeIRReferenceCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncIRReferenceImage =
          includeIRReferenceCheckBox.Checked;
      }
    }

    /// <summary>
    /// Unlike the plain handlers, this one also drives the enabled state of its radio-button panel.
    /// </summary>
    private void includeVLReferenceCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncVLReferenceImage =
          includeVLReferenceCheckBox.Checked;
      }

      // The radio-button panel follows the checkbox even while controls are being initialised.
      // This keeps the enabled state consistent with the loaded value.
      includeVisibleReferencePanel.Enabled = includeVLReferenceCheckBox.Checked;
    }

    /// <summary>
    /// Same guarded pattern for the infrared photo notes flag. The IRPhotoNotes template rule can
    /// force or lock this checkbox.
    /// </summary>
    private void includeIRPhotoNotesCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncIRPhotoNoteImage = includeIRPhotoNotesCheckBox.Checked;
      }
    }

    /// <summary>
    /// Writes the inspection summary flag. The InspectionSummary template rule governs the
    /// checkbox.
    /// </summary>
    private void includeInspectionSummaryCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncInspectionSummary = includeInspectionSummaryCheckBox.Checked;
      }
    }

    /// <summary>
    /// Besides writing IncHistogram, this gates the chart type combo box. That box writes ChartType
    /// separately through graphDisplayComboBox_SelectedIndexChanged.
    /// </summary>
    private void includeHistogramCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncHistogram = includeHistogramCheckBox.Checked;
      }

      // The chart-type choice is only meaningful when a graph is included, so it tracks the
      // checkbox even during initialisation.
      graphDisplayComboBox.Enabled = includeHistogramCheckBox.Checked;
    }

    /// <summary>
    /// The image info fields panel is enabled only while the table is included. Disabling the panel
    /// leaves the individual field flags in the config unchanged.
    /// </summary>
    private void includeImageInfoCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfo = includeImageInfoCheckBox.Checked;
      }

      // Also runs during loading, so loading IncImageInfo sets the panel state along with it.
      includeImageInfoPanel.Enabled = includeImageInfoCheckBox.Checked;
    }

    /// <summary>
    /// Writes the annotation table flag. The AnnotationTable template rule can force or lock it.
    /// </summary>
    private void includeAnnotationsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncAnnotationTable
          = includeAnnotationsCheckBox.Checked;
      }
    }

    /// <summary>
    /// Writes the table of contents flag, governed by the TableOfContents template rule.
    /// </summary>
    private void includeTOCCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncTableOfContents = includeTOCCheckBox.Checked;
      }
    }

    /// <summary>
    /// The _1 suffix is the name used by the event wiring in InitializeComponent. Renaming this
    /// method means changing that hookup too.
    /// </summary>
    private void includeReportSummaryCheckBox_CheckedChanged_1(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncReportSummary
          = includeReportSummaryCheckBox.Checked;
      }

      // Both the text box and the summary table are disabled when the report summary is excluded.
      summaryGroupBox.Enabled = includeReportSummaryCheckBox.Checked;
      // The summary table follows this checkbox, while OnNewTemplateInfo handles only the summary
      // labels and the RTF box.
      reportSummaryTableCtrl.Enabled = includeReportSummaryCheckBox.Checked;
    }

    /// <summary>
    /// DetailPageBreak is the config's name for the checkbox captioned with the new-page-per-image
    /// text. The SeparatePagePerImage template rule governs it.
    /// </summary>
    private void pageBreakCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.DetailPageBreak = pageBreakCheckBox.Checked;
      }
    }

    /// <summary>
    /// Writes NumberPages. The PageNumbers template rule can force or lock this checkbox.
    /// </summary>
    private void includePageNumbersCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.NumberPages = includePageNumbersCheckBox.Checked;
      }
    }

    /// <summary>
    /// The name lacks the CheckBox suffix, but the designer wires it to keepTablesTogetherCheckBox.
    /// </summary>
    private void keepTablesTogether_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.KeepTablesTogether =
          keepTablesTogetherCheckBox.Checked;
      }
    }

    /// <summary>
    /// Marker table switch. Its panel holds the six column checkboxes, which are disabled together
    /// with it.
    /// </summary>
    private void includeMarkersCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncMarkerTable
          = includeMarkersCheckBox.Checked;
      }

      // Also runs during loading, so the column panel always agrees with the loaded
      // IncMarkerTable.
      includeMarkersPanel.Enabled = includeMarkersCheckBox.Checked;
    }

    /// <summary>
    /// The column checkboxes live inside includeMarkersPanel. A user can only click them while the
    /// marker table is included.
    /// </summary>
    private void includeEmissivityColumnCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncEmissivityColumn
          = includeEmissivityColumnCheckBox.Checked;
      }
    }

    /// <summary>
    /// Writes the background temperature column flag. The MarkerTable template rule does not reach
    /// this column.
    /// </summary>
    private void includeBackgroundTemperatureColumnCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncBackgroundTemperatureColumn
          = includeBackgroundTemperatureColumnCheckBox.Checked;
      }
    }

    private void includeMinTempColumnCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncMinTempColumn
          = includeMinTempColumnCheckBox.Checked;
      }
    }

    private void includeAvgTempColumnCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncAverageTempColumn
          = includeAvgTempColumnCheckBox.Checked;
      }
    }

    private void includeMaxTempColumnCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncMaxTempColumn
          = includeMaxTempColumnCheckBox.Checked;
      }
    }

    /// <summary>
    /// The config calls this the sigma column. Its checkbox caption comes from the
    /// STANDARD_DEVIATION key.
    /// </summary>
    private void includeStdevColumnCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncSigmaColumn
          = includeStdevColumnCheckBox.Checked;
      }
    }

    /// <summary>
    /// Inclusion is carried by the image reference itself. There is no separate watermark flag, so
    /// a null Watermark means excluded.
    /// </summary>
    private void includeWatermarkCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Unchecking stores null rather than clearing the selector. Re-checking restores whatever
        // image the selector still holds.
        reportConfig_reallyPrivate.Watermark
          = (includeWatermarkCheckBox.Checked) ? watermarkSelector.Image : null;
      }
    }

    /// <summary>
    /// Picking an image implies the user wants it in the report, so the include checkbox is ticked.
    /// If the box was unchecked, its handler then writes the same image into the config again.
    /// </summary>
    private void watermarkSelector_ImageChanged(object sender, EventArgs e)
    {
      // The guard covers both the config write and the checkbox tick, so loading an image never
      // changes inclusion by itself.
      if (!initializingControls)
      {
        if (reportConfig_reallyPrivate != null)
        {
          // Written here as well as by the checkbox handler. If the box is already checked, its
          // CheckedChanged does not fire, and only this line stores the new image.
          reportConfig_reallyPrivate.Watermark = watermarkSelector.Image;
          // Only user picks mark the watermark for history. Images loaded from a config do not,
          // because of the initializingControls guard.
          watermarkImageHasChanged = true;
        }

        // This runs even when no config is set, so the checkbox reflects the choice. No config is
        // written in that case.
        includeWatermarkCheckBox.Checked = true;
      }
    }

    /// <summary>
    /// Toggling the override updates the config flag and then shows the effective colour. When
    /// checked, that is the config's own colour; when unchecked, it is the template default.
    /// </summary>
    private void overridePrimaryColorCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // Toggling with no config does nothing, not even a refresh of the shown colour.
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Tells primaryColorSelector_ColorChanged that the colour is being set from here, so it
        // does not re-tick the override box.
        handlingPrimaryColorOverrideChange = true;
        // ChangePrimaryColor is the config's override flag. PrimaryColor keeps its stored value
        // either way, so unticking and ticking again shows the user's colour again.
        reportConfig_reallyPrivate.ChangePrimaryColor = overridePrimaryColorCheckBox.Checked;
        // The selector is left alone if this was triggered by a colour pick, because the user's
        // colour is already shown. It is also left alone when unchecked with no template, since
        // there is no default to show.
        if (!handlingPrimaryColorChange
            && (overridePrimaryColorCheckBox.Checked || TemplateInfo != null))
        {
          // Setting the colour raises ColorChanged. The guard keeps that handler from storing the
          // shown colour in the config or marking it for the history, since the user only toggled
          // the box.
          bool origInitializingControls = initializingControls;
          initializingControls = true;
          // Example: with the override on, the config's PrimaryColor is shown. With it off and a
          // template set, TemplateInfo.Primary is shown even though the config still holds a
          // different colour.
          this.primaryColorSelector.Color =
              (overridePrimaryColorCheckBox.Checked)
              ? reportConfig_reallyPrivate.PrimaryColor
              : TemplateInfo.Primary;
          // Puts back the earlier guard value, so the ColorChanged handler reacts to later user
          // picks again.
          initializingControls = origInitializingControls;
        }
        // Cleared so that later user colour picks tick the override box again.
        handlingPrimaryColorOverrideChange = false;
      }
    }

    /// <summary>
    /// Choosing a colour stores it and, if the user made the change, turns the override on.
    /// Otherwise the chosen colour would be ignored in favour of the template.
    /// </summary>
    private void primaryColorSelector_ColorChanged(object sender, EventArgs e)
    {
      // Colour changes made from code, during loading or template refresh, are screened out here.
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Tells overridePrimaryColorCheckBox_CheckedChanged not to replace the colour just picked.
        handlingPrimaryColorChange = true;
        // The pick is stored even while the override box is still unticked. Ticking it below makes
        // the config use that colour.
        reportConfig_reallyPrivate.PrimaryColor = primaryColorSelector.Color;
        primaryColorHasChanged = true;
        // The initializingControls test repeats the outer condition and is always true at this
        // point.
        if (!handlingPrimaryColorOverrideChange
            && !initializingControls)
        {
          // Ticking raises overridePrimaryColorCheckBox_CheckedChanged. That handler sets
          // ChangePrimaryColor and, because handlingPrimaryColorChange is set, leaves the selector
          // showing the picked colour.
          overridePrimaryColorCheckBox.Checked = true;
        }
        handlingPrimaryColorChange = false;
      }
    }
    /// <summary>
    /// Secondary twin of the primary override handler, using TemplateInfo.Secondary as the fallback
    /// colour.
    /// </summary>
    private void overrideSecondaryColorCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Same guard scheme as the primary colour; see
        // overridePrimaryColorCheckBox_CheckedChanged.
        handlingSecondaryColorOverrideChange = true;
        // The config's SecondaryColor is not touched here. Only the override flag and the shown
        // colour change.
        reportConfig_reallyPrivate.ChangeSecondaryColor
          = overrideSecondaryColorCheckBox.Checked;
        if (! handlingSecondaryColorChange
            && (overrideSecondaryColorCheckBox.Checked || TemplateInfo != null))
        {
          // Shows the config's colour when the override is on, or the template's default when it
          // is off.
          bool origInitializingControls = initializingControls;
          initializingControls = true;
          // Example: unticking with a template shows TemplateInfo.Secondary, while the config's
          // SecondaryColor keeps the user's last pick for the next time the box is ticked.
          this.secondaryColorSelector.Color = (overrideSecondaryColorCheckBox.Checked)
              ? reportConfig_reallyPrivate.SecondaryColor
              : TemplateInfo.Secondary;
          initializingControls = origInitializingControls;
        }
        handlingSecondaryColorOverrideChange = false;
      }
    }

    /// <summary>
    /// Handles secondary colour picks made by the user or from history. Colours set from code while
    /// the guard is up are ignored.
    /// </summary>
    private void secondaryColorSelector_ColorChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Same scheme as primaryColorSelector_ColorChanged; a user pick turns the secondary
        // override on.
        handlingSecondaryColorChange = true;
        reportConfig_reallyPrivate.SecondaryColor = secondaryColorSelector.Color;
        secondaryColorHasChanged = true;
        if (!handlingSecondaryColorOverrideChange
            && !initializingControls)
        {
          // Ticking runs the override handler, which keeps the picked colour because
          // handlingSecondaryColorChange is set.
          overrideSecondaryColorCheckBox.Checked = true;
        }
        handlingSecondaryColorChange = false;
      }
    }

    /// <summary>
    /// Same include-by-reference scheme as the watermark. The Logo property is the only record of
    /// whether a logo is included.
    /// </summary>
    private void includeLogoCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Unchecking drops the logo from the config but keeps the selector's image, so re-checking
        // restores it.
        reportConfig_reallyPrivate.Logo
          = (includeLogoCheckBox.Checked) ? companyLogoSelector.Image : null;
      }
    }

    /// <summary>
    /// Picking a logo ticks the include box, which then writes the same image into the config.
    /// </summary>
    private void companyLogoSelector_ImageChanged(object sender, EventArgs e)
    {
      if (!initializingControls)
      {
        if (reportConfig_reallyPrivate != null)
        {
          // The logo is stored directly. The tick below fires includeLogoCheckBox_CheckedChanged
          // only if the box was unticked, and that handler then stores the same image.
          reportConfig_reallyPrivate.Logo
            = companyLogoSelector.Image;
          logoImageHasChanged = true;
        }

        // Ticking happens even with no config, so the checkbox still reflects the pick.
        includeLogoCheckBox.Checked = true;
      }
    }

    /// <summary>
    /// Title page image uses the same null-means-excluded convention as the logo and the watermark.
    /// </summary>
    private void includeTitlePageImageCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Unchecking stores null but keeps the selector's image, so re-checking restores it.
        reportConfig_reallyPrivate.TitlePageImage =
          (includeTitlePageImageCheckBox.Checked)
          ? titlePageImageSelector.Image
          : null;
      }
    }

    /// <summary>
    /// Picking a title page image implies inclusion, so the include box is ticked.
    /// </summary>
    private void titlePageImageSelector_ImageChanged(object sender, EventArgs e)
    {
      if (!initializingControls)
      {
        if (reportConfig_reallyPrivate != null)
        {
          // Stored directly, because an already ticked include box raises no CheckedChanged to do
          // it.
          reportConfig_reallyPrivate.TitlePageImage
            = titlePageImageSelector.Image;
          titlePageImageHasChanged = true;
        }

        // A pick ticks the include box even when no config is set. In that case the checkbox
        // handler writes nothing.
        includeTitlePageImageCheckBox.Checked = true;
      }
        
    }

    /// <summary>
    /// Text handlers copy each text change straight into the config. History is recorded later, all
    /// at once, by UpdateHistoriesFromControls.
    /// </summary>
    private void reportTitleSelector_TextChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.ReportTitle = reportTitleSelector.Text;
        // Setting the flag once is enough, because the history later records the final text in the
        // control, not every intermediate edit.
        reportTitleHasChanged = true;
      }	
    }

    /// <summary>
    /// Same pattern for the subtitle, governed together with its label by the ReportSubtitle
    /// template rule.
    /// </summary>
    private void reportSubtitleSelector_TextChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.ReportSubtitle = reportSubtitleSelector.Text;
        reportSubtitleHasChanged = true;
      }	
    }

    /// <summary>
    /// Same pattern for the company name, governed with its label by the CompanyName rule.
    /// </summary>
    private void companyNameSelector_TextChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.CompanyName = companyNameSelector.Text;
        companyNameHasChanged = true;
      }	
    }

    private void companyContactSelector_RtfChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // Stores Text, not RTF, even though this handler is raised by RtfChanged.
        reportConfig_reallyPrivate.CompanyContactInfo = companyContactSelector.Text;
        companyContactHasChanged = true;
      }
    }
	
    /// <summary>
    /// Same pattern for the client name, which the ClientName template rule can disable along with
    /// its label.
    /// </summary>
    private void clientNameSelector_TextChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.ClientName = clientNameSelector.Text;
        clientNameHasChanged = true;
      }	
    }

    /// <summary>
    /// Like the company contact handler, this one is raised by RtfChanged but stores plain Text.
    /// </summary>
    private void clientContactSelector_RtfChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.ClientContactInfo = clientContactSelector.Text;
        clientContactHasChanged = true;
      }
    }
	
    /// <summary>
    /// The designer wires this to the selector's RtfChanged event, despite the TextChanged in its
    /// name.
    /// </summary>
    private void reportSummarySelector_TextChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // The summary is kept in both plain text and RTF. The RTF is what OnNewReportConfig
        // reloads into the control.
        reportConfig_reallyPrivate.ReportSummaryText =
          reportSummarySelector.Text;
        reportConfig_reallyPrivate.ReportSummaryRTF =
          reportSummarySelector.Rtf;
        reportSummaryHasChanged = true;
      }
    }

    /// <summary>
    /// The header text is stored as plain Text. The PageHeader rule can disable this box and its
    /// label.
    /// </summary>
    private void pageHeaderSelector_TextChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.PageHeader = pageHeaderSelector.Text;
        pageHeaderHasChanged = true;
      }
    }

    /// <summary>
    /// Same for the footer, governed by the PageFooter template rule.
    /// </summary>
    private void pageFooterSelector_TextChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.PageFooter = pageFooterSelector.Text;
        pageFooterHasChanged = true;
      }
    }

    /// <summary>
    /// When the user changes the image folder in an image selector then the 
    /// changes are applied to all of the image selectors.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ImageFolderChanged(object sender, EventArgs e)
    {
        // The cast screens out senders that are not image selectors. All three image selectors are
        // wired to this handler.
        ImageBoxWithHistory imageBox = sender as ImageBoxWithHistory;
        if (imageBox != null)
        {
            // The new folder is first saved to the application settings, then copied back into
            // every selector, including the one that raised the event.
            SmartView.Properties.Settings.Default.VisibleLightImageFolder = imageBox.ImageFolder;

            this.watermarkSelector.ImageFolder =
                SmartView.Properties.Settings.Default.VisibleLightImageFolder;
            this.companyLogoSelector.ImageFolder =
                SmartView.Properties.Settings.Default.VisibleLightImageFolder;
            this.titlePageImageSelector.ImageFolder =
                SmartView.Properties.Settings.Default.VisibleLightImageFolder;
        }
    }

    /// <summary>
    /// Title page inclusion switch. The TitlePage template rule can force or lock it.
    /// </summary>
    private void includeTitlePageCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        // The title page group box follows the checkbox even during initialisation, so its enabled
        // state matches the loaded value.
        reportConfig_reallyPrivate.IncTitlePage = includeTitlePageCheckBox.Checked;
      }

      titlePageGroupBox.Enabled = includeTitlePageCheckBox.Checked;
    }

    /// <summary>
    /// There is no handler for the paired "infrared only" button. Its state is implied, because the
    /// two buttons are mutually exclusive in their panel.
    /// </summary>
    private void useViewSettingsMainImageRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      // Only this button's handler writes UseViewStateMainImage. Choosing the infrared-only button
      // unchecks this one, and the false value reaches the config through this same handler.
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.UseViewStateMainImage 
          = useViewSettingsMainImageRadioButton.Checked;
      }
    }

    /// <summary>
    /// The paired "visible light only" button has no handler. Its state is the inverse of this one.
    /// </summary>
    private void useViewSettingsVisibleReferenceRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      // Choosing visible light only unchecks this button, so the false value reaches
      // UseViewStateVLImage through this handler.
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.UseViewStateVLImage
          = useViewSettingsVisibleReferenceRadioButton.Checked;
      }
    }

    /// <summary>
    /// The main image is always included and its checkbox is disabled, so only the panel state is
    /// touched here and the config is never written.
    /// </summary>
    private void includeMainImage_CheckedChanged(object sender, EventArgs e)
    {
      // Unlike the other checkbox handlers, the panel is updated only outside initialisation.
      // OnNewReportConfig enables the panel explicitly.
      if (!initializingControls)
      {
        // The panel holds the two main image radio buttons. OnNewReportConfig keeps it enabled
        // while a config is loaded.
        includeMainImagePanel.Enabled = includeMainImageCheckBox.Checked;
      }
    }

    /// <summary>
    /// Each image info field handler mirrors one checkbox into one IncImageInfo flag. The boxes sit
    /// inside includeImageInfoPanel, which is disabled while the table is excluded.
    /// </summary>
    private void imageInfoEmissivityCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoEmissivity
          = imageInfoEmissivityCheckBox.Checked;
      }
    }

    private void imageInfoBackgroundCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoBackgroundTemp
          = imageInfoBackgroundCheckBox.Checked;
      }
    }

    private void imageInfoTransmissionCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls
          && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoTransmission
          = imageInfoTransmissionCheckBox.Checked;
      }
    }

    private void imageInfoAverageCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoAverageTemp = imageInfoAverageCheckBox.Checked;
      }
    }

    private void imageInfoRangeCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        // The image range field, one of the boxes the ImageInfoTable rule relaxes to optional
        // unless the whole table is Never.
        reportConfig_reallyPrivate.IncImageInfoImageRange = imageInfoRangeCheckBox.Checked;
      }
    }

    private void imageInfoTimeCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoTime = imageInfoTimeCheckBox.Checked;
      }
    }

    private void imageInfoFileNameCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        // The config names this flag a file location, and the checkbox caption uses the
        // FILE_LOCATION key.
        reportConfig_reallyPrivate.IncImageInfoFileLocation
          = imageInfoFileNameCheckBox.Checked;
      }
    }

    private void imageInfoModelCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoCameraModel
          = imageInfoModelCheckBox.Checked;
      }
    }

    private void imageInfoCameraSNCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoCameraSerialNumber
          = imageInfoCameraSNCheckBox.Checked;
      }
    }

    private void imageInfoManufacturerCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoManufacturer
          = imageInfoManufacturerCheckBox.Checked;
      }
    }

    private void imageInfoCalibrationCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoCalibrationRange
          = imageInfoCalibrationCheckBox.Checked;
      }
    }

    private void imageInfoLensDescCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoLensDescription
          = imageInfoLensDescCheckBox.Checked;
      }
    }

    private void imageInfoLensSNCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoLensSerialNum
          = imageInfoLensSNCheckBox.Checked;
      }
    }

    private void imageInfoOcaVersionCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoOCAVersion
          = imageInfoOcaVersionCheckBox.Checked;
      }
    }

    private void imageInfoDspVersionCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoDSPVersion
          = imageInfoDspVersionCheckBox.Checked;
      }
    }

    private void imageInfoCompassCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoCompass
          = imageInfoCompassCheckBox.Checked;
      }
    }

    private void imageInfoGPSCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoGPS
          = imageInfoGPSCheckBox.Checked;
      }
    }

    private void imageInfoAirTempAdjustmentCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoAirTemperatureAdjustment
          = imageInfoAirTempAdjustmentCheckBox.Checked;
      }
    }

    private void imageInfoHumidityAdjustmentCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoHumidityAdjustment
          = imageInfoHumidityAdjustmentCheckBox.Checked;
      }
    }

    private void imageInfoSelmetraWirelessMeasurementsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        // Writes the wireless device measurements flag. Its caption comes from a dedicated
        // language key in UpdateTranslations.
        reportConfig_reallyPrivate.IncImageInfoSelmetraWirelessDeviceMeasurements
          = imageInfoSelmetraWirelessMeasurementsCheckBox.Checked;
      }
    }

    private void imageInfoSeverityCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        reportConfig_reallyPrivate.IncImageInfoSeverity
          = imageInfoSeverityCheckBox.Checked;
      }
    }

    private void reportSummaryTableCtrl_SummaryFieldsChanged(object sender, EventArgs e)
    {
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        // The table control's summary is stored only if it is a ReportSummary. Any other type
        // becomes null.
        reportConfig_reallyPrivate.ReportSummaryTable
          = reportSummaryTableCtrl.ReportSummary as ReportSummary;
        reportSummaryTableHasChanged = true;
      }
    }

    /// <summary>
    /// Makes sure that the radio buttons that follow certain checkboxes
    /// are visually indented.
    /// </summary>
    private void OnIncludeMainImageMoved(object sender, EventArgs e)
    {
      // Runs on the checkbox's Move event, so the panel is placed again whenever layout moves the
      // checkbox that owns it.
      IndentRadioButtonPanel(includeMainImagePanel, includeMainImageCheckBox);
    }

    private void OnIncludeVLReferenceMoved(object sender, EventArgs e)
    {
      // Keeps the visible reference radio buttons indented under their checkbox.
      IndentRadioButtonPanel(includeVisibleReferencePanel, includeVLReferenceCheckBox);
    }

    private void OnIncludeMarkerTableMoved(object sender, EventArgs e)
    {
      // Keeps the marker column panel indented under the marker table checkbox.
      IndentRadioButtonPanel(includeMarkersPanel, includeMarkersCheckBox);
    }

    private void OnIncludeImageInfoMoved(object sender, EventArgs e)
    {
      // Keeps the image info field panel indented under its checkbox.
      IndentRadioButtonPanel(includeImageInfoPanel, includeImageInfoCheckBox);
    }

    /// <summary>
    /// Looks up the chart type for the chosen row. Index 0 maps to null. An index of -1 (no
    /// selection) is not in the map, so the indexer would throw.
    /// </summary>
    private void graphDisplayComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Changes made while loading are ignored, so clearing the items and setting SelectedIndex in
      // OnNewReportConfig never writes ChartType.
      if (!initializingControls && reportConfig_reallyPrivate != null)
      {
        // Example: choosing row 3 stores ChartTypes.YProfile, and choosing row 0 stores null.
        reportConfig_reallyPrivate.ChartType =
          graphDisplayComboBoxMapping[graphDisplayComboBox.SelectedIndex];
      }
    }

    /// <summary>
    /// This method initializes the control state to mimic the contents of the current
    /// report configuration (manifested in reportConfig_reallyPrivate).
    /// </summary>
    private void OnNewReportConfig()
    {
      // The earlier value is put back at the end, rather than forcing false.
      bool origInitializingControls = initializingControls;
      initializingControls = true;

      // The items and the map are rebuilt in the same order. Each Add returns the new row's index,
      // which becomes the map key. For example: blank is 0, Line is 1, X profile is 2, Y profile
      // is 3, Histogram is 4 and Surface is 5.
      this.graphDisplayComboBox.Items.Clear();
      // After Clear, Add returns 0 for the blank entry, and each later Add returns the next index.
      int graphDisplayTypeIndex = this.graphDisplayComboBox.Items.Add(String.Empty);
      // The blank first entry stands for "no chart type" and matches a null ChartType in the
      // config.
      this.graphDisplayComboBoxMapping[graphDisplayTypeIndex] = null;

      // A new lookup object translates the five chart names by key, using the current UI culture.
      LanguageLookup lookup = new LanguageLookup();
      String translation = lookup.GetTranslation("LINE",
       LanguageLookup.CurrentUICulture);
      // Falls back to the English text when the current UI culture has no translation for the key.
      if (translation == null)
      {
        translation = lookup.GetTranslation("LINE", "en");
      }
      // Example: if LINE has no translation in the current culture, the English text is added as
      // row 1.
      graphDisplayTypeIndex = this.graphDisplayComboBox.Items.Add(translation);
      // Assigning through the indexer overwrites an existing key. Repeated rebuilds therefore keep
      // exactly keys 0 to 5.
      this.graphDisplayComboBoxMapping[graphDisplayTypeIndex] = ProfileCtrl.ChartTypes.Line;

      translation = lookup.GetTranslation("X_PROFILE",
        LanguageLookup.CurrentUICulture);
      if (translation == null)
      {
        translation = lookup.GetTranslation("X_PROFILE", "en");
      }
      // Row 2 is the X profile chart type, with the same English fallback.
      graphDisplayTypeIndex = this.graphDisplayComboBox.Items.Add(translation);
      this.graphDisplayComboBoxMapping[graphDisplayTypeIndex] = ProfileCtrl.ChartTypes.XProfile;

      translation = lookup.GetTranslation("Y_PROFILE",
        LanguageLookup.CurrentUICulture);
      if (translation == null)
      {
        translation = lookup.GetTranslation("Y_PROFILE", "en");
      }
      // Row 3 is the Y profile chart type.
      graphDisplayTypeIndex = this.graphDisplayComboBox.Items.Add(translation);
      this.graphDisplayComboBoxMapping[graphDisplayTypeIndex] = ProfileCtrl.ChartTypes.YProfile;

      translation = lookup.GetTranslation("HISTOGRAM",
        LanguageLookup.CurrentUICulture);
      if (translation == null)
      {
        translation = lookup.GetTranslation("HISTOGRAM", "en");
      }
      // Row 4 is the histogram chart type.
      graphDisplayTypeIndex = this.graphDisplayComboBox.Items.Add(translation);
      this.graphDisplayComboBoxMapping[graphDisplayTypeIndex] = ProfileCtrl.ChartTypes.Histogram;

      translation = lookup.GetTranslation("SURFACE",
        LanguageLookup.CurrentUICulture);
      if (translation == null)
      {
        translation = lookup.GetTranslation("SURFACE", "en");
      }
      // Row 5, the last row, is the surface chart type.
      graphDisplayTypeIndex = this.graphDisplayComboBox.Items.Add(translation);
      this.graphDisplayComboBoxMapping[graphDisplayTypeIndex] = ProfileCtrl.ChartTypes.Surface;

      // A null config leaves every control cleared and disables the panels that hold them.
      bool atLeastOneControlEnabled = (reportConfig_reallyPrivate != null);
      // With a config, every section panel is enabled, and this same value sets the panels'
      // Enabled state below.
      if (atLeastOneControlEnabled)
      {
        // Setting Checked raises each CheckedChanged. The handlers skip config writes here but
        // still update their dependent panels, so those panels match the loaded flags.
        includeTitlePageCheckBox.Checked = reportConfig_reallyPrivate.IncTitlePage;

        // The main image is never optional here. The checkbox is forced on and locked, and its
        // sub-options are enabled.
        includeMainImageCheckBox.Checked = true; // Always include main image
        includeMainImageCheckBox.Enabled = false;
        includeMainImagePanel.Enabled = true;
        // The radio buttons are set as a pair from one flag, so exactly one of them ends up
        // checked.
        useViewSettingsMainImageRadioButton.Checked
          = reportConfig_reallyPrivate.UseViewStateMainImage;
        // When the flag is false, only this second assignment selects a button, because setting
        // the first button to false selects nothing.
        infraredOnlyMainImageRadioButton.Checked
          = ! reportConfig_reallyPrivate.UseViewStateMainImage;
        includePaletteCheckBox.Checked = reportConfig_reallyPrivate.IncImagePalette;
        includeIRPhotoNotesCheckBox.Checked = reportConfig_reallyPrivate.IncIRPhotoNoteImage;
        includeInspectionSummaryCheckBox.Checked = reportConfig_reallyPrivate.IncInspectionSummary;
        includeIRReferenceCheckBox.Checked = reportConfig_reallyPrivate.IncIRReferenceImage;
        includeVLReferenceCheckBox.Checked = reportConfig_reallyPrivate.IncVLReferenceImage;
        useViewSettingsVisibleReferenceRadioButton.Checked
          = reportConfig_reallyPrivate.UseViewStateVLImage;
        // Same pairing for the visible reference buttons. When UseViewStateVLImage is false, this
        // line checks visible light only.
        visibleOnlyVisibleReferenceRadioButton.Checked
          = ! reportConfig_reallyPrivate.UseViewStateVLImage;
        // Loading IncHistogram also enables or disables the chart combo box through its handler.
        includeHistogramCheckBox.Checked = reportConfig_reallyPrivate.IncHistogram;
        includeAnnotationsCheckBox.Checked = reportConfig_reallyPrivate.IncAnnotationTable;
        includeTOCCheckBox.Checked = reportConfig_reallyPrivate.IncTableOfContents;
        // Loading IncReportSummary also sets the enabled state of the summary group box and table
        // through its handler.
        includeReportSummaryCheckBox.Checked = reportConfig_reallyPrivate.IncReportSummary;
        pageBreakCheckBox.Checked = reportConfig_reallyPrivate.DetailPageBreak;
        includePageNumbersCheckBox.Checked = reportConfig_reallyPrivate.NumberPages;
        keepTablesTogetherCheckBox.Checked = reportConfig_reallyPrivate.KeepTablesTogether;
        // Loading IncMarkerTable also enables or disables the column panel through its handler.
        includeMarkersCheckBox.Checked = reportConfig_reallyPrivate.IncMarkerTable;
        includeEmissivityColumnCheckBox.Checked
          = reportConfig_reallyPrivate.IncEmissivityColumn;
        includeBackgroundTemperatureColumnCheckBox.Checked
          = reportConfig_reallyPrivate.IncBackgroundTemperatureColumn;
        includeMinTempColumnCheckBox.Checked = reportConfig_reallyPrivate.IncMinTempColumn;
        includeAvgTempColumnCheckBox.Checked = reportConfig_reallyPrivate.IncAverageTempColumn;
        includeMaxTempColumnCheckBox.Checked = reportConfig_reallyPrivate.IncMaxTempColumn;
        includeStdevColumnCheckBox.Checked = reportConfig_reallyPrivate.IncSigmaColumn;
        // Loading IncImageInfo also enables or disables the field panel through its handler.
        includeImageInfoCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfo;
        imageInfoAverageCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoAverageTemp;
        imageInfoBackgroundCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoBackgroundTemp;
        imageInfoTransmissionCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoTransmission;
        imageInfoCalibrationCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoCalibrationRange;
        imageInfoCameraSNCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoCameraSerialNumber;
        imageInfoDspVersionCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoDSPVersion;
        imageInfoCompassCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoCompass;
        imageInfoGPSCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoGPS;
        imageInfoAirTempAdjustmentCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoAirTemperatureAdjustment;
        imageInfoHumidityAdjustmentCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoHumidityAdjustment;
        imageInfoSelmetraWirelessMeasurementsCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoSelmetraWirelessDeviceMeasurements;
        imageInfoSeverityCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoSeverity;
        imageInfoEmissivityCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoEmissivity;
        imageInfoFileNameCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoFileLocation;
        imageInfoLensDescCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoLensDescription;
        imageInfoLensSNCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoLensSerialNum;
        imageInfoManufacturerCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoManufacturer;
        imageInfoModelCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoCameraModel;
        imageInfoOcaVersionCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoOCAVersion;
        imageInfoRangeCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoImageRange;
        imageInfoTimeCheckBox.Checked = reportConfig_reallyPrivate.IncImageInfoTime;
        // A null watermark means "not included". The selector is cleared by index instead of being
        // given a null image.
        if (reportConfig_reallyPrivate.Watermark == null)
        {
          includeWatermarkCheckBox.Checked = false;
          // With an index of -1 the selector shows no image. Any ImageChanged it raises is ignored
          // during loading.
          watermarkSelector.SelectedIndex = -1;
        }
        else
        {
          includeWatermarkCheckBox.Checked = true;
          // The checkbox is ticked first. Its handler is inert while loading, so the order only
          // matters for what is shown.
          watermarkSelector.Image = reportConfig_reallyPrivate.Watermark;
        }
        // Shows the config's own colour when its override is on. Otherwise it shows the template
        // default, or keeps the current colour when there is no template.
        overridePrimaryColorCheckBox.Checked = reportConfig_reallyPrivate.ChangePrimaryColor;
        if (reportConfig_reallyPrivate.ChangePrimaryColor)
        {
          // Example: with ChangePrimaryColor false and a template present, the override box is
          // unticked and the template's primary colour is shown, while the config's PrimaryColor
          // is not changed.
          primaryColorSelector.Color = reportConfig_reallyPrivate.PrimaryColor;
        }
        else if (TemplateInfo != null)
        {
          primaryColorSelector.Color = TemplateInfo.Primary;
        }
        // Same rules for the secondary colour: the config colour when overridden, otherwise the
        // template's secondary colour when a template exists.
        overrideSecondaryColorCheckBox.Checked = reportConfig_reallyPrivate.ChangeSecondaryColor;
        if (reportConfig_reallyPrivate.ChangeSecondaryColor)
        {
          secondaryColorSelector.Color = reportConfig_reallyPrivate.SecondaryColor;
        }
        else if (TemplateInfo != null)
        {
          secondaryColorSelector.Color = TemplateInfo.Secondary;
        }
        // Logo and title page image follow the watermark's convention: null means excluded, and
        // the selector is cleared by index.
        if (reportConfig_reallyPrivate.Logo == null)
        {
          includeLogoCheckBox.Checked = false;
          companyLogoSelector.SelectedIndex = -1;
        }
        else
        {
          includeLogoCheckBox.Checked = true;
          companyLogoSelector.Image = reportConfig_reallyPrivate.Logo;
        }
        if (reportConfig_reallyPrivate.TitlePageImage == null)
        {
          includeTitlePageImageCheckBox.Checked = false;
          titlePageImageSelector.SelectedIndex = -1;
        }
        else
        {
          includeTitlePageImageCheckBox.Checked = true;
          titlePageImageSelector.Image = reportConfig_reallyPrivate.TitlePageImage;
        }
        // Text assignments raise the change handlers. These are inert here, so neither the config
        // nor the history flags change.
        reportTitleSelector.Text = reportConfig_reallyPrivate.ReportTitle;
        reportSubtitleSelector.Text = reportConfig_reallyPrivate.ReportSubtitle;
        companyNameSelector.Text = reportConfig_reallyPrivate.CompanyName;
        // Contact fields are loaded as plain Text, which matches what their handlers store.
        companyContactSelector.Text = reportConfig_reallyPrivate.CompanyContactInfo;
        clientNameSelector.Text = reportConfig_reallyPrivate.ClientName;
        clientContactSelector.Text = reportConfig_reallyPrivate.ClientContactInfo;
        // The summary is restored from its RTF form, so any formatting survives.
        reportSummarySelector.Rtf = reportConfig_reallyPrivate.ReportSummaryRTF;
        pageHeaderSelector.Text = reportConfig_reallyPrivate.PageHeader;
        pageFooterSelector.Text = reportConfig_reallyPrivate.PageFooter;
        // Edits in the table come back to the config through
        // reportSummaryTableCtrl_SummaryFieldsChanged.
        reportSummaryTableCtrl.ReportSummary = reportConfig_reallyPrivate.ReportSummaryTable;
        // Selects the combo row whose mapped chart type equals the config's. The first match wins.
        // If nothing matches, the previous selection stays, since Items.Clear has reset it to -1.
        foreach (KeyValuePair<int, ProfileCtrl.ChartTypes?> pair in
          this.graphDisplayComboBoxMapping)
        {
          // Both sides are nullable, so the second test on its own already treats null as equal to
          // null. The first test spells that case out.
          if ((pair.Value == null && reportConfig_reallyPrivate.ChartType == null)
              || (pair.Value == reportConfig_reallyPrivate.ChartType))
          {
            // Example: a ChartType of Histogram matches key 4, so row 4 is selected.
            this.graphDisplayComboBox.SelectedIndex = pair.Key;
            break;
          }
        }
      }
      else
      {
        // No config: every control is cleared to its empty state, and the section panels are
        // disabled below.
        includeTitlePageCheckBox.Checked = false;
        // Both radio buttons are cleared, so no main image mode is shown while there is no config.
        useViewSettingsMainImageRadioButton.Checked = false;
        infraredOnlyMainImageRadioButton.Checked = false;
        includePaletteCheckBox.Checked = false;
        includeIRReferenceCheckBox.Checked = false;
        includeVLReferenceCheckBox.Checked = false;
        useViewSettingsVisibleReferenceRadioButton.Checked = false;
        visibleOnlyVisibleReferenceRadioButton.Checked = false;
        includeHistogramCheckBox.Checked = false;
        includeAnnotationsCheckBox.Checked = false;
        includeTOCCheckBox.Checked = false;
        includeReportSummaryCheckBox.Checked = false;
        pageBreakCheckBox.Checked = false;
        includePageNumbersCheckBox.Checked = false;
        includeMarkersCheckBox.Checked = false;
        includeEmissivityColumnCheckBox.Checked = false;
        includeMinTempColumnCheckBox.Checked = false;
        includeAvgTempColumnCheckBox.Checked = false;
        includeMaxTempColumnCheckBox.Checked = false;
        includeStdevColumnCheckBox.Checked = false;
        includeImageInfoCheckBox.Checked = false;
        imageInfoAverageCheckBox.Checked = false;
        imageInfoBackgroundCheckBox.Checked = false;
        imageInfoTransmissionCheckBox.Checked = false;
        imageInfoCalibrationCheckBox.Checked = false;
        imageInfoCameraSNCheckBox.Checked = false;
        imageInfoDspVersionCheckBox.Checked = false;
        imageInfoCompassCheckBox.Checked = false;
        imageInfoGPSCheckBox.Checked = false;
        imageInfoAirTempAdjustmentCheckBox.Checked = false;
        imageInfoHumidityAdjustmentCheckBox.Checked = false;
        imageInfoSelmetraWirelessMeasurementsCheckBox.Checked = false;
        imageInfoSeverityCheckBox.Checked = false;
        imageInfoEmissivityCheckBox.Checked = false;
        imageInfoTransmissionCheckBox.Checked = false;
        imageInfoFileNameCheckBox.Checked = false;
        imageInfoLensDescCheckBox.Checked = false;
        imageInfoLensSNCheckBox.Checked = false;
        imageInfoManufacturerCheckBox.Checked = false;
        imageInfoModelCheckBox.Checked = false;
        imageInfoOcaVersionCheckBox.Checked = false;
        imageInfoRangeCheckBox.Checked = false;
        imageInfoTimeCheckBox.Checked = false;
        includeWatermarkCheckBox.Checked = false;
        // Without a config, the image selectors are cleared with a null image. When a config
        // simply has no image, SelectedIndex -1 is used instead.
        watermarkSelector.Image = null;
        overridePrimaryColorCheckBox.Checked = false;
        // Transparent stands for no colour while there is no config.
        primaryColorSelector.Color = Color.Transparent;
        overrideSecondaryColorCheckBox.Checked = false;
        secondaryColorSelector.Color = Color.Transparent;
        includeLogoCheckBox.Checked = false;
        companyLogoSelector.Image = null;
        includeTitlePageImageCheckBox.Checked = false;
        titlePageImageSelector.Image = null;
        reportTitleSelector.Text = null;
        reportSubtitleSelector.Text = null;
        companyNameSelector.Text = null;
        // Contact boxes are cleared through Rtf here, though they are loaded through Text when a
        // config exists.
        companyContactSelector.Rtf = null;
        clientNameSelector.Text = null;
        clientContactSelector.Rtf = null;
        reportSummarySelector.Rtf = null;
        pageHeaderSelector.Text = null;
        pageFooterSelector.Text = null;
        // An empty summary is given rather than null, so the table control always has an object to
        // show.
        reportSummaryTableCtrl.ReportSummary = new ReportSummary();
        // Selects the blank "no chart" row. The handler does not run its body here, because
        // initialisation is in progress and there is no config.
        graphDisplayComboBox.SelectedIndex = 0;
      }

      // Enabled only when a config exists. Panels cascade their state to every child control.
      this.titlePagePanel.Enabled = atLeastOneControlEnabled;
      // The layout page's two columns cascade the disabled state to every checkbox, panel and the
      // chart combo box they hold.
      this.leftColumnPanel.Enabled = atLeastOneControlEnabled;
      this.rightColumnPanel.Enabled = atLeastOneControlEnabled;
      this.appearancePanel.Enabled = atLeastOneControlEnabled;
      this.summaryPanel.Enabled = atLeastOneControlEnabled;

      // Setting controls above went through the guarded handlers, but these flags are cleared as
      // well. A freshly loaded config therefore never counts as user input for the history.
      reportTitleHasChanged = false;
      reportSubtitleHasChanged = false;
      companyNameHasChanged = false;
      companyContactHasChanged = false;
      clientNameHasChanged = false;
      clientContactHasChanged = false;
      pageHeaderHasChanged = false;
      pageFooterHasChanged = false;
      reportSummaryHasChanged = false;
      primaryColorHasChanged = false;
      secondaryColorHasChanged = false;
      normalFontHasChanged = false;
      heading1FontHasChanged = false;
      heading2FontHasChanged = false;
      heading3FontHasChanged = false;
      titlePageImageHasChanged = false;
      logoImageHasChanged = false;
      watermarkImageHasChanged = false;
      reportSummaryTableHasChanged = false;

      // Putting back the saved value keeps an outer guard in force if one was already set.
      initializingControls = origInitializingControls;
    }

    /// <summary>
    /// This method initializes the control state based upon the current
    /// template info (manifested in templateInfo), but only if the current
    /// configuration info (manifested in reportConfig_reallyPrivate) is non-null.
    /// </summary>
    private void OnNewTemplateInfo()
    {
      // The rules are skipped entirely when no config is set, because the panels are disabled
      // anyway.
      bool initialConfig = (reportConfig_reallyPrivate != null);
      if (initialConfig)
      {
        // A missing template turns every rule into OptionalDefaultNo. That re-enables locked
        // controls but neither checks nor unchecks them.
        bool templateIsSelected = (templateInfo != null);
        // Every enum value is visited. Values without a case below change nothing.
        foreach (ReportElements reportElt in Enum.GetValues(typeof(ReportElements)))
        {
          // Without a template every element is treated as optional, so all controls are enabled
          // and keep their current values.
          ReportInclusion incElt = ReportInclusion.OptionalDefaultNo;
          if (templateIsSelected)
          {
            // The template lookup holds a value for each element, which is cast to
            // ReportInclusion. An element missing from it would not yield a default here.
            incElt = (ReportInclusion) templateInfo.ReportElements[reportElt];
          }
          // Each case maps one element to its controls. Checkboxes go through the CheckBox
          // overload, which can force a tick; labels and selectors go through the Control
          // overload, which only enables or disables.
          switch (reportElt)
          {
            case ReportElements.AnnotationTable:
              SetControlState(includeAnnotationsCheckBox, incElt);
              break;

            case ReportElements.ClientAddress:
              // A Never rule disables both the label and the selector. Always leaves both
              // editable.
              SetControlState(clientContactLabel, incElt);
              SetControlState(clientContactSelector, incElt);
              break;

            case ReportElements.ClientName:
              SetControlState(clientNameLabel, incElt);
              SetControlState(clientNameSelector, incElt);
              break;

            case ReportElements.CompanyAddress:
              SetControlState(companyContactLabel, incElt);
              SetControlState(companyContactSelector, incElt);
              break;

            case ReportElements.CompanyName:
              SetControlState(companyNameLabel, incElt);
              SetControlState(companyNameSelector, incElt);
              break;

            case ReportElements.ConfigurableColors:
              // Forcing an override box runs its handler, because no guard is up here. That
              // handler updates ChangePrimaryColor or ChangeSecondaryColor and the shown colour.
              SetControlState(overridePrimaryColorCheckBox, incElt);
              SetControlState(primaryColorSelector, incElt);
              SetControlState(overrideSecondaryColorCheckBox, incElt);
              SetControlState(secondaryColorSelector, incElt);
              // Colours shown are refreshed to the new template's defaults, but only where the
              // config does not override them.
              if (templateIsSelected)
              {
                // The guard stops the colour handlers from writing template colours into the
                // config as user overrides and from ticking the override boxes.
                bool origInitializingControls = initializingControls;
                initializingControls = true;
                // Example: ChangePrimaryColor true keeps the user's colour on screen, while false
                // shows the new template's Primary.
                if (!reportConfig_reallyPrivate.ChangePrimaryColor)
                {
                  primaryColorSelector.Color = templateInfo.Primary;
                }
                if (!reportConfig_reallyPrivate.ChangeSecondaryColor)
                {
                  secondaryColorSelector.Color = templateInfo.Secondary;
                }
                initializingControls = origInitializingControls;
              }
              break;

            case ReportElements.Histogram:
              SetControlState(includeHistogramCheckBox, incElt);
              break;

            case ReportElements.ImageInfoTable:
              // The table checkbox gets the unchanged rule before it is relaxed for the fields
              // below.
              SetControlState(includeImageInfoCheckBox, incElt);
              // The table itself may be forced, but its fields remain user choices unless the
              // whole table is excluded, in which case they are disabled and unchecked too.
              if (incElt != ReportInclusion.Never)
              {
                // OptionalDefaultNo only enables the field boxes. It does not check or uncheck
                // them.
                incElt = ReportInclusion.OptionalDefaultNo; // sub-elements are optionl
              }
              SetControlState(imageInfoAverageCheckBox, incElt);
              SetControlState(imageInfoBackgroundCheckBox, incElt);
              SetControlState(imageInfoTransmissionCheckBox, incElt);
              SetControlState(imageInfoCalibrationCheckBox, incElt);
              SetControlState(imageInfoCameraSNCheckBox, incElt);
              SetControlState(imageInfoDspVersionCheckBox, incElt);
              SetControlState(imageInfoCompassCheckBox, incElt);
              SetControlState(imageInfoGPSCheckBox, incElt);
              SetControlState(imageInfoAirTempAdjustmentCheckBox, incElt);
              SetControlState(imageInfoHumidityAdjustmentCheckBox, incElt);
              SetControlState(imageInfoSelmetraWirelessMeasurementsCheckBox, incElt);
              SetControlState(imageInfoSeverityCheckBox, incElt);
              SetControlState(imageInfoEmissivityCheckBox, incElt);
              SetControlState(imageInfoFileNameCheckBox, incElt);
              SetControlState(imageInfoLensDescCheckBox, incElt);
              SetControlState(imageInfoLensSNCheckBox, incElt);
              SetControlState(imageInfoManufacturerCheckBox, incElt);
              SetControlState(imageInfoModelCheckBox, incElt);
              SetControlState(imageInfoOcaVersionCheckBox, incElt);
              SetControlState(imageInfoRangeCheckBox, incElt);
              SetControlState(imageInfoTimeCheckBox, incElt);
              break;

            case ReportElements.ImagePalette:
              SetControlState(includePaletteCheckBox, incElt);
              break;

            case ReportElements.IRReferenceImage:
              SetControlState(includeIRReferenceCheckBox, incElt);
              break;

            case ReportElements.Logo:
              SetControlState(includeLogoCheckBox, incElt);
              // Under Never, the logo checkbox is unticked, which sets Logo to null through its
              // handler, and the selector is disabled.
              SetControlState(companyLogoSelector, incElt);
              break;

            case ReportElements.MainImage:
              // A MainImage rule of Always or Never changes this checkbox, which OnNewReportConfig
              // otherwise keeps checked and disabled.
              SetControlState(includeMainImageCheckBox, incElt);
              break;

            case ReportElements.MarkerTable:
              // The marker table checkbox gets the unchanged rule. The columns below get the
              // relaxed one.
              SetControlState(includeMarkersCheckBox, incElt);
              // Same pattern as ImageInfoTable: marker table columns stay optional unless the
              // table is Never.
              if (incElt != ReportInclusion.Never)
              {
                incElt = ReportInclusion.OptionalDefaultNo; // sub-elements are optionl
              }
              // The background temperature column is not covered by the MarkerTable rule, so it
              // keeps its current state.
              SetControlState(includeEmissivityColumnCheckBox, incElt);
              SetControlState(includeAvgTempColumnCheckBox, incElt);
              SetControlState(includeMinTempColumnCheckBox, incElt);
              SetControlState(includeMaxTempColumnCheckBox, incElt);
              SetControlState(includeStdevColumnCheckBox, incElt);
              break;

            case ReportElements.PageFooter:
              SetControlState(pageFooterLabel, incElt);
              SetControlState(pageFooterSelector, incElt);
              break;

            case ReportElements.PageHeader:
              SetControlState(pageHeaderLabel, incElt);
              SetControlState(pageHeaderSelector, incElt);
              break;

            case ReportElements.PageNumbers:
              SetControlState(includePageNumbersCheckBox, incElt);
              break;

            case ReportElements.KeepTablesTogether:
              SetControlState(keepTablesTogetherCheckBox, incElt);
              break;

            case ReportElements.ReportSubtitle:
              SetControlState(reportSubtitleLabel, incElt);
              SetControlState(reportSubtitleSelector, incElt);
              break;

            case ReportElements.ReportSummary:
              // The summary table's enabled state is left to the include checkbox handler, which
              // ties it to includeReportSummaryCheckBox.
              SetControlState(includeReportSummaryCheckBox, incElt);
              SetControlState(reportSummaryTextLabel, incElt);
              SetControlState(reportSummaryTableLabel, incElt);
              SetControlState(reportSummarySelector, incElt);
              break;

            case ReportElements.ReportTitle:
              SetControlState(reportTitleLabel, incElt);
              SetControlState(reportTitleSelector, incElt);
              break;

            case ReportElements.SeparatePagePerImage:
              // The SeparatePagePerImage rule governs the page break checkbox, whose value is
              // stored as DetailPageBreak.
              SetControlState(pageBreakCheckBox, incElt);
              break;

            case ReportElements.TableOfContents:
              SetControlState(includeTOCCheckBox, incElt);
              break;

            case ReportElements.TitlePage:
              SetControlState(includeTitlePageCheckBox, incElt);
              break;

            case ReportElements.TitlePageImage:
              // Under Never, unticking stores a null TitlePageImage through the checkbox handler,
              // and the selector is disabled.
              SetControlState(includeTitlePageImageCheckBox, incElt);
              SetControlState(titlePageImageSelector, incElt);
              break;

            case ReportElements.VLReferenceImage:
              SetControlState(includeVLReferenceCheckBox, incElt);
              break;

            case ReportElements.IRPhotoNotes:
              SetControlState(includeIRPhotoNotesCheckBox, incElt);
              break;

            case ReportElements.InspectionSummary:
              SetControlState(includeInspectionSummaryCheckBox, incElt);
              break;

            case ReportElements.Watermark:
              // Under Always, the watermark box is ticked and its handler stores the selector's
              // current image, which may be none.
              SetControlState(includeWatermarkCheckBox, incElt);
              SetControlState(watermarkSelector, incElt);
              break;

          }
        }
      }
    }

    /// <summary>
    /// Rule table: Always gives disabled and checked, Never gives disabled and unchecked. Any other
    /// value enables the box and keeps its current tick.
    /// </summary>
    private void SetControlState(CheckBox checkBox, ReportInclusion inclusion)
    {
      checkBox.Enabled =
        (inclusion != ReportInclusion.Always
         && inclusion != ReportInclusion.Never);
      if (inclusion == ReportInclusion.Always)
      {
        // Forcing Checked raises CheckedChanged, which writes the forced value into the config
        // unless initialisation is in progress.
        checkBox.Checked = true;
      }
      // Unchecking likewise writes false into the config through the handler. For include
      // checkboxes it also disables their dependent panels.
      if (inclusion == ReportInclusion.Never)
      {
        checkBox.Checked = false;
      }
    }

    /// <summary>
    /// Non-checkbox controls are only hidden from editing by Never. Always leaves them enabled,
    /// because there is nothing to force.
    /// </summary>
    private void SetControlState(Control control, ReportInclusion inclusion)
    {
      control.Enabled = ( inclusion != ReportInclusion.Never);
    }

    /// <summary>
    /// Sets all the controls that have history in SmartView/Components with
    /// the items in ReportHistoryManager.  
    /// </summary>
    public void SetControlHistories()
    {
      // The getter returns the same field that UpdateHistoriesFromControls uses, so either name
      // refers to the same manager.
      if (this.ReportHistoryManager != null)
      {
        // Each text, RTF, image and colour selector gets its history from the matching manager
        // property.
        reportTitleSelector.History = this.ReportHistoryManager.ReportTitleHistory;
        reportSubtitleSelector.History = this.ReportHistoryManager.ReportSubtitleHistory;
        companyNameSelector.History = this.ReportHistoryManager.CompanyNameHistory;
        companyContactSelector.History = this.ReportHistoryManager.CompanyContactInfoHistory;
        clientNameSelector.History = this.ReportHistoryManager.ClientNameHistory;
        clientContactSelector.History = this.ReportHistoryManager.ClientContactInfoHistory;
        pageHeaderSelector.History = this.ReportHistoryManager.PageHeaderHistory;
        pageFooterSelector.History = this.ReportHistoryManager.PageFooterHistory;
        reportSummarySelector.History = this.ReportHistoryManager.ReportSummaryHistory;
        // Both colour selectors are given the same ColorHistory property.
        primaryColorSelector.History = this.ReportHistoryManager.ColorHistory;
        secondaryColorSelector.History = this.ReportHistoryManager.ColorHistory;
        companyLogoSelector.History = this.ReportHistoryManager.LogoHistory;
        titlePageImageSelector.History = this.ReportHistoryManager.TitlePageImageHistory;
        watermarkSelector.History = this.ReportHistoryManager.WatermarkHistory;
        // The summary table receives the whole table of per-field histories, keyed by field name.
        reportSummaryTableCtrl.ReportSummaryFieldHistories =
          reportHistoryManager.ReportSummaryFieldHistories;
      }
    }

    /// <summary>
        /// This method propagates additions to the Report Configuration substructures (which
    /// correspond to controls in the UI with history) to the corresponding histories.
    /// </summary>
    public void UpdateHistoriesFromControls()
    {
      // Without a manager nothing is recorded. The changed flags are not cleared here in any case,
      // so they stay set until the next config load.
      if (reportHistoryManager != null)
      {
        // Each flagged field adds the control's current value. Fields that are not flagged add
        // nothing.
        if (reportTitleHasChanged)
        {
          // Example: after the user edits only the title and subtitle, only those two histories
          // receive an entry.
          reportHistoryManager.ReportTitleHistory.AddItem(reportTitleSelector.Text);
        }
        if (reportSubtitleHasChanged)
        {
          reportHistoryManager.ReportSubtitleHistory.AddItem(reportSubtitleSelector.Text);
        }
        if (companyNameHasChanged)
        {
          reportHistoryManager.CompanyNameHistory.AddItem(companyNameSelector.Text);
        }
        if (companyContactHasChanged)
        {
          // Contact histories receive the plain Text of the RTF boxes.
          reportHistoryManager.CompanyContactInfoHistory.AddItem(companyContactSelector.Text);
        }
        if (clientNameHasChanged)
        {
          reportHistoryManager.ClientNameHistory.AddItem(clientNameSelector.Text);
        }
        if (clientContactHasChanged)
        {
          reportHistoryManager.ClientContactInfoHistory.AddItem(clientContactSelector.Text);
        }
        if (pageHeaderHasChanged)
        {
          reportHistoryManager.PageHeaderHistory.AddItem(pageHeaderSelector.Text);
        }
        if (pageFooterHasChanged)
        {
          reportHistoryManager.PageFooterHistory.AddItem(pageFooterSelector.Text);
        }
        if (reportSummaryHasChanged)
        {
          // The summary history receives plain text, even though the control is loaded from RTF.
          reportHistoryManager.ReportSummaryHistory.AddItem(reportSummarySelector.Text);
        }
        if (primaryColorHasChanged)
        {
          // Both colours go into the shared colour history, so each user-changed colour adds one
          // entry.
          reportHistoryManager.ColorHistory.AddItem(primaryColorSelector.Color);
        }
        if (secondaryColorHasChanged)
        {
          reportHistoryManager.ColorHistory.AddItem(secondaryColorSelector.Color);
        }
        if (logoImageHasChanged)
        {
          // Image histories receive the selector's current image, even if the user later unticked
          // the include box.
          reportHistoryManager.LogoHistory.AddItem(companyLogoSelector.Image);
        }
        if (titlePageImageHasChanged)
        {
          reportHistoryManager.TitlePageImageHistory.AddItem(titlePageImageSelector.Image);
        }
        if (watermarkImageHasChanged)
        {
          reportHistoryManager.WatermarkHistory.AddItem(watermarkSelector.Image);
        }
        if (reportSummaryTableHasChanged)
        {
          // Summary field histories are keyed by field name. Each name gets its own string
          // history, created on first use.
          Hashtable summaryHistories = reportHistoryManager.ReportSummaryFieldHistories;
          // Reads the fields from the config, not from the table control. A null config here would
          // throw when the table flag is set.
          foreach(NameValuePair pair in reportConfig_reallyPrivate.SummaryFields)
          {
            // Rows with no name or no value are skipped, so blank rows never create empty history
            // keys or entries.
            if (!String.IsNullOrEmpty(pair.Name) && !String.IsNullOrEmpty(pair.Value))
            {
              // A Hashtable returns null for a missing key, so a field name seen for the first
              // time gets a new history.
              IHistory<String> valueHistory = (IHistory<String>) summaryHistories[pair.Name];
              if (valueHistory == null)
              {
                valueHistory = new History<String>();
                summaryHistories.Add(pair.Name, valueHistory);
              }
              // Example: two rows named Site with values A and B both add to the single Site
              // history.
              valueHistory.AddItem(pair.Value);
            }
          }
        }
        // Rebinds the selectors so new entries show up in their drop-downs right away.
        SetControlHistories(); // Now set control histories based on added history
      }
    }


    private void IndentRadioButtonPanel(Panel panel, Control parentCtrl)
    {
      // Example: a checkbox at (10, 40) with a height of 20 puts the panel at (26, 60), which is
      // indentSize to the right and directly below the checkbox.
      panel.Location = new Point(parentCtrl.Location.X + indentSize, parentCtrl.Location.Y + parentCtrl.Size.Height);
      // Only a Panel parent triggers the width change. Other parents leave the panel's width as it
      // was.
      if (panel.Parent is Panel)
      {
        Panel parentPanel = (Panel) panel.Parent;
        // Example: a parent panel 300 wide and a panel X of 26 give a width of 274, so the panel
        // reaches the parent's right edge.
        panel.Size = new Size(parentPanel.Size.Width - panel.Location.X, panel.Size.Height);
      }
    }

    /// <summary>
    /// This method is used to localize the language in the modal as required.
    /// </summary>
    private void UpdateTranslations()
    {
      // Each caption is replaced by the string for its key, in the same way for tab pages, labels,
      // checkboxes and radio buttons.
      appearancePage.Text = Language.LanguageLookup.GetString("APPEARANCE");
      clientContactLabel.Text = Language.LanguageLookup.GetString("CLIENT_CONTACT_INFO");
      clientNameLabel.Text = Language.LanguageLookup.GetString("CLIENT_NAME_LABEL");
      companyContactLabel.Text = Language.LanguageLookup.GetString("COMPANY_CONTACT_INFO_LABEL");
      companyNameLabel.Text = Language.LanguageLookup.GetString("COMPANY_NAME_LABEL");
      // One key can serve several controls. AVERAGE_TEMPERATURE captions both the image info field
      // and the marker column.
      imageInfoAverageCheckBox.Text = Language.LanguageLookup.GetString("AVERAGE_TEMPERATURE");
      imageInfoBackgroundCheckBox.Text = Language.LanguageLookup.GetString("BACKGROUND_TEMPERATURE");
      imageInfoTransmissionCheckBox.Text = Language.LanguageLookup.GetString("TRANSMISSION");
      imageInfoCalibrationCheckBox.Text = Language.LanguageLookup.GetString("CALIBRATION_RANGE");
      imageInfoCameraSNCheckBox.Text = Language.LanguageLookup.GetString("CAMERA_SERIAL_NUMBER");
      imageInfoDspVersionCheckBox.Text = Language.LanguageLookup.GetString("DSP_VERSION");
      imageInfoCompassCheckBox.Text = Language.LanguageLookup.GetString("COMPASS");
      imageInfoGPSCheckBox.Text = Language.LanguageLookup.GetString("GPS");
      imageInfoAirTempAdjustmentCheckBox.Text = Language.LanguageLookup.GetString("AIR_TEMP_ADJUSTMENT");
      imageInfoHumidityAdjustmentCheckBox.Text = Language.LanguageLookup.GetString("HUMIDITY_ADJUSTMENT");
      imageInfoSelmetraWirelessMeasurementsCheckBox.Text = Language.LanguageLookup.GetString("SELMETRA_WIRELESS_DEVICE_MEASUREMENTS_DO_NOT_TRANSLATE");
      imageInfoSeverityCheckBox.Text = Language.LanguageLookup.GetString("SEVERITY");
      imageInfoEmissivityCheckBox.Text = Language.LanguageLookup.GetString("EMISSIVITY");
      imageInfoFileNameCheckBox.Text = Language.LanguageLookup.GetString("FILE_LOCATION");
      imageInfoLensDescCheckBox.Text = Language.LanguageLookup.GetString("LENS_DESCRIPTION");
      imageInfoLensSNCheckBox.Text = Language.LanguageLookup.GetString("LENS_SERIAL");
      imageInfoManufacturerCheckBox.Text = Language.LanguageLookup.GetString("MANUFACTURER");
      imageInfoModelCheckBox.Text = Language.LanguageLookup.GetString("CAMERA_MODEL");
      imageInfoOcaVersionCheckBox.Text = Language.LanguageLookup.GetString("OCA_VERSION");
      imageInfoRangeCheckBox.Text = Language.LanguageLookup.GetString("IMAGE_RANGE");
      imageInfoTimeCheckBox.Text = Language.LanguageLookup.GetString("IMAGE_TIME");
      includeAnnotationsCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_ANNOTATIONS_TABLE");
      includeAvgTempColumnCheckBox.Text = Language.LanguageLookup.GetString("AVERAGE_TEMPERATURE");
      includeBackgroundTemperatureColumnCheckBox.Text = Language.LanguageLookup.GetString("BACKGROUND_TEMPERATURE");
      includeEmissivityColumnCheckBox.Text = Language.LanguageLookup.GetString("EMISSIVITY");
      includeHistogramCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_GRAPH");
      includeImageInfoCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_IMAGE_INFO");
      includeIRReferenceCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_INFRARED_REFERENCE");
      includeLogoCheckBox.Text = Language.LanguageLookup.GetString("COMPANY_LOGO");
      includeMainImageCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_MAIN_IMAGE");
      includeMarkersCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_MARKER_TABLE");
      includeMaxTempColumnCheckBox.Text = Language.LanguageLookup.GetString("MAX_TEMPERATURE");
      includeMinTempColumnCheckBox.Text = Language.LanguageLookup.GetString("MIN_TEMPERATURE");
      includePageNumbersCheckBox.Text = Language.LanguageLookup.GetString("NUMBER_PAGES");
      includePaletteCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_PALETTE");
      includeReportSummaryCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_REPORT_SUMMARY");
      includeStdevColumnCheckBox.Text = Language.LanguageLookup.GetString("STANDARD_DEVIATION");
      includeTitlePageCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_TITLE_PAGE");
      includeTitlePageImageCheckBox.Text = Language.LanguageLookup.GetString("TITLE_PAGE_IMAGE");
      includeTOCCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_TABLE_OF_CONTENTS");
      includeVLReferenceCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_VISIBLE_REFERENCE");
      includeWatermarkCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_WATERMARK");
      infraredOnlyMainImageRadioButton.Text = Language.LanguageLookup.GetString("INFRARED_ONLY");
      keepTablesTogetherCheckBox.Text = Language.LanguageLookup.GetString("KEEP_DATA_TABLES_TOGETHER");
      layoutPage.Text = Language.LanguageLookup.GetString("LAYOUT");
      overridePrimaryColorCheckBox.Text = Language.LanguageLookup.GetString("OVERRIDE_PRIMARY_COLOR");
      overrideSecondaryColorCheckBox.Text = Language.LanguageLookup.GetString("OVERRIDE_SECONDARY_COLOR");
      pageBreakCheckBox.Text = Language.LanguageLookup.GetString("EACH_IMAGE_ON_NEW_PAGE");
      pageFooterLabel.Text = Language.LanguageLookup.GetString("PAGE_FOOTER_LABEL");
      pageHeaderLabel.Text = Language.LanguageLookup.GetString("PAGE_HEADER_LABEL");
      // Item 1 of each colour selector is the entry that opens a new-colour choice. The designer
      // adds exactly two items, so index 1 exists.
      primaryColorSelector.Items[1] = Language.LanguageLookup.GetString("NEW_COLOR_ELL");
      reportSubtitleLabel.Text = Language.LanguageLookup.GetString("REPORT_SUBTITLE_LABEL");
      reportSummaryTableLabel.Text = Language.LanguageLookup.GetString("REPORT_SUMMARY_TABLE");
      reportSummaryTextLabel.Text = Language.LanguageLookup.GetString("REPORT_SUMMARY_TEXT");
      reportTitleLabel.Text = Language.LanguageLookup.GetString("REPORT_TITLE_LABEL");
      // Same replacement for the secondary selector's second item.
      secondaryColorSelector.Items[1] = Language.LanguageLookup.GetString("NEW_COLOR_ELL");
      summaryPage.Text = Language.LanguageLookup.GetString("SUMMARY");
      titlePage.Text = Language.LanguageLookup.GetString("TITLE_PAGE");
      useViewSettingsMainImageRadioButton.Text = Language.LanguageLookup.GetString("USE_VIEW_SETTINGS");
      useViewSettingsVisibleReferenceRadioButton.Text = Language.LanguageLookup.GetString("USE_VIEW_SETTINGS");
      visibleOnlyVisibleReferenceRadioButton.Text = Language.LanguageLookup.GetString("VISIBLE_LIGHT_ONLY");
      includeIRPhotoNotesCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_IR_PHOTONOTES");
      includeInspectionSummaryCheckBox.Text = Language.LanguageLookup.GetString("INCLUDE_INSPECTION_SUMMARY");
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Child controls are disposed through base.Dispose. The components container is only created
      // by the designer when non-visual components exist, so it may be null.
      if (disposing && components != null)
      {
        components.Dispose();
      }
      // The base class disposes the child controls added to Controls, including the tab control
      // and everything inside it.
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer-generated layout. Most sizes and texts come from the resource file through
    /// ApplyResources, and each control's change event is wired to the matching handler above.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportConfigurationCtrl));
      this.tabCtrl = new TabControl();
      this.titlePage = new TabPage();
      this.titlePagePanel = new Panel();
      this.includeTitlePageCheckBox = new CheckBox();
      this.titlePageGroupBox = new GroupBox();
      this.includeTitlePageImageCheckBox = new CheckBox();
      this.includeLogoCheckBox = new CheckBox();
      this.titlePageImageSelector = new ImageBoxWithHistory();
      this.companyLogoSelector = new ImageBoxWithHistory();
      this.reportSubtitleSelector = new TextBoxWithHistory();
      this.reportSubtitleLabel = new Label();
      this.reportTitleSelector = new TextBoxWithHistory();
      this.reportTitleLabel = new Label();
      this.clientContactSelector = new RtfBoxWithHistory();
      this.clientContactLabel = new Label();
      this.clientNameSelector = new TextBoxWithHistory();
      this.clientNameLabel = new Label();
      this.companyContactSelector = new RtfBoxWithHistory();
      this.companyContactLabel = new Label();
      this.companyNameSelector = new TextBoxWithHistory();
      this.companyNameLabel = new Label();
      this.layoutPage = new TabPage();
      this.rightColumnPanel = new Panel();
      this.includeImageInfoPanel = new Panel();
      this.imageInfoAirTempAdjustmentCheckBox = new CheckBox();
      this.imageInfoHumidityAdjustmentCheckBox = new CheckBox();
      this.imageInfoGPSCheckBox = new CheckBox();
      this.imageInfoSelmetraWirelessMeasurementsCheckBox = new CheckBox();
      this.imageInfoSeverityCheckBox = new CheckBox();
      this.imageInfoCompassCheckBox = new CheckBox();
      this.imageInfoTransmissionCheckBox = new CheckBox();
      this.imageInfoLensDescCheckBox = new CheckBox();
      this.imageInfoDspVersionCheckBox = new CheckBox();
      this.imageInfoLensSNCheckBox = new CheckBox();
      this.imageInfoOcaVersionCheckBox = new CheckBox();
      this.imageInfoFileNameCheckBox = new CheckBox();
      this.imageInfoModelCheckBox = new CheckBox();
      this.imageInfoCalibrationCheckBox = new CheckBox();
      this.imageInfoCameraSNCheckBox = new CheckBox();
      this.imageInfoManufacturerCheckBox = new CheckBox();
      this.imageInfoEmissivityCheckBox = new CheckBox();
      this.imageInfoBackgroundCheckBox = new CheckBox();
      this.imageInfoTimeCheckBox = new CheckBox();
      this.imageInfoAverageCheckBox = new CheckBox();
      this.imageInfoRangeCheckBox = new CheckBox();
      this.includeMarkersCheckBox = new CheckBox();
      this.includeMarkersPanel = new Panel();
      this.includeBackgroundTemperatureColumnCheckBox = new CheckBox();
      this.includeEmissivityColumnCheckBox = new CheckBox();
      this.includeMaxTempColumnCheckBox = new CheckBox();
      this.includeStdevColumnCheckBox = new CheckBox();
      this.includeMinTempColumnCheckBox = new CheckBox();
      this.includeAvgTempColumnCheckBox = new CheckBox();
      this.includeImageInfoCheckBox = new CheckBox();
      this.leftColumnPanel = new Panel();
      this.graphDisplayComboBox = new ComboBox();
      this.keepTablesTogetherCheckBox = new CheckBox();
      this.includeMainImageCheckBox = new CheckBox();
      this.includeIRPhotoNotesCheckBox = new CheckBox();
      this.includeInspectionSummaryCheckBox = new CheckBox();
      this.includeIRReferenceCheckBox = new CheckBox();
      this.includePageNumbersCheckBox = new CheckBox();
      this.pageBreakCheckBox = new CheckBox();
      this.includeTOCCheckBox = new CheckBox();
      this.includeVisibleReferencePanel = new Panel();
      this.visibleOnlyVisibleReferenceRadioButton = new RadioButton();
      this.useViewSettingsVisibleReferenceRadioButton = new RadioButton();
      this.includeMainImagePanel = new Panel();
      this.useViewSettingsMainImageRadioButton = new RadioButton();
      this.infraredOnlyMainImageRadioButton = new RadioButton();
      this.includeAnnotationsCheckBox = new CheckBox();
      this.includePaletteCheckBox = new CheckBox();
      this.includeHistogramCheckBox = new CheckBox();
      this.includeVLReferenceCheckBox = new CheckBox();
      this.appearancePage = new TabPage();
      this.appearancePanel = new Panel();
      this.secondaryColorSelector = new ColorBoxWithHistory();
      this.primaryColorSelector = new ColorBoxWithHistory();
      this.pageFooterSelector = new TextBoxWithHistory();
      this.pageHeaderSelector = new TextBoxWithHistory();
      this.pageFooterLabel = new Label();
      this.pageHeaderLabel = new Label();
      this.overrideSecondaryColorCheckBox = new CheckBox();
      this.watermarkSelector = new ImageBoxWithHistory();
      this.overridePrimaryColorCheckBox = new CheckBox();
      this.includeWatermarkCheckBox = new CheckBox();
      this.summaryPage = new TabPage();
      this.summaryPanel = new Panel();
      this.includeReportSummaryCheckBox = new CheckBox();
      this.summaryGroupBox = new GroupBox();
      this.reportSummaryTableLabel = new Label();
      this.reportSummaryTableCtrl = new ReportSummaryTableCtrl();
      this.dataGridViewCheckBoxColumn7 = new DataGridViewCheckBoxColumn();
      this.dataGridViewTextBoxColumn6 = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxWithHistoryColumn6 = new DataGridViewTextBoxWithHistoryColumn();
      this.dataGridViewCheckBoxColumn6 = new DataGridViewCheckBoxColumn();
      this.dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxWithHistoryColumn5 = new DataGridViewTextBoxWithHistoryColumn();
      this.dataGridViewCheckBoxColumn5 = new DataGridViewCheckBoxColumn();
      this.dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxWithHistoryColumn4 = new DataGridViewTextBoxWithHistoryColumn();
      this.dataGridViewCheckBoxColumn4 = new DataGridViewCheckBoxColumn();
      this.dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxWithHistoryColumn3 = new DataGridViewTextBoxWithHistoryColumn();
      this.dataGridViewCheckBoxColumn3 = new DataGridViewCheckBoxColumn();
      this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxWithHistoryColumn2 = new DataGridViewTextBoxWithHistoryColumn();
      this.reportSummarySelector = new RtfBoxWithHistory();
      this.reportSummaryTextLabel = new Label();
      this.dataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
      this.dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
      this.dataGridViewCheckBoxColumn2 = new DataGridViewCheckBoxColumn();
      this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxWithHistoryColumn1 = new DataGridViewTextBoxWithHistoryColumn();
      this.dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxWithHistoryColumn = new DataGridViewTextBoxWithHistoryColumn();
      this.tabCtrl.SuspendLayout();
      this.titlePage.SuspendLayout();
      this.titlePagePanel.SuspendLayout();
      this.titlePageGroupBox.SuspendLayout();
      this.layoutPage.SuspendLayout();
      this.rightColumnPanel.SuspendLayout();
      this.includeImageInfoPanel.SuspendLayout();
      this.includeMarkersPanel.SuspendLayout();
      this.leftColumnPanel.SuspendLayout();
      this.includeVisibleReferencePanel.SuspendLayout();
      this.includeMainImagePanel.SuspendLayout();
      this.appearancePage.SuspendLayout();
      this.appearancePanel.SuspendLayout();
      this.summaryPage.SuspendLayout();
      this.summaryPanel.SuspendLayout();
      this.summaryGroupBox.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.reportSummaryTableCtrl)).BeginInit();
      this.SuspendLayout();
      // 
      // tabCtrl
      // 
      this.tabCtrl.Controls.Add(this.titlePage);
      this.tabCtrl.Controls.Add(this.layoutPage);
      this.tabCtrl.Controls.Add(this.appearancePage);
      this.tabCtrl.Controls.Add(this.summaryPage);
      resources.ApplyResources(this.tabCtrl, "tabCtrl");
      this.tabCtrl.Name = "tabCtrl";
      this.tabCtrl.SelectedIndex = 0;
      // 
      // titlePage
      // 
      resources.ApplyResources(this.titlePage, "titlePage");
      this.titlePage.Controls.Add(this.titlePagePanel);
      this.titlePage.Name = "titlePage";
      this.titlePage.UseVisualStyleBackColor = true;
      // 
      // titlePagePanel
      // 
      resources.ApplyResources(this.titlePagePanel, "titlePagePanel");
      this.titlePagePanel.Controls.Add(this.includeTitlePageCheckBox);
      this.titlePagePanel.Controls.Add(this.titlePageGroupBox);
      this.titlePagePanel.Name = "titlePagePanel";
      // 
      // includeTitlePageCheckBox
      // 
      resources.ApplyResources(this.includeTitlePageCheckBox, "includeTitlePageCheckBox");
      this.includeTitlePageCheckBox.Name = "includeTitlePageCheckBox";
      this.includeTitlePageCheckBox.UseVisualStyleBackColor = true;
      this.includeTitlePageCheckBox.CheckedChanged += new EventHandler(this.includeTitlePageCheckBox_CheckedChanged);
      // 
      // titlePageGroupBox
      // 
      this.titlePageGroupBox.Controls.Add(this.includeTitlePageImageCheckBox);
      this.titlePageGroupBox.Controls.Add(this.includeLogoCheckBox);
      this.titlePageGroupBox.Controls.Add(this.titlePageImageSelector);
      this.titlePageGroupBox.Controls.Add(this.companyLogoSelector);
      this.titlePageGroupBox.Controls.Add(this.reportSubtitleSelector);
      this.titlePageGroupBox.Controls.Add(this.reportSubtitleLabel);
      this.titlePageGroupBox.Controls.Add(this.reportTitleSelector);
      this.titlePageGroupBox.Controls.Add(this.reportTitleLabel);
      this.titlePageGroupBox.Controls.Add(this.clientContactSelector);
      this.titlePageGroupBox.Controls.Add(this.clientContactLabel);
      this.titlePageGroupBox.Controls.Add(this.clientNameSelector);
      this.titlePageGroupBox.Controls.Add(this.clientNameLabel);
      this.titlePageGroupBox.Controls.Add(this.companyContactSelector);
      this.titlePageGroupBox.Controls.Add(this.companyContactLabel);
      this.titlePageGroupBox.Controls.Add(this.companyNameSelector);
      this.titlePageGroupBox.Controls.Add(this.companyNameLabel);
      resources.ApplyResources(this.titlePageGroupBox, "titlePageGroupBox");
      this.titlePageGroupBox.Name = "titlePageGroupBox";
      this.titlePageGroupBox.TabStop = false;
      // 
      // includeTitlePageImageCheckBox
      // 
      resources.ApplyResources(this.includeTitlePageImageCheckBox, "includeTitlePageImageCheckBox");
      this.includeTitlePageImageCheckBox.Name = "includeTitlePageImageCheckBox";
      this.includeTitlePageImageCheckBox.CheckedChanged += new EventHandler(this.includeTitlePageImageCheckBox_CheckedChanged);
      // 
      // includeLogoCheckBox
      // 
      resources.ApplyResources(this.includeLogoCheckBox, "includeLogoCheckBox");
      this.includeLogoCheckBox.Name = "includeLogoCheckBox";
      this.includeLogoCheckBox.CheckedChanged += new EventHandler(this.includeLogoCheckBox_CheckedChanged);
      // 
      // titlePageImageSelector
      // 
      resources.ApplyResources(this.titlePageImageSelector, "titlePageImageSelector");
      this.titlePageImageSelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.titlePageImageSelector.DropDownHeight = 400;
      this.titlePageImageSelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.titlePageImageSelector.ImageFolder = null;
      this.titlePageImageSelector.Name = "titlePageImageSelector";
      this.titlePageImageSelector.ImageChanged += new EventHandler(this.titlePageImageSelector_ImageChanged);
      this.titlePageImageSelector.ImageFolderChanged += new EventHandler(this.ImageFolderChanged);
      // 
      // companyLogoSelector
      // 
      resources.ApplyResources(this.companyLogoSelector, "companyLogoSelector");
      this.companyLogoSelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.companyLogoSelector.DropDownHeight = 400;
      this.companyLogoSelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.companyLogoSelector.ImageFolder = null;
      this.companyLogoSelector.Name = "companyLogoSelector";
      this.companyLogoSelector.ImageChanged += new EventHandler(this.companyLogoSelector_ImageChanged);
      this.companyLogoSelector.ImageFolderChanged += new EventHandler(this.ImageFolderChanged);
      // 
      // reportSubtitleSelector
      // 
      resources.ApplyResources(this.reportSubtitleSelector, "reportSubtitleSelector");
      this.reportSubtitleSelector.DropDownHeight = 400;
      this.reportSubtitleSelector.Name = "reportSubtitleSelector";
      this.reportSubtitleSelector.TextChanged += new EventHandler(this.reportSubtitleSelector_TextChanged);
      // 
      // reportSubtitleLabel
      // 
      resources.ApplyResources(this.reportSubtitleLabel, "reportSubtitleLabel");
      this.reportSubtitleLabel.Name = "reportSubtitleLabel";
      // 
      // reportTitleSelector
      // 
      resources.ApplyResources(this.reportTitleSelector, "reportTitleSelector");
      this.reportTitleSelector.DropDownHeight = 400;
      this.reportTitleSelector.Name = "reportTitleSelector";
      this.reportTitleSelector.TextChanged += new EventHandler(this.reportTitleSelector_TextChanged);
      // 
      // reportTitleLabel
      // 
      resources.ApplyResources(this.reportTitleLabel, "reportTitleLabel");
      this.reportTitleLabel.Name = "reportTitleLabel";
      // 
      // clientContactSelector
      // 
      resources.ApplyResources(this.clientContactSelector, "clientContactSelector");
      this.clientContactSelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.clientContactSelector.DropDownHeight = 400;
      this.clientContactSelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.clientContactSelector.Name = "clientContactSelector";
      this.clientContactSelector.TabStop = false;
      this.clientContactSelector.RtfChanged += new EventHandler(this.clientContactSelector_RtfChanged);
      // 
      // clientContactLabel
      // 
      resources.ApplyResources(this.clientContactLabel, "clientContactLabel");
      this.clientContactLabel.Name = "clientContactLabel";
      // 
      // clientNameSelector
      // 
      resources.ApplyResources(this.clientNameSelector, "clientNameSelector");
      this.clientNameSelector.DropDownHeight = 400;
      this.clientNameSelector.Name = "clientNameSelector";
      this.clientNameSelector.TextChanged += new EventHandler(this.clientNameSelector_TextChanged);
      // 
      // clientNameLabel
      // 
      resources.ApplyResources(this.clientNameLabel, "clientNameLabel");
      this.clientNameLabel.Name = "clientNameLabel";
      // 
      // companyContactSelector
      // 
      resources.ApplyResources(this.companyContactSelector, "companyContactSelector");
      this.companyContactSelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.companyContactSelector.DropDownHeight = 400;
      this.companyContactSelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.companyContactSelector.Name = "companyContactSelector";
      this.companyContactSelector.TabStop = false;
      this.companyContactSelector.RtfChanged += new EventHandler(this.companyContactSelector_RtfChanged);
      // 
      // companyContactLabel
      // 
      resources.ApplyResources(this.companyContactLabel, "companyContactLabel");
      this.companyContactLabel.Name = "companyContactLabel";
      // 
      // companyNameSelector
      // 
      resources.ApplyResources(this.companyNameSelector, "companyNameSelector");
      this.companyNameSelector.DropDownHeight = 400;
      this.companyNameSelector.Name = "companyNameSelector";
      this.companyNameSelector.TextChanged += new EventHandler(this.companyNameSelector_TextChanged);
      // 
      // companyNameLabel
      // 
      resources.ApplyResources(this.companyNameLabel, "companyNameLabel");
      this.companyNameLabel.Name = "companyNameLabel";
      // 
      // layoutPage
      // 
      resources.ApplyResources(this.layoutPage, "layoutPage");
      this.layoutPage.Controls.Add(this.rightColumnPanel);
      this.layoutPage.Controls.Add(this.leftColumnPanel);
      this.layoutPage.Name = "layoutPage";
      this.layoutPage.UseVisualStyleBackColor = true;
      // 
      // rightColumnPanel
      // 
      resources.ApplyResources(this.rightColumnPanel, "rightColumnPanel");
      this.rightColumnPanel.Controls.Add(this.includeImageInfoPanel);
      this.rightColumnPanel.Controls.Add(this.includeMarkersCheckBox);
      this.rightColumnPanel.Controls.Add(this.includeMarkersPanel);
      this.rightColumnPanel.Controls.Add(this.includeImageInfoCheckBox);
      this.rightColumnPanel.Name = "rightColumnPanel";
      // 
      // includeImageInfoPanel
      // 
      this.includeImageInfoPanel.Controls.Add(this.imageInfoAirTempAdjustmentCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoHumidityAdjustmentCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoGPSCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoSelmetraWirelessMeasurementsCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoSeverityCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoCompassCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoTransmissionCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoLensDescCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoDspVersionCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoLensSNCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoOcaVersionCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoFileNameCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoModelCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoCalibrationCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoCameraSNCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoManufacturerCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoEmissivityCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoBackgroundCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoTimeCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoAverageCheckBox);
      this.includeImageInfoPanel.Controls.Add(this.imageInfoRangeCheckBox);
      resources.ApplyResources(this.includeImageInfoPanel, "includeImageInfoPanel");
      this.includeImageInfoPanel.Name = "includeImageInfoPanel";
      // 
      // imageInfoAirTempAdjustmentCheckBox
      // 
      resources.ApplyResources(this.imageInfoAirTempAdjustmentCheckBox, "imageInfoAirTempAdjustmentCheckBox");
      this.imageInfoAirTempAdjustmentCheckBox.Name = "imageInfoAirTempAdjustmentCheckBox";
      this.imageInfoAirTempAdjustmentCheckBox.UseVisualStyleBackColor = true;
      this.imageInfoAirTempAdjustmentCheckBox.CheckedChanged += new EventHandler(this.imageInfoAirTempAdjustmentCheckBox_CheckedChanged);
      // 
      // imageInfoHumidityAdjustmentCheckBox
      // 
      resources.ApplyResources(this.imageInfoHumidityAdjustmentCheckBox, "imageInfoHumidityAdjustmentCheckBox");
      this.imageInfoHumidityAdjustmentCheckBox.Name = "imageInfoHumidityAdjustmentCheckBox";
      this.imageInfoHumidityAdjustmentCheckBox.UseVisualStyleBackColor = true;
      this.imageInfoHumidityAdjustmentCheckBox.CheckedChanged += new EventHandler(this.imageInfoHumidityAdjustmentCheckBox_CheckedChanged);
      // 
      // imageInfoGPSCheckBox
      // 
      resources.ApplyResources(this.imageInfoGPSCheckBox, "imageInfoGPSCheckBox");
      this.imageInfoGPSCheckBox.Name = "imageInfoGPSCheckBox";
      this.imageInfoGPSCheckBox.UseVisualStyleBackColor = true;
      this.imageInfoGPSCheckBox.CheckedChanged += new EventHandler(this.imageInfoGPSCheckBox_CheckedChanged);
      // 
      // imageInfoSelmetraWirelessMeasurementsCheckBox
      // 
      resources.ApplyResources(this.imageInfoSelmetraWirelessMeasurementsCheckBox, "imageInfoSelmetraWirelessMeasurementsCheckBox");
      this.imageInfoSelmetraWirelessMeasurementsCheckBox.Name = "imageInfoSelmetraWirelessMeasurementsCheckBox";
      this.imageInfoSelmetraWirelessMeasurementsCheckBox.UseVisualStyleBackColor = true;
      this.imageInfoSelmetraWirelessMeasurementsCheckBox.CheckedChanged += new EventHandler(this.imageInfoSelmetraWirelessMeasurementsCheckBox_CheckedChanged);
      // 
      // imageInfoSeverityCheckBox
      // 
      resources.ApplyResources(this.imageInfoSeverityCheckBox, "imageInfoSeverityCheckBox");
      this.imageInfoSeverityCheckBox.Name = "imageInfoSeverityCheckBox";
      this.imageInfoSeverityCheckBox.UseVisualStyleBackColor = false;
      this.imageInfoSeverityCheckBox.CheckedChanged += new EventHandler(this.imageInfoSeverityCheckBox_CheckedChanged);
      // 
      // imageInfoCompassCheckBox
      // 
      resources.ApplyResources(this.imageInfoCompassCheckBox, "imageInfoCompassCheckBox");
      this.imageInfoCompassCheckBox.Name = "imageInfoCompassCheckBox";
      this.imageInfoCompassCheckBox.CheckedChanged += new EventHandler(this.imageInfoCompassCheckBox_CheckedChanged);
      // 
      // imageInfoTransmissionCheckBox
      // 
      resources.ApplyResources(this.imageInfoTransmissionCheckBox, "imageInfoTransmissionCheckBox");
      this.imageInfoTransmissionCheckBox.Name = "imageInfoTransmissionCheckBox";
      this.imageInfoTransmissionCheckBox.CheckedChanged += new EventHandler(this.imageInfoTransmissionCheckBox_CheckedChanged);
      // 
      // imageInfoLensDescCheckBox
      // 
      resources.ApplyResources(this.imageInfoLensDescCheckBox, "imageInfoLensDescCheckBox");
      this.imageInfoLensDescCheckBox.Name = "imageInfoLensDescCheckBox";
      this.imageInfoLensDescCheckBox.CheckedChanged += new EventHandler(this.imageInfoLensDescCheckBox_CheckedChanged);
      // 
      // imageInfoDspVersionCheckBox
      // 
      resources.ApplyResources(this.imageInfoDspVersionCheckBox, "imageInfoDspVersionCheckBox");
      this.imageInfoDspVersionCheckBox.Name = "imageInfoDspVersionCheckBox";
      this.imageInfoDspVersionCheckBox.CheckedChanged += new EventHandler(this.imageInfoDspVersionCheckBox_CheckedChanged);
      // 
      // imageInfoLensSNCheckBox
      // 
      resources.ApplyResources(this.imageInfoLensSNCheckBox, "imageInfoLensSNCheckBox");
      this.imageInfoLensSNCheckBox.Name = "imageInfoLensSNCheckBox";
      this.imageInfoLensSNCheckBox.CheckedChanged += new EventHandler(this.imageInfoLensSNCheckBox_CheckedChanged);
      // 
      // imageInfoOcaVersionCheckBox
      // 
      resources.ApplyResources(this.imageInfoOcaVersionCheckBox, "imageInfoOcaVersionCheckBox");
      this.imageInfoOcaVersionCheckBox.Name = "imageInfoOcaVersionCheckBox";
      this.imageInfoOcaVersionCheckBox.CheckedChanged += new EventHandler(this.imageInfoOcaVersionCheckBox_CheckedChanged);
      // 
      // imageInfoFileNameCheckBox
      // 
      resources.ApplyResources(this.imageInfoFileNameCheckBox, "imageInfoFileNameCheckBox");
      this.imageInfoFileNameCheckBox.Name = "imageInfoFileNameCheckBox";
      this.imageInfoFileNameCheckBox.CheckedChanged += new EventHandler(this.imageInfoFileNameCheckBox_CheckedChanged);
      // 
      // imageInfoModelCheckBox
      // 
      resources.ApplyResources(this.imageInfoModelCheckBox, "imageInfoModelCheckBox");
      this.imageInfoModelCheckBox.Name = "imageInfoModelCheckBox";
      this.imageInfoModelCheckBox.CheckedChanged += new EventHandler(this.imageInfoModelCheckBox_CheckedChanged);
      // 
      // imageInfoCalibrationCheckBox
      // 
      resources.ApplyResources(this.imageInfoCalibrationCheckBox, "imageInfoCalibrationCheckBox");
      this.imageInfoCalibrationCheckBox.Name = "imageInfoCalibrationCheckBox";
      this.imageInfoCalibrationCheckBox.CheckedChanged += new EventHandler(this.imageInfoCalibrationCheckBox_CheckedChanged);
      // 
      // imageInfoCameraSNCheckBox
      // 
      resources.ApplyResources(this.imageInfoCameraSNCheckBox, "imageInfoCameraSNCheckBox");
      this.imageInfoCameraSNCheckBox.Name = "imageInfoCameraSNCheckBox";
      this.imageInfoCameraSNCheckBox.CheckedChanged += new EventHandler(this.imageInfoCameraSNCheckBox_CheckedChanged);
      // 
      // imageInfoManufacturerCheckBox
      // 
      resources.ApplyResources(this.imageInfoManufacturerCheckBox, "imageInfoManufacturerCheckBox");
      this.imageInfoManufacturerCheckBox.Name = "imageInfoManufacturerCheckBox";
      this.imageInfoManufacturerCheckBox.CheckedChanged += new EventHandler(this.imageInfoManufacturerCheckBox_CheckedChanged);
      // 
      // imageInfoEmissivityCheckBox
      // 
      resources.ApplyResources(this.imageInfoEmissivityCheckBox, "imageInfoEmissivityCheckBox");
      this.imageInfoEmissivityCheckBox.Name = "imageInfoEmissivityCheckBox";
      this.imageInfoEmissivityCheckBox.CheckedChanged += new EventHandler(this.imageInfoEmissivityCheckBox_CheckedChanged);
      // 
      // imageInfoBackgroundCheckBox
      // 
      resources.ApplyResources(this.imageInfoBackgroundCheckBox, "imageInfoBackgroundCheckBox");
      this.imageInfoBackgroundCheckBox.Name = "imageInfoBackgroundCheckBox";
      this.imageInfoBackgroundCheckBox.CheckedChanged += new EventHandler(this.imageInfoBackgroundCheckBox_CheckedChanged);
      // 
      // imageInfoTimeCheckBox
      // 
      resources.ApplyResources(this.imageInfoTimeCheckBox, "imageInfoTimeCheckBox");
      this.imageInfoTimeCheckBox.Name = "imageInfoTimeCheckBox";
      this.imageInfoTimeCheckBox.CheckedChanged += new EventHandler(this.imageInfoTimeCheckBox_CheckedChanged);
      // 
      // imageInfoAverageCheckBox
      // 
      resources.ApplyResources(this.imageInfoAverageCheckBox, "imageInfoAverageCheckBox");
      this.imageInfoAverageCheckBox.Name = "imageInfoAverageCheckBox";
      this.imageInfoAverageCheckBox.CheckedChanged += new EventHandler(this.imageInfoAverageCheckBox_CheckedChanged);
      // 
      // imageInfoRangeCheckBox
      // 
      resources.ApplyResources(this.imageInfoRangeCheckBox, "imageInfoRangeCheckBox");
      this.imageInfoRangeCheckBox.Name = "imageInfoRangeCheckBox";
      this.imageInfoRangeCheckBox.CheckedChanged += new EventHandler(this.imageInfoRangeCheckBox_CheckedChanged);
      // 
      // includeMarkersCheckBox
      // 
      resources.ApplyResources(this.includeMarkersCheckBox, "includeMarkersCheckBox");
      this.includeMarkersCheckBox.Name = "includeMarkersCheckBox";
      this.includeMarkersCheckBox.CheckedChanged += new EventHandler(this.includeMarkersCheckBox_CheckedChanged);
      this.includeMarkersCheckBox.Move += new EventHandler(this.OnIncludeMarkerTableMoved);
      // 
      // includeMarkersPanel
      // 
      this.includeMarkersPanel.Controls.Add(this.includeBackgroundTemperatureColumnCheckBox);
      this.includeMarkersPanel.Controls.Add(this.includeEmissivityColumnCheckBox);
      this.includeMarkersPanel.Controls.Add(this.includeMaxTempColumnCheckBox);
      this.includeMarkersPanel.Controls.Add(this.includeStdevColumnCheckBox);
      this.includeMarkersPanel.Controls.Add(this.includeMinTempColumnCheckBox);
      this.includeMarkersPanel.Controls.Add(this.includeAvgTempColumnCheckBox);
      resources.ApplyResources(this.includeMarkersPanel, "includeMarkersPanel");
      this.includeMarkersPanel.Name = "includeMarkersPanel";
      // 
      // includeBackgroundTemperatureColumnCheckBox
      // 
      resources.ApplyResources(this.includeBackgroundTemperatureColumnCheckBox, "includeBackgroundTemperatureColumnCheckBox");
      this.includeBackgroundTemperatureColumnCheckBox.Name = "includeBackgroundTemperatureColumnCheckBox";
      this.includeBackgroundTemperatureColumnCheckBox.CheckedChanged += new EventHandler(this.includeBackgroundTemperatureColumnCheckBox_CheckedChanged);
      // 
      // includeEmissivityColumnCheckBox
      // 
      resources.ApplyResources(this.includeEmissivityColumnCheckBox, "includeEmissivityColumnCheckBox");
      this.includeEmissivityColumnCheckBox.Name = "includeEmissivityColumnCheckBox";
      this.includeEmissivityColumnCheckBox.CheckedChanged += new EventHandler(this.includeEmissivityColumnCheckBox_CheckedChanged);
      // 
      // includeMaxTempColumnCheckBox
      // 
      resources.ApplyResources(this.includeMaxTempColumnCheckBox, "includeMaxTempColumnCheckBox");
      this.includeMaxTempColumnCheckBox.Name = "includeMaxTempColumnCheckBox";
      this.includeMaxTempColumnCheckBox.CheckedChanged += new EventHandler(this.includeMaxTempColumnCheckBox_CheckedChanged);
      // 
      // includeStdevColumnCheckBox
      // 
      resources.ApplyResources(this.includeStdevColumnCheckBox, "includeStdevColumnCheckBox");
      this.includeStdevColumnCheckBox.Name = "includeStdevColumnCheckBox";
      this.includeStdevColumnCheckBox.CheckedChanged += new EventHandler(this.includeStdevColumnCheckBox_CheckedChanged);
      // 
      // includeMinTempColumnCheckBox
      // 
      resources.ApplyResources(this.includeMinTempColumnCheckBox, "includeMinTempColumnCheckBox");
      this.includeMinTempColumnCheckBox.Name = "includeMinTempColumnCheckBox";
      this.includeMinTempColumnCheckBox.CheckedChanged += new EventHandler(this.includeMinTempColumnCheckBox_CheckedChanged);
      // 
      // includeAvgTempColumnCheckBox
      // 
      resources.ApplyResources(this.includeAvgTempColumnCheckBox, "includeAvgTempColumnCheckBox");
      this.includeAvgTempColumnCheckBox.Name = "includeAvgTempColumnCheckBox";
      this.includeAvgTempColumnCheckBox.CheckedChanged += new EventHandler(this.includeAvgTempColumnCheckBox_CheckedChanged);
      // 
      // includeImageInfoCheckBox
      // 
      resources.ApplyResources(this.includeImageInfoCheckBox, "includeImageInfoCheckBox");
      this.includeImageInfoCheckBox.Name = "includeImageInfoCheckBox";
      this.includeImageInfoCheckBox.CheckedChanged += new EventHandler(this.includeImageInfoCheckBox_CheckedChanged);
      this.includeImageInfoCheckBox.Move += new EventHandler(this.OnIncludeImageInfoMoved);
      // 
      // leftColumnPanel
      // 
      resources.ApplyResources(this.leftColumnPanel, "leftColumnPanel");
      this.leftColumnPanel.Controls.Add(this.graphDisplayComboBox);
      this.leftColumnPanel.Controls.Add(this.keepTablesTogetherCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeMainImageCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeIRPhotoNotesCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeInspectionSummaryCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeIRReferenceCheckBox);
      this.leftColumnPanel.Controls.Add(this.includePageNumbersCheckBox);
      this.leftColumnPanel.Controls.Add(this.pageBreakCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeTOCCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeVisibleReferencePanel);
      this.leftColumnPanel.Controls.Add(this.includeMainImagePanel);
      this.leftColumnPanel.Controls.Add(this.includeAnnotationsCheckBox);
      this.leftColumnPanel.Controls.Add(this.includePaletteCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeHistogramCheckBox);
      this.leftColumnPanel.Controls.Add(this.includeVLReferenceCheckBox);
      this.leftColumnPanel.Name = "leftColumnPanel";
      // 
      // graphDisplayComboBox
      // 
      resources.ApplyResources(this.graphDisplayComboBox, "graphDisplayComboBox");
      this.graphDisplayComboBox.Name = "graphDisplayComboBox";
      this.graphDisplayComboBox.SelectedIndexChanged += new EventHandler(this.graphDisplayComboBox_SelectedIndexChanged);
      // 
      // keepTablesTogetherCheckBox
      // 
      resources.ApplyResources(this.keepTablesTogetherCheckBox, "keepTablesTogetherCheckBox");
      this.keepTablesTogetherCheckBox.Name = "keepTablesTogetherCheckBox";
      this.keepTablesTogetherCheckBox.UseVisualStyleBackColor = true;
      this.keepTablesTogetherCheckBox.CheckedChanged += new EventHandler(this.keepTablesTogether_CheckedChanged);
      // 
      // includeMainImageCheckBox
      // 
      resources.ApplyResources(this.includeMainImageCheckBox, "includeMainImageCheckBox");
      this.includeMainImageCheckBox.Name = "includeMainImageCheckBox";
      this.includeMainImageCheckBox.UseVisualStyleBackColor = true;
      this.includeMainImageCheckBox.CheckedChanged += new EventHandler(this.includeMainImage_CheckedChanged);
      this.includeMainImageCheckBox.Move += new EventHandler(this.OnIncludeMainImageMoved);
      // 
      // includeIRPhotoNotesCheckBox
      // 
      resources.ApplyResources(this.includeIRPhotoNotesCheckBox, "includeIRPhotoNotesCheckBox");
      this.includeIRPhotoNotesCheckBox.Name = "includeIRPhotoNotesCheckBox";
      this.includeIRPhotoNotesCheckBox.CheckedChanged += new EventHandler(this.includeIRPhotoNotesCheckBox_CheckedChanged);
      // 
      // includeInspectionSummaryCheckBox
      // 
      resources.ApplyResources(this.includeInspectionSummaryCheckBox, "includeInspectionSummaryCheckBox");
      this.includeInspectionSummaryCheckBox.Name = "includeInspectionSummaryCheckBox";
      this.includeInspectionSummaryCheckBox.CheckedChanged += new EventHandler(this.includeInspectionSummaryCheckBox_CheckedChanged);
      // 
      // includeIRReferenceCheckBox
      // 
      resources.ApplyResources(this.includeIRReferenceCheckBox, "includeIRReferenceCheckBox");
      this.includeIRReferenceCheckBox.Name = "includeIRReferenceCheckBox";
      this.includeIRReferenceCheckBox.CheckedChanged += new EventHandler(this.includeIRReferenceCheckBox_CheckedChanged);
      // 
      // includePageNumbersCheckBox
      // 
      resources.ApplyResources(this.includePageNumbersCheckBox, "includePageNumbersCheckBox");
      this.includePageNumbersCheckBox.Name = "includePageNumbersCheckBox";
      this.includePageNumbersCheckBox.CheckedChanged += new EventHandler(this.includePageNumbersCheckBox_CheckedChanged);
      // 
      // pageBreakCheckBox
      // 
      resources.ApplyResources(this.pageBreakCheckBox, "pageBreakCheckBox");
      this.pageBreakCheckBox.Name = "pageBreakCheckBox";
      this.pageBreakCheckBox.CheckedChanged += new EventHandler(this.pageBreakCheckBox_CheckedChanged);
      // 
      // includeTOCCheckBox
      // 
      resources.ApplyResources(this.includeTOCCheckBox, "includeTOCCheckBox");
      this.includeTOCCheckBox.Name = "includeTOCCheckBox";
      this.includeTOCCheckBox.CheckedChanged += new EventHandler(this.includeTOCCheckBox_CheckedChanged);
      // 
      // includeVisibleReferencePanel
      // 
      this.includeVisibleReferencePanel.Controls.Add(this.visibleOnlyVisibleReferenceRadioButton);
      this.includeVisibleReferencePanel.Controls.Add(this.useViewSettingsVisibleReferenceRadioButton);
      resources.ApplyResources(this.includeVisibleReferencePanel, "includeVisibleReferencePanel");
      this.includeVisibleReferencePanel.Name = "includeVisibleReferencePanel";
      // 
      // visibleOnlyVisibleReferenceRadioButton
      // 
      resources.ApplyResources(this.visibleOnlyVisibleReferenceRadioButton, "visibleOnlyVisibleReferenceRadioButton");
      this.visibleOnlyVisibleReferenceRadioButton.Name = "visibleOnlyVisibleReferenceRadioButton";
      this.visibleOnlyVisibleReferenceRadioButton.TabStop = true;
      this.visibleOnlyVisibleReferenceRadioButton.UseVisualStyleBackColor = true;
      // 
      // useViewSettingsVisibleReferenceRadioButton
      // 
      resources.ApplyResources(this.useViewSettingsVisibleReferenceRadioButton, "useViewSettingsVisibleReferenceRadioButton");
      this.useViewSettingsVisibleReferenceRadioButton.Name = "useViewSettingsVisibleReferenceRadioButton";
      this.useViewSettingsVisibleReferenceRadioButton.TabStop = true;
      this.useViewSettingsVisibleReferenceRadioButton.UseVisualStyleBackColor = true;
      this.useViewSettingsVisibleReferenceRadioButton.CheckedChanged += new EventHandler(this.useViewSettingsVisibleReferenceRadioButton_CheckedChanged);
      // 
      // includeMainImagePanel
      // 
      this.includeMainImagePanel.Controls.Add(this.useViewSettingsMainImageRadioButton);
      this.includeMainImagePanel.Controls.Add(this.infraredOnlyMainImageRadioButton);
      resources.ApplyResources(this.includeMainImagePanel, "includeMainImagePanel");
      this.includeMainImagePanel.Name = "includeMainImagePanel";
      // 
      // useViewSettingsMainImageRadioButton
      // 
      resources.ApplyResources(this.useViewSettingsMainImageRadioButton, "useViewSettingsMainImageRadioButton");
      this.useViewSettingsMainImageRadioButton.Name = "useViewSettingsMainImageRadioButton";
      this.useViewSettingsMainImageRadioButton.TabStop = true;
      this.useViewSettingsMainImageRadioButton.UseVisualStyleBackColor = true;
      this.useViewSettingsMainImageRadioButton.CheckedChanged += new EventHandler(this.useViewSettingsMainImageRadioButton_CheckedChanged);
      // 
      // infraredOnlyMainImageRadioButton
      // 
      resources.ApplyResources(this.infraredOnlyMainImageRadioButton, "infraredOnlyMainImageRadioButton");
      this.infraredOnlyMainImageRadioButton.Name = "infraredOnlyMainImageRadioButton";
      this.infraredOnlyMainImageRadioButton.TabStop = true;
      this.infraredOnlyMainImageRadioButton.UseVisualStyleBackColor = true;
      // 
      // includeAnnotationsCheckBox
      // 
      resources.ApplyResources(this.includeAnnotationsCheckBox, "includeAnnotationsCheckBox");
      this.includeAnnotationsCheckBox.Name = "includeAnnotationsCheckBox";
      this.includeAnnotationsCheckBox.CheckedChanged += new EventHandler(this.includeAnnotationsCheckBox_CheckedChanged);
      // 
      // includePaletteCheckBox
      // 
      resources.ApplyResources(this.includePaletteCheckBox, "includePaletteCheckBox");
      this.includePaletteCheckBox.Name = "includePaletteCheckBox";
      this.includePaletteCheckBox.CheckedChanged += new EventHandler(this.includePaletteCheckBox_CheckedChanged);
      // 
      // includeHistogramCheckBox
      // 
      resources.ApplyResources(this.includeHistogramCheckBox, "includeHistogramCheckBox");
      this.includeHistogramCheckBox.Name = "includeHistogramCheckBox";
      this.includeHistogramCheckBox.CheckedChanged += new EventHandler(this.includeHistogramCheckBox_CheckedChanged);
      // 
      // includeVLReferenceCheckBox
      // 
      resources.ApplyResources(this.includeVLReferenceCheckBox, "includeVLReferenceCheckBox");
      this.includeVLReferenceCheckBox.Name = "includeVLReferenceCheckBox";
      this.includeVLReferenceCheckBox.CheckedChanged += new EventHandler(this.includeVLReferenceCheckBox_CheckedChanged);
      this.includeVLReferenceCheckBox.Move += new EventHandler(this.OnIncludeVLReferenceMoved);
      // 
      // appearancePage
      // 
      resources.ApplyResources(this.appearancePage, "appearancePage");
      this.appearancePage.Controls.Add(this.appearancePanel);
      this.appearancePage.Name = "appearancePage";
      this.appearancePage.UseVisualStyleBackColor = true;
      // 
      // appearancePanel
      // 
      resources.ApplyResources(this.appearancePanel, "appearancePanel");
      this.appearancePanel.Controls.Add(this.secondaryColorSelector);
      this.appearancePanel.Controls.Add(this.primaryColorSelector);
      this.appearancePanel.Controls.Add(this.pageFooterSelector);
      this.appearancePanel.Controls.Add(this.pageHeaderSelector);
      this.appearancePanel.Controls.Add(this.pageFooterLabel);
      this.appearancePanel.Controls.Add(this.pageHeaderLabel);
      this.appearancePanel.Controls.Add(this.overrideSecondaryColorCheckBox);
      this.appearancePanel.Controls.Add(this.watermarkSelector);
      this.appearancePanel.Controls.Add(this.overridePrimaryColorCheckBox);
      this.appearancePanel.Controls.Add(this.includeWatermarkCheckBox);
      this.appearancePanel.Name = "appearancePanel";
      // 
      // secondaryColorSelector
      // 
      resources.ApplyResources(this.secondaryColorSelector, "secondaryColorSelector");
      this.secondaryColorSelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.secondaryColorSelector.DropDownHeight = 256;
      this.secondaryColorSelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.secondaryColorSelector.FormattingEnabled = true;
      this.secondaryColorSelector.Items.AddRange(new object[] {
            resources.GetObject("secondaryColorSelector.Items"),
            resources.GetString("secondaryColorSelector.Items1")});
      this.secondaryColorSelector.Name = "secondaryColorSelector";
      this.secondaryColorSelector.ColorChanged += new EventHandler(this.secondaryColorSelector_ColorChanged);
      // 
      // primaryColorSelector
      // 
      resources.ApplyResources(this.primaryColorSelector, "primaryColorSelector");
      this.primaryColorSelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.primaryColorSelector.DropDownHeight = 256;
      this.primaryColorSelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.primaryColorSelector.FormattingEnabled = true;
      this.primaryColorSelector.Items.AddRange(new object[] {
            resources.GetObject("primaryColorSelector.Items"),
            resources.GetString("primaryColorSelector.Items1")});
      this.primaryColorSelector.Name = "primaryColorSelector";
      this.primaryColorSelector.ColorChanged += new EventHandler(this.primaryColorSelector_ColorChanged);
      // 
      // pageFooterSelector
      // 
      resources.ApplyResources(this.pageFooterSelector, "pageFooterSelector");
      this.pageFooterSelector.DropDownHeight = 400;
      this.pageFooterSelector.Name = "pageFooterSelector";
      this.pageFooterSelector.TextChanged += new EventHandler(this.pageFooterSelector_TextChanged);
      // 
      // pageHeaderSelector
      // 
      resources.ApplyResources(this.pageHeaderSelector, "pageHeaderSelector");
      this.pageHeaderSelector.DropDownHeight = 400;
      this.pageHeaderSelector.Name = "pageHeaderSelector";
      this.pageHeaderSelector.TextChanged += new EventHandler(this.pageHeaderSelector_TextChanged);
      // 
      // pageFooterLabel
      // 
      resources.ApplyResources(this.pageFooterLabel, "pageFooterLabel");
      this.pageFooterLabel.Name = "pageFooterLabel";
      // 
      // pageHeaderLabel
      // 
      resources.ApplyResources(this.pageHeaderLabel, "pageHeaderLabel");
      this.pageHeaderLabel.Name = "pageHeaderLabel";
      // 
      // overrideSecondaryColorCheckBox
      // 
      resources.ApplyResources(this.overrideSecondaryColorCheckBox, "overrideSecondaryColorCheckBox");
      this.overrideSecondaryColorCheckBox.Name = "overrideSecondaryColorCheckBox";
      this.overrideSecondaryColorCheckBox.CheckedChanged += new EventHandler(this.overrideSecondaryColorCheckBox_CheckedChanged);
      // 
      // watermarkSelector
      // 
      resources.ApplyResources(this.watermarkSelector, "watermarkSelector");
      this.watermarkSelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.watermarkSelector.DropDownHeight = 400;
      this.watermarkSelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.watermarkSelector.ImageFolder = null;
      this.watermarkSelector.Name = "watermarkSelector";
      this.watermarkSelector.ImageChanged += new EventHandler(this.watermarkSelector_ImageChanged);
      this.watermarkSelector.ImageFolderChanged += new EventHandler(this.ImageFolderChanged);
      // 
      // overridePrimaryColorCheckBox
      // 
      resources.ApplyResources(this.overridePrimaryColorCheckBox, "overridePrimaryColorCheckBox");
      this.overridePrimaryColorCheckBox.Name = "overridePrimaryColorCheckBox";
      this.overridePrimaryColorCheckBox.CheckedChanged += new EventHandler(this.overridePrimaryColorCheckBox_CheckedChanged);
      // 
      // includeWatermarkCheckBox
      // 
      resources.ApplyResources(this.includeWatermarkCheckBox, "includeWatermarkCheckBox");
      this.includeWatermarkCheckBox.Name = "includeWatermarkCheckBox";
      this.includeWatermarkCheckBox.CheckedChanged += new EventHandler(this.includeWatermarkCheckBox_CheckedChanged);
      // 
      // summaryPage
      // 
      resources.ApplyResources(this.summaryPage, "summaryPage");
      this.summaryPage.Controls.Add(this.summaryPanel);
      this.summaryPage.Name = "summaryPage";
      this.summaryPage.UseVisualStyleBackColor = true;
      // 
      // summaryPanel
      // 
      resources.ApplyResources(this.summaryPanel, "summaryPanel");
      this.summaryPanel.Controls.Add(this.includeReportSummaryCheckBox);
      this.summaryPanel.Controls.Add(this.summaryGroupBox);
      this.summaryPanel.Name = "summaryPanel";
      // 
      // includeReportSummaryCheckBox
      // 
      resources.ApplyResources(this.includeReportSummaryCheckBox, "includeReportSummaryCheckBox");
      this.includeReportSummaryCheckBox.Name = "includeReportSummaryCheckBox";
      this.includeReportSummaryCheckBox.CheckedChanged += new EventHandler(this.includeReportSummaryCheckBox_CheckedChanged_1);
      // 
      // summaryGroupBox
      // 
      resources.ApplyResources(this.summaryGroupBox, "summaryGroupBox");
      this.summaryGroupBox.Controls.Add(this.reportSummaryTableLabel);
      this.summaryGroupBox.Controls.Add(this.reportSummaryTableCtrl);
      this.summaryGroupBox.Controls.Add(this.reportSummarySelector);
      this.summaryGroupBox.Controls.Add(this.reportSummaryTextLabel);
      this.summaryGroupBox.Name = "summaryGroupBox";
      this.summaryGroupBox.TabStop = false;
      // 
      // reportSummaryTableLabel
      // 
      resources.ApplyResources(this.reportSummaryTableLabel, "reportSummaryTableLabel");
      this.reportSummaryTableLabel.Name = "reportSummaryTableLabel";
      // 
      // reportSummaryTableCtrl
      // 
      this.reportSummaryTableCtrl.AllowUserToResizeRows = false;
      resources.ApplyResources(this.reportSummaryTableCtrl, "reportSummaryTableCtrl");
      this.reportSummaryTableCtrl.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.reportSummaryTableCtrl.Columns.AddRange(new DataGridViewColumn[] {
            this.dataGridViewCheckBoxColumn7,
            this.dataGridViewTextBoxColumn6,
            this.dataGridViewTextBoxWithHistoryColumn6,
            this.dataGridViewCheckBoxColumn6,
            this.dataGridViewTextBoxColumn5,
            this.dataGridViewTextBoxWithHistoryColumn5,
            this.dataGridViewCheckBoxColumn5,
            this.dataGridViewTextBoxColumn4,
            this.dataGridViewTextBoxWithHistoryColumn4,
            this.dataGridViewCheckBoxColumn4,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewTextBoxWithHistoryColumn3,
            this.dataGridViewCheckBoxColumn3,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxWithHistoryColumn2});
      this.reportSummaryTableCtrl.Name = "reportSummaryTableCtrl";
      this.reportSummaryTableCtrl.RowTemplate.Height = 24;
      this.reportSummaryTableCtrl.SummaryFieldsChanged += new EventHandler(this.reportSummaryTableCtrl_SummaryFieldsChanged);
      // 
      // dataGridViewCheckBoxColumn7
      // 
      resources.ApplyResources(this.dataGridViewCheckBoxColumn7, "dataGridViewCheckBoxColumn7");
      this.dataGridViewCheckBoxColumn7.Name = "dataGridViewCheckBoxColumn7";
      // 
      // dataGridViewTextBoxColumn6
      // 
      resources.ApplyResources(this.dataGridViewTextBoxColumn6, "dataGridViewTextBoxColumn6");
      this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
      // 
      // dataGridViewTextBoxWithHistoryColumn6
      // 
      this.dataGridViewTextBoxWithHistoryColumn6.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      resources.ApplyResources(this.dataGridViewTextBoxWithHistoryColumn6, "dataGridViewTextBoxWithHistoryColumn6");
      this.dataGridViewTextBoxWithHistoryColumn6.Name = "dataGridViewTextBoxWithHistoryColumn6";
      // 
      // dataGridViewCheckBoxColumn6
      // 
      resources.ApplyResources(this.dataGridViewCheckBoxColumn6, "dataGridViewCheckBoxColumn6");
      this.dataGridViewCheckBoxColumn6.Name = "dataGridViewCheckBoxColumn6";
      // 
      // dataGridViewTextBoxColumn5
      // 
      resources.ApplyResources(this.dataGridViewTextBoxColumn5, "dataGridViewTextBoxColumn5");
      this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
      // 
      // dataGridViewTextBoxWithHistoryColumn5
      // 
      this.dataGridViewTextBoxWithHistoryColumn5.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      resources.ApplyResources(this.dataGridViewTextBoxWithHistoryColumn5, "dataGridViewTextBoxWithHistoryColumn5");
      this.dataGridViewTextBoxWithHistoryColumn5.Name = "dataGridViewTextBoxWithHistoryColumn5";
      // 
      // dataGridViewCheckBoxColumn5
      // 
      resources.ApplyResources(this.dataGridViewCheckBoxColumn5, "dataGridViewCheckBoxColumn5");
      this.dataGridViewCheckBoxColumn5.Name = "dataGridViewCheckBoxColumn5";
      // 
      // dataGridViewTextBoxColumn4
      // 
      resources.ApplyResources(this.dataGridViewTextBoxColumn4, "dataGridViewTextBoxColumn4");
      this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
      // 
      // dataGridViewTextBoxWithHistoryColumn4
      // 
      this.dataGridViewTextBoxWithHistoryColumn4.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      resources.ApplyResources(this.dataGridViewTextBoxWithHistoryColumn4, "dataGridViewTextBoxWithHistoryColumn4");
      this.dataGridViewTextBoxWithHistoryColumn4.Name = "dataGridViewTextBoxWithHistoryColumn4";
      // 
      // dataGridViewCheckBoxColumn4
      // 
      resources.ApplyResources(this.dataGridViewCheckBoxColumn4, "dataGridViewCheckBoxColumn4");
      this.dataGridViewCheckBoxColumn4.Name = "dataGridViewCheckBoxColumn4";
      // 
      // dataGridViewTextBoxColumn3
      // 
      resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
      this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
      // 
      // dataGridViewTextBoxWithHistoryColumn3
      // 
      this.dataGridViewTextBoxWithHistoryColumn3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      resources.ApplyResources(this.dataGridViewTextBoxWithHistoryColumn3, "dataGridViewTextBoxWithHistoryColumn3");
      this.dataGridViewTextBoxWithHistoryColumn3.Name = "dataGridViewTextBoxWithHistoryColumn3";
      // 
      // dataGridViewCheckBoxColumn3
      // 
      resources.ApplyResources(this.dataGridViewCheckBoxColumn3, "dataGridViewCheckBoxColumn3");
      this.dataGridViewCheckBoxColumn3.Name = "dataGridViewCheckBoxColumn3";
      // 
      // dataGridViewTextBoxColumn2
      // 
      resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
      this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
      // 
      // dataGridViewTextBoxWithHistoryColumn2
      // 
      this.dataGridViewTextBoxWithHistoryColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      resources.ApplyResources(this.dataGridViewTextBoxWithHistoryColumn2, "dataGridViewTextBoxWithHistoryColumn2");
      this.dataGridViewTextBoxWithHistoryColumn2.Name = "dataGridViewTextBoxWithHistoryColumn2";
      // 
      // reportSummarySelector
      // 
      resources.ApplyResources(this.reportSummarySelector, "reportSummarySelector");
      this.reportSummarySelector.DrawMode = DrawMode.OwnerDrawVariable;
      this.reportSummarySelector.DropDownHeight = 400;
      this.reportSummarySelector.DropDownStyle = ComboBoxStyle.DropDownList;
      this.reportSummarySelector.Name = "reportSummarySelector";
      this.reportSummarySelector.TabStop = false;
      this.reportSummarySelector.RtfChanged += new EventHandler(this.reportSummarySelector_TextChanged);
      // 
      // reportSummaryTextLabel
      // 
      resources.ApplyResources(this.reportSummaryTextLabel, "reportSummaryTextLabel");
      this.reportSummaryTextLabel.Name = "reportSummaryTextLabel";
      // 
      // dataGridViewCheckBoxColumn
      // 
      this.dataGridViewCheckBoxColumn.Name = "dataGridViewCheckBoxColumn";
      // 
      // dataGridViewCheckBoxColumn1
      // 
      this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
      // 
      // dataGridViewCheckBoxColumn2
      // 
      this.dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";
      // 
      // dataGridViewTextBoxColumn1
      // 
      this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
      // 
      // dataGridViewTextBoxWithHistoryColumn1
      // 
      this.dataGridViewTextBoxWithHistoryColumn1.Name = "dataGridViewTextBoxWithHistoryColumn1";
      resources.ApplyResources(this.dataGridViewTextBoxWithHistoryColumn1, "dataGridViewTextBoxWithHistoryColumn1");
      // 
      // dataGridViewTextBoxColumn
      // 
      this.dataGridViewTextBoxColumn.Name = "dataGridViewTextBoxColumn";
      // 
      // dataGridViewTextBoxWithHistoryColumn
      // 
      this.dataGridViewTextBoxWithHistoryColumn.Name = "dataGridViewTextBoxWithHistoryColumn";
      resources.ApplyResources(this.dataGridViewTextBoxWithHistoryColumn, "dataGridViewTextBoxWithHistoryColumn");
      // 
      // ReportConfigurationCtrl
      // 
      this.Controls.Add(this.tabCtrl);
      this.Name = "ReportConfigurationCtrl";
      resources.ApplyResources(this, "$this");
      this.tabCtrl.ResumeLayout(false);
      this.titlePage.ResumeLayout(false);
      this.titlePagePanel.ResumeLayout(false);
      this.titlePagePanel.PerformLayout();
      this.titlePageGroupBox.ResumeLayout(false);
      this.layoutPage.ResumeLayout(false);
      this.layoutPage.PerformLayout();
      this.rightColumnPanel.ResumeLayout(false);
      this.rightColumnPanel.PerformLayout();
      this.includeImageInfoPanel.ResumeLayout(false);
      this.includeImageInfoPanel.PerformLayout();
      this.includeMarkersPanel.ResumeLayout(false);
      this.includeMarkersPanel.PerformLayout();
      this.leftColumnPanel.ResumeLayout(false);
      this.leftColumnPanel.PerformLayout();
      this.includeVisibleReferencePanel.ResumeLayout(false);
      this.includeVisibleReferencePanel.PerformLayout();
      this.includeMainImagePanel.ResumeLayout(false);
      this.includeMainImagePanel.PerformLayout();
      this.appearancePage.ResumeLayout(false);
      this.appearancePanel.ResumeLayout(false);
      this.summaryPage.ResumeLayout(false);
      this.summaryPanel.ResumeLayout(false);
      this.summaryPanel.PerformLayout();
      this.summaryGroupBox.ResumeLayout(false);
      this.summaryGroupBox.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.reportSummaryTableCtrl)).EndInit();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Only designer code for non-visual components would create this. The shown layout never
    /// assigns it, so Dispose finds it null.
    /// </summary>
    private System.ComponentModel.Container components;
    /// <summary>
    /// Holds four pages in this order: title page, layout, appearance and summary.
    /// </summary>
    private TabControl tabCtrl;
    private TabPage appearancePage;
    private TabPage summaryPage;
    /// <summary>
    /// Its RtfChanged event is wired to reportSummarySelector_TextChanged, which stores both plain
    /// text and RTF.
    /// </summary>
    private RtfBoxWithHistory reportSummarySelector;
    private Label reportSummaryTextLabel;
    private CheckBox includeReportSummaryCheckBox;
    private GroupBox titlePageGroupBox;
    private CheckBox includeTitlePageCheckBox;
    private CheckBox includeTitlePageImageCheckBox;
    private CheckBox includeLogoCheckBox;
    /// <summary>
    /// Title page image selector. Its ImageChanged and ImageFolderChanged events are wired in
    /// InitializeComponent.
    /// </summary>
    private ImageBoxWithHistory titlePageImageSelector;
    private ImageBoxWithHistory companyLogoSelector;
    private TextBoxWithHistory reportSubtitleSelector;
    private Label reportSubtitleLabel;
    private TextBoxWithHistory reportTitleSelector;
    private Label reportTitleLabel;
    private RtfBoxWithHistory clientContactSelector;
    private Label clientContactLabel;
    private TextBoxWithHistory clientNameSelector;
    private Label clientNameLabel;
    private RtfBoxWithHistory companyContactSelector;
    private Label companyContactLabel;
    private TextBoxWithHistory companyNameSelector;
    private Label companyNameLabel;
    /// <summary>
    /// Watermark selector. It shares the image folder handler with the other two image selectors.
    /// </summary>
    private ImageBoxWithHistory watermarkSelector;
    private CheckBox includeWatermarkCheckBox;
    private TextBoxWithHistory pageFooterSelector;
    private TextBoxWithHistory pageHeaderSelector;
    private Label pageFooterLabel;
    private Label pageHeaderLabel;
    private GroupBox summaryGroupBox;
    private Label reportSummaryTableLabel;
    private TabPage titlePage;
    private Panel appearancePanel;
    private Panel titlePagePanel;
    private Panel summaryPanel;
    /// <summary>
    /// Grid with fifteen designer columns, added as five groups of a check box column, a text
    /// column and a history text column.
    /// </summary>
    private ReportSummaryTableCtrl reportSummaryTableCtrl;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn;
    private DataGridViewTextBoxWithHistoryColumn dataGridViewTextBoxWithHistoryColumn;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private DataGridViewTextBoxWithHistoryColumn dataGridViewTextBoxWithHistoryColumn1;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
    private TabPage layoutPage;
    private Panel rightColumnPanel;
    /// <summary>
    /// Positioned by IndentRadioButtonPanel under includeImageInfoCheckBox and enabled only while
    /// that box is ticked.
    /// </summary>
    private Panel includeImageInfoPanel;
    private CheckBox imageInfoLensDescCheckBox;
    private CheckBox imageInfoDspVersionCheckBox;
    private CheckBox imageInfoLensSNCheckBox;
    private CheckBox imageInfoOcaVersionCheckBox;
    private CheckBox imageInfoFileNameCheckBox;
    private CheckBox imageInfoModelCheckBox;
    private CheckBox imageInfoCalibrationCheckBox;
    private CheckBox imageInfoCameraSNCheckBox;
    private CheckBox imageInfoManufacturerCheckBox;
    private CheckBox imageInfoEmissivityCheckBox;
    private CheckBox imageInfoBackgroundCheckBox;
    private CheckBox imageInfoTimeCheckBox;
    private CheckBox imageInfoAverageCheckBox;
    private CheckBox imageInfoRangeCheckBox;
    private CheckBox includeMarkersCheckBox;
    /// <summary>
    /// Holds the six marker column checkboxes and is positioned under includeMarkersCheckBox.
    /// </summary>
    private Panel includeMarkersPanel;
    private CheckBox includeBackgroundTemperatureColumnCheckBox;
    private CheckBox includeEmissivityColumnCheckBox;
    private CheckBox includeMaxTempColumnCheckBox;
    private CheckBox includeStdevColumnCheckBox;
    private CheckBox includeMinTempColumnCheckBox;
    private CheckBox includeAvgTempColumnCheckBox;
    private CheckBox includeImageInfoCheckBox;
    private Panel leftColumnPanel;
    /// <summary>
    /// Rows are rebuilt by OnNewReportConfig. Each row index maps to a chart type through
    /// graphDisplayComboBoxMapping.
    /// </summary>
    private ComboBox graphDisplayComboBox;
    private CheckBox keepTablesTogetherCheckBox;
    private CheckBox includeMainImageCheckBox;
    private CheckBox includeIRPhotoNotesCheckBox;
    private CheckBox includeInspectionSummaryCheckBox;
    private CheckBox includeIRReferenceCheckBox;
    private CheckBox includePageNumbersCheckBox;
    private CheckBox pageBreakCheckBox;
    private CheckBox includeTOCCheckBox;
    /// <summary>
    /// Holds the two visible reference radio buttons. It is enabled with
    /// includeVLReferenceCheckBox.
    /// </summary>
    private Panel includeVisibleReferencePanel;
    private RadioButton visibleOnlyVisibleReferenceRadioButton;
    private RadioButton useViewSettingsVisibleReferenceRadioButton;
    /// <summary>
    /// Holds the two main image radio buttons. It is enabled while a config is loaded.
    /// </summary>
    private Panel includeMainImagePanel;
    private RadioButton useViewSettingsMainImageRadioButton;
    private RadioButton infraredOnlyMainImageRadioButton;
    private CheckBox includeAnnotationsCheckBox;
    private CheckBox includePaletteCheckBox;
    private CheckBox includeHistogramCheckBox;
    private CheckBox includeVLReferenceCheckBox;
    /// <summary>
    /// When checked, the config's primary colour is used. When unchecked, the selector shows the
    /// template's colour.
    /// </summary>
    private CheckBox overridePrimaryColorCheckBox;
    /// <summary>
    /// Its Items[1] caption is replaced in UpdateTranslations, and its ColorChanged event is wired
    /// to primaryColorSelector_ColorChanged.
    /// </summary>
    private ColorBoxWithHistory primaryColorSelector;
    private ColorBoxWithHistory secondaryColorSelector;
    private CheckBox overrideSecondaryColorCheckBox;
    private CheckBox imageInfoTransmissionCheckBox;
    private CheckBox imageInfoCompassCheckBox;
    private CheckBox imageInfoSelmetraWirelessMeasurementsCheckBox;
    private CheckBox imageInfoSeverityCheckBox;
    private CheckBox imageInfoGPSCheckBox;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn3;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private DataGridViewTextBoxWithHistoryColumn dataGridViewTextBoxWithHistoryColumn2;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn4;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
    private DataGridViewTextBoxWithHistoryColumn dataGridViewTextBoxWithHistoryColumn3;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn5;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
    private DataGridViewTextBoxWithHistoryColumn dataGridViewTextBoxWithHistoryColumn4;
    private CheckBox imageInfoAirTempAdjustmentCheckBox;
    private CheckBox imageInfoHumidityAdjustmentCheckBox;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn6;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
    private DataGridViewTextBoxWithHistoryColumn dataGridViewTextBoxWithHistoryColumn5;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn7;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
    private DataGridViewTextBoxWithHistoryColumn dataGridViewTextBoxWithHistoryColumn6;
  }
}
