/*
 * Dialog that gathers frame-export settings and writes each choice into a caller-supplied
 * VideoExportHelper, which also supplies the frame count, preview size, format lists and preview
 * images. The user picks either a start/end range or a list of single frames, one export kind
 * (video, images, data or is2) with its options, and a folder and base name. Track bars, frame
 * text boxes, previews and time labels are kept in step, and the start frame is held at or below
 * the end frame. The folder, name and extension are combined into a displayed full path. OK asks
 * before overwriting existing targets, deletes the confirmed ones and closes.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.Utils;
using Selmetra.Thermography.SmartView.Properties;

namespace Selmetra.Thermography.SmartView
{
  /// <summary>
  /// Control state is copied into _vidHelper as each choice changes, not read back when OK is
  /// pressed, so any handler that alters a choice must also update the helper. Frame positions are
  /// zero-based in the track bars and the helper, and one-based in the text boxes and in the
  /// individual-frame list.
  /// </summary>
  public class VideoExportForm : Form
  {
    #region Member Variables

    private Container _components;
    private Label _startFramePreview;
    private Label _endFramePreview;
    private Label _firstFramePreviewLabel;
    private Label _lastFramePreviewLabel;
    private TrackBar _startFrameTrackBar;
    private TextBox _startFrameTextBox;
    private TrackBar _endFrameTrackBar;
    private TextBox _endFrameTextBox;
    private GroupBox _frameSelectGroupBox;
    private RadioButton _individualFrameRadioButton;
    private RadioButton _rangeFrameRadioButton;
    private Label _firstFrameLabel;
    private Label _lastFrameLabel;
    private Label _firstFrameTime;
    private Label _lastFrameTime;
    private Button _cancelButton;
    private Button _okButton;
    private Button _helpButton;
    private Button _browseButton;
    private Label _fileLabel;
    private TextBox _exportFileTextBox;
    private TextBox _fullPathTextBox;
    private Label _locationLabel;
    private TextBox _exportLocationTextBox;
    private RadioButton _videoRadioButton;
    private RadioButton _imageRadioButton;
    private RadioButton _dataRadioButton;
    private RadioButton _is2RadioButton;
    private Label _firstPreviewOutline;
    private Label _lastPreviewOutline;
    private GroupBox _exportGroupBox;
    private Button _addFrameButton;
    private TextBox _addedFramesTextBox;
    private Label _selectedFramesLabel;
    private Button _removeLastFrameButton;
    private Button _removeAllFramesButton;
    private ComboBox _dataFormatComboBox;
    private Label _dataFormatLabel;
    private Label _imageFormatLabel;
    private ComboBox _imageFormatComboBox;
    private Label _imageTypeLabel;
    private EnumComboBox _imageTypeComboBox;
    private Label _videoFormatLabel;
    private ComboBox _videoFormatComboBox;
    private Label _videoTypeLabel;
    private EnumComboBox _videoTypeComboBox;
    private CheckBox _videoMarkersCheckBox;
    private CheckBox _imageMarkersCheckBox;
    private CheckBox _dataMarkersCheckBox;
    private CheckBox _videoTimeStampCheckBox;
    private CheckBox _imageTimeStampCheckBox;
    private CheckBox _videoPaletteCheckBox;
    private CheckBox _imagePaletteCheckBox;
    private CheckBox _dataMarkersOnlyCheckBox;
    private Label _featuresDisabledLabel;
    /// <summary>
    /// Backing value for the SavedFileName setter. The getter reads the helper instead, so the two
    /// agree only because the setter writes the helper on every call.
    /// </summary>
    private string _savedFileName;

    /// <summary>
    /// Shared with the caller. The form reads sizes, frame counts, format lists, frame timing and
    /// previews from it, and every handler writes its choice back to it.
    /// </summary>
    private VideoExportHelper _vidHelper;

    /// <summary>
    /// Topic string passed to PDFHelp.ShowHelp by the Help button.
    /// </summary>
    private const string HelpTopic = @"8 ";

    #endregion Member Variables

    #region Constructors

    /// <summary>
    /// The helper must be set before InitializeComponent, which reads its sizes, frame counts and
    /// format lists.
    /// </summary>
    public VideoExportForm(VideoExportHelper vidHelper)
    {
      this._vidHelper = vidHelper;

      InitializeComponent();
      // Translated strings replace the English defaults set in InitializeComponent. This must run
      // after the controls exist.
      this.UpdateTranslations();
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Folder part of the export path, held in the location text box. Assigning the text box also
    /// fires ExportLocationTextBox_TextChanged, so the helper folder and the full path are
    /// refreshed both by that handler and by the setter's own lines.
    /// </summary>
    private string ExportFolder
    {
      get
      {
        return this._exportLocationTextBox.Text;
      }

      set
      {
        this._exportLocationTextBox.Text = value;
        // Rebuilds the full path so it uses the new folder.
        this.ExportFullPath = this.ExportFullPath;
        this._vidHelper.ExportFolder = this._exportLocationTextBox.Text;
      }
    }

    /// <summary>
    /// Full target path shown in the disabled text box. For video it names the single output file.
    /// For the other kinds it carries the "_###" placeholder, so only the video overwrite check
    /// tests this path with File.Exists.
    /// </summary>
    private string ExportFullPath
    {
      get
      {
        return this._fullPathTextBox.Text;
      }

      // The setter ignores the assigned value and rebuilds the path from folder, file name, format
      // and extension. Callers assign the property to itself to refresh it after any of those
      // change.
      set
      {
        // The folder is joined to the file name with a backslash unless it already ends in one.
        // For example, "C:\out" plus "run" gives "C:\out\run.avi", and "C:\out\" gives the same.
        // Every format except video also inserts "_###", as in "C:\out\run_###.bmp", to show that
        // frame numbers will be added.
        if (this.ExportFolder.Length > 0 && this.ExportFolder[this.ExportFolder.Length - 1] == '\\')
        {
          if (this._vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Video)
          {
            this._fullPathTextBox.Text = this.ExportFolder + this.ExportFileName + this._vidHelper.Extension;
          }
          else
          {
            this._fullPathTextBox.Text = this.ExportFolder + this.ExportFileName + "_###" + this._vidHelper.Extension;
          }
        }
        else
        {
          if (this._vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Video)
          {
            this._fullPathTextBox.Text = this.ExportFolder + System.IO.Path.DirectorySeparatorChar + this.ExportFileName + this._vidHelper.Extension;
          }
          else
          {
            this._fullPathTextBox.Text = this.ExportFolder + "\\" + this.ExportFileName + "_###" + this._vidHelper.Extension;
          }
        }
        // The helper's copy is kept equal to the text box. The overwrite checks rely on this.
        this._vidHelper.ExportFullPath = this._fullPathTextBox.Text;
      }
    }

    /// <summary>
    /// Base name only. The extension is kept in the helper and appended when the full path is
    /// built. The format handlers assign this property to itself to refresh the path.
    /// </summary>
    private string ExportFileName
    {
      get
      {
        return this._exportFileTextBox.Text;
      }

      set
      {
        // Only the name without its extension is kept, so typing "run.avi" stores "run". Assigning
        // the text box fires TextChanged, which calls this setter again. Recursion stops because
        // stripping again leaves the text unchanged, and TextChanged does not fire when the text
        // is unchanged.
        string ext = System.IO.Path.GetFileNameWithoutExtension(value);
        this._exportFileTextBox.Text = ext;
        this.ExportFullPath = this.ExportFullPath;
        // The helper receives the stripped name as read back from the box.
        this._vidHelper.ExportFileName = this._exportFileTextBox.Text;
      }
    }

    /// <summary>
    /// Last usable base name typed by the user. Reads go to the helper, and writes filter out empty
    /// and wildcard names first.
    /// </summary>
    private string SavedFileName
    {
      get
      {
        return _vidHelper.SavedFileName;
      }

      // An empty name or a name starting with '*' (a wildcard) does not replace the last accepted
      // name. The helper still receives the previous value, which is null until a valid name is
      // first seen.
      set
      {
        string ext = System.IO.Path.GetFileNameWithoutExtension(value);
        // For example, "run.bmp" stores "run". "*.bmp" yields "*" and an empty input yields an
        // empty string, and both of these keep the previous name.
        if ((ext.Length > 0) && (ext[0] != '*'))
        {
          _savedFileName = System.IO.Path.GetFileNameWithoutExtension(value);
        }
        _vidHelper.SavedFileName = _savedFileName;
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Creates and lays out every control in code, seeds the track bars and frame boxes from the
    /// helper's LastFrame, and binds the format boxes to the helper's lists. Each preview sits 10
    /// pixels inside a black square whose side is max(ScaledWidth, ScaledHeight) + 10. A 320 by 240
    /// preview gives a 330 square, and the selected-frames controls then get 455 - 330 = 125 pixels
    /// of width. Assigning the file and folder texts fires their TextChanged handlers, and
    /// selecting the default radio buttons fires the mode handlers, all inside this method.
    /// </summary>
    private void InitializeComponent()
    {
      this._startFramePreview = new Label();
      this._endFramePreview = new Label();
      this._firstFramePreviewLabel = new Label();
      this._lastFramePreviewLabel = new Label();
      this._startFrameTextBox = new TextBox();
      this._startFrameTrackBar = new TrackBar();
      this._endFrameTextBox = new TextBox();
      this._endFrameTrackBar = new TrackBar();
      this._frameSelectGroupBox = new GroupBox();
      this._exportGroupBox = new GroupBox();
      this._individualFrameRadioButton = new RadioButton();
      this._rangeFrameRadioButton = new RadioButton();
      this._firstFrameLabel = new Label();
      this._lastFrameLabel = new Label();
      this._firstFrameTime = new Label();
      this._lastFrameTime = new Label();
      this._cancelButton = new Button();
      this._okButton = new Button();
      this._helpButton = new Button();
      this._fileLabel = new Label();
      this._exportFileTextBox = new TextBox();
      this._fullPathTextBox = new TextBox();
      this._locationLabel = new Label();
      this._exportLocationTextBox = new TextBox();
      this._browseButton = new Button();
      this._videoRadioButton = new RadioButton();
      this._imageRadioButton = new RadioButton();
      this._dataRadioButton = new RadioButton();
      this._is2RadioButton = new RadioButton();
      this._firstPreviewOutline = new Label();
      this._lastPreviewOutline = new Label();
      this._addFrameButton = new Button();
      this._addedFramesTextBox = new TextBox();
      this._selectedFramesLabel = new Label();
      this._removeLastFrameButton = new Button();
      this._removeAllFramesButton = new Button();
      this._imageFormatLabel = new Label();
      this._imageFormatComboBox = new ComboBox();
      this._imageTypeLabel = new Label();
      this._imageTypeComboBox = new EnumComboBox();
      this._dataFormatComboBox = new ComboBox();
      this._dataFormatLabel = new Label();
      this._videoFormatLabel = new Label();
      this._videoFormatComboBox = new ComboBox();
      this._videoTypeLabel = new Label();
      this._videoTypeComboBox = new EnumComboBox();
      this._videoMarkersCheckBox = new CheckBox();
      this._imageMarkersCheckBox = new CheckBox();
      this._dataMarkersCheckBox = new CheckBox();
      this._videoTimeStampCheckBox = new CheckBox();
      this._imageTimeStampCheckBox = new CheckBox();
      this._videoPaletteCheckBox = new CheckBox();
      this._imagePaletteCheckBox = new CheckBox();
      this._dataMarkersOnlyCheckBox = new CheckBox();
      this._featuresDisabledLabel = new Label();

      //
      // _frameSelectGroupBox
      //
      this._frameSelectGroupBox.Controls.Add(this._individualFrameRadioButton);
      this._frameSelectGroupBox.Controls.Add(this._rangeFrameRadioButton);
      this._frameSelectGroupBox.Controls.Add(this._firstFrameTime);
      this._frameSelectGroupBox.Controls.Add(this._lastFrameTime);
      this._frameSelectGroupBox.Controls.Add(this._firstFrameLabel);
      this._frameSelectGroupBox.Controls.Add(this._lastFrameLabel);
      this._frameSelectGroupBox.Controls.Add(this._firstPreviewOutline);
      this._frameSelectGroupBox.Controls.Add(this._lastPreviewOutline);
      this._frameSelectGroupBox.Controls.Add(this._firstFramePreviewLabel);
      this._frameSelectGroupBox.Controls.Add(this._lastFramePreviewLabel);
      this._frameSelectGroupBox.Controls.Add(this._startFramePreview);
      this._frameSelectGroupBox.Controls.Add(this._endFramePreview);
      this._frameSelectGroupBox.Controls.Add(this._addFrameButton);
      this._frameSelectGroupBox.Controls.Add(this._addedFramesTextBox);
      this._frameSelectGroupBox.Controls.Add(this._selectedFramesLabel);
      this._frameSelectGroupBox.Controls.Add(this._removeLastFrameButton);
      this._frameSelectGroupBox.Controls.Add(this._removeAllFramesButton);
      this._frameSelectGroupBox.Controls.Add(this._featuresDisabledLabel);
      //
      // _exportGroupBox
      //
      this._exportGroupBox.Controls.Add(this._videoRadioButton);
      this._exportGroupBox.Controls.Add(this._imageRadioButton);
      this._exportGroupBox.Controls.Add(this._dataRadioButton);
      this._exportGroupBox.Controls.Add(this._is2RadioButton);
      this._exportGroupBox.Controls.Add(this._imageFormatLabel);
      this._exportGroupBox.Controls.Add(this._imageFormatComboBox);
      this._exportGroupBox.Controls.Add(this._imageTypeLabel);
      this._exportGroupBox.Controls.Add(this._imageTypeComboBox);
      this._exportGroupBox.Controls.Add(this._dataFormatComboBox);
      this._exportGroupBox.Controls.Add(this._dataFormatLabel);
      this._exportGroupBox.Controls.Add(this._videoFormatComboBox);
      this._exportGroupBox.Controls.Add(this._videoFormatLabel);
      this._exportGroupBox.Controls.Add(this._videoTypeComboBox);
      this._exportGroupBox.Controls.Add(this._videoTypeLabel);
      this._exportGroupBox.Controls.Add(this._videoMarkersCheckBox);
      this._exportGroupBox.Controls.Add(this._imageMarkersCheckBox);
      this._exportGroupBox.Controls.Add(this._dataMarkersCheckBox);
      this._exportGroupBox.Controls.Add(this._videoTimeStampCheckBox);
      this._exportGroupBox.Controls.Add(this._imageTimeStampCheckBox);
      this._exportGroupBox.Controls.Add(this._videoPaletteCheckBox);
      this._exportGroupBox.Controls.Add(this._imagePaletteCheckBox);
      this._exportGroupBox.Controls.Add(this._dataMarkersOnlyCheckBox);
      //
      // _fileLabel
      //
      this._fileLabel.AutoSize = true;
      this._fileLabel.Location = new Point(13, 488);
      this._fileLabel.Name = "_fileLabel";
      this._fileLabel.Size = new Size(36, 13);
      this._fileLabel.Text = "File:";
      //
      // _exportFileTextBox
      //
      this._exportFileTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this._exportFileTextBox.Location = new Point(40, 510);
      this._exportFileTextBox.Name = "_exportFileTextBox";
      this._exportFileTextBox.Size = new Size(808, 20);
      this._exportFileTextBox.TextChanged += new System.EventHandler(this.ExportFileTextBox_TextChanged);
      this._exportFileTextBox.Text = this._vidHelper.ExportFileName;
      //
      // _fullPathTextBox
      //
      this._fullPathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this._fullPathTextBox.BackColor = SystemColors.Control;
      this._fullPathTextBox.Enabled = false;
      this._fullPathTextBox.Location = new Point(40, 610);
      this._fullPathTextBox.Name = "_fullPathTextBox";
      this._fullPathTextBox.Size = new Size(808, 20);
      this._fullPathTextBox.Text = this._vidHelper.ExportFullPath;
      //
      // _locationLabel
      //
      this._locationLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this._locationLabel.ImeMode = ImeMode.NoControl;
      this._locationLabel.Location = new Point(13, 542);
      this._locationLabel.Name = "_locationLabel";
      this._locationLabel.Size = new Size(250, 16);
      this._locationLabel.Text = "Location:";
      //
      // _exportLocationTextBox
      //
      this._exportLocationTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this._exportLocationTextBox.Location = new Point(40, 563);
      this._exportLocationTextBox.Name = "_exportLocationTextBox";
      this._exportLocationTextBox.Size = new Size(808, 20);
      this._exportLocationTextBox.TextChanged += new System.EventHandler(this.ExportLocationTextBox_TextChanged);
      this._exportLocationTextBox.Text = this._vidHelper.ExportFolder;
      //
      // _browseButton
      //
      this._browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this._browseButton.ImeMode = ImeMode.NoControl;
      this._browseButton.Location = new Point(864, 563);
      this._browseButton.Name = "_browseButton";
      this._browseButton.Size = new Size(26, 20);
      this._browseButton.Text = "...";
      this._browseButton.Click += new System.EventHandler(this.BrowseButton_Click);
      //
      // _helpButton
      //
      this._helpButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this._helpButton.ImeMode = ImeMode.NoControl;
      this._helpButton.Location = new Point(773, 650);
      this._helpButton.Name = "_helpButton";
      this._helpButton.Size = new Size(75, 23);
      this._helpButton.TabIndex = 17;
      this._helpButton.Text = "Help";
      this._helpButton.Click += new System.EventHandler(this.HelpButton_Click);
      //
      // _cancelButton
      //
      this._cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this._cancelButton.DialogResult = DialogResult.Cancel;
      this._cancelButton.ImeMode = ImeMode.NoControl;
      this._cancelButton.Location = new Point(693, 650);
      this._cancelButton.Name = "_cancelButton";
      this._cancelButton.Size = new Size(75, 23);
      this._cancelButton.Text = "Cancel";
      this._cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
      //
      // _okButton
      //
      this._okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this._okButton.ImeMode = ImeMode.NoControl;
      this._okButton.Location = new Point(613, 650);
      this._okButton.Name = "_okButton";
      this._okButton.Size = new Size(75, 23);
      this._okButton.Text = "OK";
      this._okButton.Click += new System.EventHandler(this.OkButton_Click);

      //create a black display picturebox that is a square, pre-fill it with black
      //so you only need to load the display image

      int imgBoxSquareDimention = Math.Max(this._vidHelper.ScaledWidth + 10, this._vidHelper.ScaledHeight + 10);
      Image blackSquareImage = new Bitmap(imgBoxSquareDimention, imgBoxSquareDimention);
      using (Graphics g = Graphics.FromImage(blackSquareImage))
      {
        g.FillRectangle(new SolidBrush(Color.Black), new Rectangle(0, 0, imgBoxSquareDimention, imgBoxSquareDimention));
      }

      this._firstPreviewOutline.Location = new Point(15, 150);
      this._firstPreviewOutline.Size = new Size(imgBoxSquareDimention, imgBoxSquareDimention);
      this._firstPreviewOutline.Name = "_firstPreviewOutline";
      this._firstPreviewOutline.Image = blackSquareImage;

      this._lastPreviewOutline.Location = new Point(250, 150);
      this._lastPreviewOutline.Size = new Size(imgBoxSquareDimention, imgBoxSquareDimention);
      this._lastPreviewOutline.Name = "_lastPreviewOutline";
      this._lastPreviewOutline.Image = blackSquareImage;

      this._startFramePreview.Location = new Point(15 + 10, 150 + 10);
      this._startFramePreview.Name = "_startFramePreview";
      this._startFramePreview.Size = new Size(this._vidHelper.ScaledWidth, this._vidHelper.ScaledHeight);

      this._endFramePreview.Location = new Point(250 + 10, 150 + 10);
      this._endFramePreview.Name = "_endFramePreview";
      this._endFramePreview.Size = new Size(this._vidHelper.ScaledWidth, this._vidHelper.ScaledHeight);

      // add a label to the first picturebox so we can describe it
      this._firstFramePreviewLabel.Location = new Point(15 + 10, 150 + 10 + imgBoxSquareDimention);
      this._firstFramePreviewLabel.Name = "_firstFramePreviewLabel";
      this._firstFramePreviewLabel.Size = new Size(200, 20);
      this._firstFramePreviewLabel.Text = "First Frame Preview";

      // add a label just like the above that will go on the bottom of the new box
      this._lastFramePreviewLabel.Location = new Point(250 + 10, 150 + 10 + imgBoxSquareDimention);
      this._lastFramePreviewLabel.Name = "_lastFramePreviewLabel";
      this._lastFramePreviewLabel.Size = new Size(200, 20);
      this._lastFramePreviewLabel.Text = "Last Frame Preview";

      //
      // _startFrameTextBox
      //
      this._startFrameTextBox.Location = new Point(350, 60);
      this._startFrameTextBox.Size = new Size(50, 20);
      this._startFrameTextBox.Text = (1).ToString();
      this._startFrameTextBox.Leave += new System.EventHandler(this.StartFrameTextBox_Leave);
      this._startFrameTextBox.KeyDown += new KeyEventHandler(this.StartFrameTextBox_KeyDown);
      this._startFrameTextBox.KeyPress += new KeyPressEventHandler(this.StartFrameTextBox_KeyPress);
      this._startFrameTextBox.MaxLength = 6;
      //
      // _firstFrameTime
      //
      this._firstFrameTime.Location = new Point(397, 56);
      this._firstFrameTime.Size = new Size(88, 20);
      this._firstFrameTime.Text = (0).ToString();
      //
      // _startFrameTrackBar
      //
      this._startFrameTrackBar.Location = new Point(103, 52);
      this._startFrameTrackBar.AutoSize = false;
      this._startFrameTrackBar.Size = new Size(240, 35);
      this._startFrameTrackBar.Maximum = this._vidHelper.LastFrame;
      this._startFrameTrackBar.TickFrequency = this._vidHelper.TickFrequency;
      this._startFrameTrackBar.LargeChange = 5;
      this._startFrameTrackBar.SmallChange = 1;
      this._startFrameTrackBar.Value = 0;
      this._startFrameTrackBar.Scroll += new System.EventHandler(this.StartFrameTrackBar_Scroll);
      //
      // _endFrameTextBox
      //
      this._endFrameTextBox.Location = new Point(350, 110);
      this._endFrameTextBox.Size = new Size(50, 20);
      this._endFrameTextBox.Text = (this._vidHelper.LastFrame + 1).ToString();
      this._endFrameTextBox.Leave += new System.EventHandler(this.EndFrameTextBox_Leave);
      this._endFrameTextBox.KeyDown += new KeyEventHandler(this.EndFrameTextBox_KeyDown);
      this._endFrameTextBox.KeyPress += new KeyPressEventHandler(this.EndFrameTextBox_KeyPress);
      this._endFrameTextBox.MaxLength = 6;
      //
      // _lastFrameTime
      //
      this._lastFrameTime.Location = new Point(397, 106);
      this._lastFrameTime.Size = new Size(88, 20);
      this._lastFrameTime.Text = "";
      //
      // _endFrameTrackBar
      //
      this._endFrameTrackBar.Location = new Point(103, 102);
      this._endFrameTrackBar.AutoSize = false;
      this._endFrameTrackBar.Size = new Size(240, 35);
      this._endFrameTrackBar.Maximum = this._vidHelper.LastFrame;
      this._endFrameTrackBar.TickFrequency = this._vidHelper.TickFrequency;
      this._endFrameTrackBar.LargeChange = 5;
      this._endFrameTrackBar.SmallChange = 1;
      this._endFrameTrackBar.Value = this._vidHelper.LastFrame;
      this._endFrameTrackBar.Scroll += new System.EventHandler(this.EndFrameTrackBar_Scroll);
      //
      // _addFrameButton
      //
      this._addFrameButton.Location = new Point(15, 100);
      this._addFrameButton.Size = new Size(465, 40);
      this._addFrameButton.Text = "Add Frame";
      this._addFrameButton.Visible = false;
      this._addFrameButton.Click += new System.EventHandler(this.AddFrameButton_Click);
      //
      // _addedFramesTextBox
      //
      this._addedFramesTextBox.Location = new Point(15 + imgBoxSquareDimention + 10, 150 + 30);
      this._addedFramesTextBox.Size = new Size(455 - imgBoxSquareDimention, imgBoxSquareDimention - 30);
      this._addedFramesTextBox.Multiline = true;
      this._addedFramesTextBox.WordWrap = true;
      this._addedFramesTextBox.AutoSize = false;
      this._addedFramesTextBox.Visible = false;
      this._addedFramesTextBox.TextChanged += new System.EventHandler(this.AddedFramesTextBox_TextChanged);
      this._addedFramesTextBox.ReadOnly = true;
      this._addedFramesTextBox.Font = new Font(this._addedFramesTextBox.Font.FontFamily, 14);
      this._addedFramesTextBox.ScrollBars = ScrollBars.Vertical;
      //
      // _selectedFramesLabel
      //
      this._selectedFramesLabel.Location = new Point(15 + imgBoxSquareDimention + 10, 150);
      this._selectedFramesLabel.Size = new Size(455 - imgBoxSquareDimention, 20);
      this._selectedFramesLabel.Visible = false;
      this._selectedFramesLabel.Text = "Selected Frames:";
      //
      // _removeLastFrameButton
      //
      this._removeLastFrameButton.Location = new Point(15 + imgBoxSquareDimention + 10, 150 + 10 + imgBoxSquareDimention);
      this._removeLastFrameButton.Size = new Size(455 - imgBoxSquareDimention, 30);
      this._removeLastFrameButton.Visible = false;
      this._removeLastFrameButton.Enabled = false;
      this._removeLastFrameButton.Text = "Remove Last Frame";
      this._removeLastFrameButton.Click += new System.EventHandler(this.RemoveLastFrameButton_Click);
      //
      // _removeAllFramesButton
      //
      this._removeAllFramesButton.Location = new Point(15 + imgBoxSquareDimention + 10, 150 + 50 + imgBoxSquareDimention);
      this._removeAllFramesButton.Size = new Size(455 - imgBoxSquareDimention, 30);
      this._removeAllFramesButton.Visible = false;
      this._removeAllFramesButton.Enabled = false;
      this._removeAllFramesButton.Text = "Remove All Frames";
      this._removeAllFramesButton.Click += new System.EventHandler(this.RemoveAllFramesButton_Click);
      //
      // _frameSelectGroupBox
      //
      this._frameSelectGroupBox.Location = new Point(5, 5);
      this._frameSelectGroupBox.Size = new Size(395 + 100, 470);
      this._frameSelectGroupBox.Text = "Select Frames";
      //
      // _exportGroupBox
      //
      this._exportGroupBox.Location = new Point(505, 5);
      this._exportGroupBox.Size = new Size(290 + 100, 470);
      this._exportGroupBox.Text = "Export Type";
      //
      // _individualFrameRadioButton
      //
      this._individualFrameRadioButton.Location = new Point(80, 18);
      this._individualFrameRadioButton.Size = new Size(150, 20);
      this._individualFrameRadioButton.Name = "single";
      this._individualFrameRadioButton.Text = "Single Frame";
      this._individualFrameRadioButton.CheckedChanged += new System.EventHandler(this.FrameSelectRadioButton_CheckedChanged);
      //
      // _rangeFrameRadioButton
      //
      this._rangeFrameRadioButton.Location = new Point(245, 18);
      this._rangeFrameRadioButton.Size = new Size(150, 20);
      this._rangeFrameRadioButton.Name = "multi";
      this._rangeFrameRadioButton.Text = "Multiple Frames";
      this._rangeFrameRadioButton.CheckedChanged += new System.EventHandler(this.FrameSelectRadioButton_CheckedChanged);
      //
      // _firstFrameLabel
      //
      this._firstFrameLabel.Location = new Point(12, 50);
      this._firstFrameLabel.Size = new Size(110, 20);
      this._firstFrameLabel.Name = "_firstFrameLabel";
      this._firstFrameLabel.Text = "First Frame";
      //
      // _lastFrameLabel
      //
      this._lastFrameLabel.Location = new Point(12, 100);
      this._lastFrameLabel.Size = new Size(110, 20);
      this._lastFrameLabel.Name = "_lastFrameLabel";
      this._lastFrameLabel.Text = "Last Frame";
      //
      // _videoRadioButton
      //
      this._videoRadioButton.Location = new Point(515, 20);
      this._videoRadioButton.Size = new Size(250, 20);
      this._videoRadioButton.Name = "video";
      this._videoRadioButton.Text = "Export Avi Video";
      this._videoRadioButton.CheckedChanged += new System.EventHandler(this.OutputSelectRadioButton_CheckedChanged);
      //
      // _imageRadioButton
      //
      this._imageRadioButton.Location = new Point(515, 170);
      this._imageRadioButton.Size = new Size(250, 20);
      this._imageRadioButton.Name = "image";
      this._imageRadioButton.Text = "Export As Images";
      this._imageRadioButton.CheckedChanged += new System.EventHandler(this.OutputSelectRadioButton_CheckedChanged);
      //
      // _dataRadioButton
      //
      this._dataRadioButton.Location = new Point(515, 330);
      this._dataRadioButton.Size = new Size(250, 20);
      this._dataRadioButton.Name = "data";
      this._dataRadioButton.Text = "Export As Data";
      this._dataRadioButton.CheckedChanged += new System.EventHandler(this.OutputSelectRadioButton_CheckedChanged);
      //
      // _is2RadioButton
      //
      this._is2RadioButton.Location = new Point(515, 435);
      this._is2RadioButton.Size = new Size(250, 20);
      this._is2RadioButton.Name = "is2";
      this._is2RadioButton.Text = "is2";
      this._is2RadioButton.CheckedChanged += new System.EventHandler(this.OutputSelectRadioButton_CheckedChanged);
      //
      // _dataFormatComboBox Properties
      //
      this._dataFormatComboBox.DataSource = this._vidHelper.DataTypes;
      this._dataFormatComboBox.DisplayMember = "Name";
      this._dataFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this._dataFormatComboBox.DropDownWidth = 184;
      this._dataFormatComboBox.Enabled = false;
      this._dataFormatComboBox.ItemHeight = 13;
      this._dataFormatComboBox.Location = new Point(605, 354);
      this._dataFormatComboBox.Name = "_dataFormatComboBox";
      this._dataFormatComboBox.Size = new Size(250, 21);
      this._dataFormatComboBox.SelectedIndexChanged += new System.EventHandler(this.dataFormatComboBox_SelectedIndexChanged);
      //
      // _dataFormatLabel
      //
      this._dataFormatLabel.ImeMode = ImeMode.NoControl;
      this._dataFormatLabel.Location = new Point(525, 355);
      this._dataFormatLabel.Name = "_dataFormatLabel";
      this._dataFormatLabel.Size = new Size(72, 16);
      this._dataFormatLabel.Text = "Format:";
      //
      // _imageFormatLabel
      //
      this._imageFormatLabel.ImeMode = ImeMode.NoControl;
      this._imageFormatLabel.Location = new Point(525, 195);
      this._imageFormatLabel.Name = "_imageFormatLabel";
      this._imageFormatLabel.Size = new Size(72, 16);
      this._imageFormatLabel.Text = "Format:";
      //
      // _imageFormatComboBox
      //
      this._imageFormatComboBox.DataSource = this._vidHelper.ImageTypes;
      this._imageFormatComboBox.DisplayMember = "Name";
      this._imageFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this._imageFormatComboBox.DropDownWidth = 184;
      this._imageFormatComboBox.ItemHeight = 13;
      this._imageFormatComboBox.Location = new Point(605, 194);
      this._imageFormatComboBox.Name = "_imageFormatComboBox";
      this._imageFormatComboBox.Size = new Size(250, 21);
      this._imageFormatComboBox.Enabled = false;
      this._imageFormatComboBox.SelectedIndexChanged += new System.EventHandler(this.imageFormatComboBox_SelectedIndexChanged);
      //
      // _imageTypeLabel
      //
      this._imageTypeLabel.ImeMode = ImeMode.NoControl;
      this._imageTypeLabel.Location = new Point(525, 230);
      this._imageTypeLabel.Name = "_imageTypeLabel";
      this._imageTypeLabel.Size = new Size(72, 16);
      this._imageTypeLabel.Text = "Type:";
      //
      // _imageTypeComboBox
      //
      this._imageTypeComboBox.Location = new Point(605, 229);
      this._imageTypeComboBox.Name = "_imageTypeComboBox";
      this._imageTypeComboBox.Size = new Size(250, 21);
      this._imageTypeComboBox.EnumeratedType = typeof(FusionImageType);
      this._imageTypeComboBox.SelectedValueChanged += new System.EventHandler(this.imageTypeComboBox_SelectedValueChanged);
      //
      // _videoFormatLabel
      //
      this._videoFormatLabel.ImeMode = ImeMode.NoControl;
      this._videoFormatLabel.Location = new Point(525, 45);
      this._videoFormatLabel.Name = "_videoFormatLabel";
      this._videoFormatLabel.Size = new Size(72, 16);
      this._videoFormatLabel.Text = "Format:";
      //
      // _videoFormatComboBox
      //
      this._videoFormatComboBox.DataSource = this._vidHelper.VideoTypes;
      this._videoFormatComboBox.DisplayMember = "Name";
      this._videoFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this._videoFormatComboBox.DropDownWidth = 184;
      this._videoFormatComboBox.ItemHeight = 13;
      this._videoFormatComboBox.Location = new Point(605, 44);
      this._videoFormatComboBox.Name = "_videoFormatComboBox";
      this._videoFormatComboBox.Size = new Size(250, 21);
      this._videoFormatComboBox.Enabled = false;
      this._videoFormatComboBox.SelectedIndexChanged += new System.EventHandler(this.videoFormatComboBox_SelectedIndexChanged);
      //
      // _videoTypeLabel
      //
      this._videoTypeLabel.ImeMode = ImeMode.NoControl;
      this._videoTypeLabel.Location = new Point(525, 80);
      this._videoTypeLabel.Name = "_videoTypeLabel";
      this._videoTypeLabel.Size = new Size(72, 16);
      this._videoTypeLabel.Text = "Type:";
      //
      // _videoTypeComboBox
      //
      this._videoTypeComboBox.Location = new Point(605, 79);
      this._videoTypeComboBox.Name = "_videoTypeComboBox";
      this._videoTypeComboBox.Size = new Size(250, 21);
      this._videoTypeComboBox.EnumeratedType = typeof(FusionImageType);
      this._videoTypeComboBox.SelectedValueChanged += new System.EventHandler(this.videoTypeComboBox_SelectedValueChanged);
      //
      // _videoMarkersCheckBox
      //
      this._videoMarkersCheckBox.Location = new Point(535, 105);
      this._videoMarkersCheckBox.Name = "_videoMarkersCheckBox";
      this._videoMarkersCheckBox.Size = new Size(200, 20);
      this._videoMarkersCheckBox.Checked = true;
      this._videoMarkersCheckBox.Text = "include markers";
      this._videoMarkersCheckBox.CheckedChanged += new System.EventHandler(this.videoMarkers_CheckedChanged);
      //
      // _imageMarkersCheckBox
      //
      this._imageMarkersCheckBox.Location = new Point(535, 265);
      this._imageMarkersCheckBox.Name = "_imageMarkersCheckBox";
      this._imageMarkersCheckBox.Size = new Size(200, 20);
      this._imageMarkersCheckBox.Checked = true;
      this._imageMarkersCheckBox.Text = "include markers";
      this._imageMarkersCheckBox.CheckedChanged += new System.EventHandler(this.imageMarkers_CheckedChanged);
      //
      // _dataMarkersCheckBox
      //
      this._dataMarkersCheckBox.Location = new Point(535, 385);
      this._dataMarkersCheckBox.Name = "_dataMarkersCheckBox";
      this._dataMarkersCheckBox.Size = new Size(200, 20);
      this._dataMarkersCheckBox.Checked = true;
      this._dataMarkersCheckBox.Text = "include markers";
      this._dataMarkersCheckBox.CheckedChanged += new System.EventHandler(this.dataMarkers_CheckedChanged);
      //
      // _videoTimeStampCheckBox
      //
      this._videoTimeStampCheckBox.Location = new Point(535, 125);
      this._videoTimeStampCheckBox.Name = "_videoTimeStampCheckBox";
      this._videoTimeStampCheckBox.Size = new Size(200, 20);
      this._videoTimeStampCheckBox.Checked = false;
      this._videoTimeStampCheckBox.Text = "TimeStamp";
      this._videoTimeStampCheckBox.CheckedChanged += new System.EventHandler(this.videoTimeStamp_CheckedChanged);
      //
      // _imageTimeStampCheckBox
      //
      this._imageTimeStampCheckBox.Location = new Point(535, 285);
      this._imageTimeStampCheckBox.Name = "_imageTimeStampCheckBox";
      this._imageTimeStampCheckBox.Size = new Size(200, 20);
      this._imageTimeStampCheckBox.Checked = false;
      this._imageTimeStampCheckBox.Text = "TimeStamp";
      this._imageTimeStampCheckBox.CheckedChanged += new System.EventHandler(this.imageTimeStamp_CheckedChanged);

      //
      // _videoPaletteCheckBox
      //
      this._videoPaletteCheckBox.Location = new Point(535, 145);
      this._videoPaletteCheckBox.Name = "_videoPaletteCheckBox";
      this._videoPaletteCheckBox.Size = new Size(200, 20);
      this._videoPaletteCheckBox.Checked = false;
      this._videoPaletteCheckBox.Text = "Add Scale";
      this._videoPaletteCheckBox.CheckedChanged += new System.EventHandler(this.VideoPalette_CheckedChanged);
      //
      // _imagePaletteCheckBox
      //
      this._imagePaletteCheckBox.Location = new Point(535, 305);
      this._imagePaletteCheckBox.Name = "_imagePaletteCheckBox";
      this._imagePaletteCheckBox.Size = new Size(200, 20);
      this._imagePaletteCheckBox.Checked = false;
      this._imagePaletteCheckBox.Enabled = false;
      this._imagePaletteCheckBox.Text = "Add Scale";
      this._imagePaletteCheckBox.CheckedChanged += new System.EventHandler(this.ImagePalette_CheckedChanged);

      //
      // _dataMarkersOnlyCheckBox
      //
      this._dataMarkersOnlyCheckBox.Location = new Point(555, 410);
      this._dataMarkersOnlyCheckBox.Name = "_dataMarkersOnlyCheckBox";
      this._dataMarkersOnlyCheckBox.Size = new Size(200, 20);
      this._dataMarkersOnlyCheckBox.Checked = false;
      this._dataMarkersOnlyCheckBox.Enabled = false;
      this._dataMarkersOnlyCheckBox.Text = "Markers Only";
      this._dataMarkersOnlyCheckBox.CheckedChanged += new System.EventHandler(this.DataMarkersOnly_CheckedChanged);

      //
      // _featuresDisabledLabel
      //
      this._featuresDisabledLabel.Name = "_featuresDisabledLabel";
      this._featuresDisabledLabel.Size = new Size(200, 40);
      this._featuresDisabledLabel.Text = "Some features not available.";
      this._featuresDisabledLabel.Location = new Point(15 + 10, 150 + 40 + imgBoxSquareDimention);
      this._featuresDisabledLabel.ForeColor = Color.SlateGray;
      this._featuresDisabledLabel.Visible = false;

      //
      // VideoExportForm
      //
      this.ClientSize = new Size(this._exportGroupBox.Right + 10, 700);
      this.Controls.Add(this._startFramePreview);
      this.Controls.Add(this._endFramePreview);
      this.Controls.Add(this._firstFramePreviewLabel);
      this.Controls.Add(this._lastFramePreviewLabel);
      this.Controls.Add(this._helpButton);
      this.Controls.Add(this._okButton);
      this.Controls.Add(this._cancelButton);
      this.Controls.Add(this._fileLabel);
      this.Controls.Add(this._exportFileTextBox);
      this.Controls.Add(this._fullPathTextBox);
      this.Controls.Add(this._locationLabel);
      this.Controls.Add(this._exportLocationTextBox);
      this.Controls.Add(this._browseButton);
      this.Controls.Add(this._videoRadioButton);
      this.Controls.Add(this._imageRadioButton);
      this.Controls.Add(this._dataRadioButton);
      this.Controls.Add(this._is2RadioButton);
      this.Controls.Add(this._dataFormatComboBox);
      this.Controls.Add(this._dataFormatLabel);
      this.Controls.Add(this._imageFormatLabel);
      this.Controls.Add(this._imageFormatComboBox);
      this.Controls.Add(this._imageTypeLabel);
      this.Controls.Add(this._imageTypeComboBox);
      this.Controls.Add(this._videoFormatComboBox);
      this.Controls.Add(this._videoFormatLabel);
      this.Controls.Add(this._videoTypeComboBox);
      this.Controls.Add(this._videoTypeLabel);
      this.Controls.Add(this._videoMarkersCheckBox);
      this.Controls.Add(this._imageMarkersCheckBox);
      this.Controls.Add(this._dataMarkersCheckBox);
      this.Controls.Add(this._videoTimeStampCheckBox);
      this.Controls.Add(this._imageTimeStampCheckBox);
      this.Controls.Add(this._videoPaletteCheckBox);
      this.Controls.Add(this._imagePaletteCheckBox);
      this.Controls.Add(this._dataMarkersOnlyCheckBox);
      this.Controls.Add(this._featuresDisabledLabel);

      this.Controls.AddRange(new Control[]
      {
        this._startFrameTextBox,
        this._startFrameTrackBar,
        this._endFrameTextBox,
        this._endFrameTrackBar,
        this._frameSelectGroupBox,
        this._exportGroupBox,
      });
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "VideoExportForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Video Export Form";
      this.ResumeLayout(false);

      if (this._vidHelper.CameraFamily == IRAccess.IR_CAMERA_FAMILY.FILTERLESS ||
          this._vidHelper.CameraFamily == IRAccess.IR_CAMERA_FAMILY.TIXXX01 ||
          this._vidHelper.DisableVL)
      {
        if (this._vidHelper.CameraFamily == IRAccess.IR_CAMERA_FAMILY.FILTERLESS)
        {
          this._videoPaletteCheckBox.Visible = false;
          this._imagePaletteCheckBox.Visible = false;
        }
        // temporary bug work around
        this._imageTypeComboBox.SelectedValueChanged -= new System.EventHandler(this.imageTypeComboBox_SelectedValueChanged);
        this._videoTypeComboBox.SelectedValueChanged -= new System.EventHandler(this.videoTypeComboBox_SelectedValueChanged);
        this._vidHelper.ImageFusionType = FusionImageType.BLEND;
        this._vidHelper.VideoFusionType = FusionImageType.BLEND;
        this._imageTypeComboBox.SelectedValue = FusionImageType.BLEND;
        this._videoTypeComboBox.SelectedValue = FusionImageType.BLEND;
        this._imageTypeComboBox.RemoveValue(FusionImageType.REGISTERED);
        this._videoTypeComboBox.RemoveValue(FusionImageType.REGISTERED);
        this._imageTypeComboBox.RemoveValue(FusionImageType.InfraredOnly);
        this._videoTypeComboBox.RemoveValue(FusionImageType.InfraredOnly);
        this._imageTypeComboBox.SelectedValue = FusionImageType.BLEND;
        this._videoTypeComboBox.SelectedValue = FusionImageType.BLEND;
        this._featuresDisabledLabel.Visible = true;
      }

      // set up range as the default option
      this._vidHelper.IsRangeOfFramesOption = true;
      this._rangeFrameRadioButton.Select();

      // set up video as the default export type (after the format boxes took their first entries: Mono binds
      // their data sources only once the form has a binding context, which is given here)
      this.BindingContext = new BindingContext();
      this._vidHelper.Extension = ".avi";
      this._vidHelper.ExportFormat = VideoExportHelper.VidExFormat.Video;
      this._videoRadioButton.Select();

      // create the preview frames
      this.DrawPreview(this._vidHelper.StartFrame, this._startFramePreview);
      this.SetTimeLabel(this._vidHelper.StartFrame, this._firstFrameTime);
      this.DrawPreview(this._vidHelper.EndFrame, this._endFramePreview);
      this.SetTimeLabel(this._vidHelper.EndFrame, this._lastFrameTime);
    }

    /// <summary>
    /// Replaces the English texts set in InitializeComponent with strings looked up by key.
    /// FrameSelectRadioButton_CheckedChanged swaps the first-frame labels again on each mode
    /// change, using its own keys.
    /// </summary>
    private void UpdateTranslations()
    {
      this._featuresDisabledLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_FEATURES_NOT_AVAILABLE");
      this._is2RadioButton.Text = LanguageLookup.GetString("FILESPEC_DESCRIPTION_IS2_FILES_IS2");
      this._browseButton.Text = LanguageLookup.GetString("ELL");
      this._cancelButton.Text = LanguageLookup.GetString("CANCEL");
      this._dataFormatLabel.Text = LanguageLookup.GetString("FORMAT") + ":";
      this._dataRadioButton.Text = LanguageLookup.GetString("TEMPERATURE_DATA_AMP");
      this._imageRadioButton.Text = LanguageLookup.GetString("MENU_ITEM_IMAGE");
      this._helpButton.Text = LanguageLookup.GetString("HELP");
      this._imageFormatLabel.Text = LanguageLookup.GetString("FORMAT");
      this._imageTypeLabel.Text = LanguageLookup.GetString("TYPE") + ":";
      this._videoTimeStampCheckBox.Text = LanguageLookup.GetString("INCLUDE_DATE_TIME_STAMP");
      this._imageTimeStampCheckBox.Text = LanguageLookup.GetString("INCLUDE_DATE_TIME_STAMP");
      this._videoMarkersCheckBox.Text = LanguageLookup.GetString("INCLUDE_MARKERS");
      this._imageMarkersCheckBox.Text = LanguageLookup.GetString("INCLUDE_MARKERS");
      this._dataMarkersCheckBox.Text = LanguageLookup.GetString("INCLUDE_MARKERS");
      this._videoPaletteCheckBox.Text = LanguageLookup.GetString("INCLUDE_SCALE");
      this._imagePaletteCheckBox.Text = LanguageLookup.GetString("INCLUDE_SCALE");
      this._locationLabel.Text = LanguageLookup.GetString("LOCATION") + ":";
      this._dataMarkersOnlyCheckBox.Text = LanguageLookup.GetString("MARKERS_ONLY");
      this._okButton.Text = LanguageLookup.GetString("OK");
      this.Text = LanguageLookup.GetString("EXPORT");
      this._fileLabel.Text = LanguageLookup.GetString("MENU_ITEM_FILE") + ":";
      this._frameSelectGroupBox.Text = LanguageLookup.GetString("VIDEO_EXPORT_SELECT_FRAMES");
      this._individualFrameRadioButton.Text = LanguageLookup.GetString("VIDEO_EXPORT_INDIVIDUAL_FRAMES");
      this._rangeFrameRadioButton.Text = LanguageLookup.GetString("VIDEO_EXPORT_RANGE_OF_FRAMES");
      this._firstFramePreviewLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_FIRST_FRAME_PREVIEW");
      this._lastFramePreviewLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_LAST_FRAME_PREVIEW");
      this._firstFrameLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_FIRST_FRAME");
      this._lastFrameLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_LAST_FRAME");
      this._videoRadioButton.Text = LanguageLookup.GetString("VIDEO_EXPORT_EXPORT_AS_VIDEO");
      this._exportGroupBox.Text = LanguageLookup.GetString("VIDEO_EXPORT_EXPORT_TYPE");
      this._addFrameButton.Text = LanguageLookup.GetString("VIDEO_EXPORT_ADD_FRAME");
      this._selectedFramesLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_SELECTED_FRAMES") + ":";
      this._removeLastFrameButton.Text = LanguageLookup.GetString("VIDEO_EXPORT_REMOVE_LAST_FRAME");
      this._removeAllFramesButton.Text = LanguageLookup.GetString("VIDEO_EXPORT_REMOVE_ALL_FRAMES");
      this._videoFormatLabel.Text = LanguageLookup.GetString("FORMAT");
      this._videoTypeLabel.Text = LanguageLookup.GetString("TYPE") + ":";
    }

    /// <summary>
    /// Validates the base name and folder, then runs the overwrite check for the current frame
    /// mode. The dialog closes with OK only when that check returns true. A refusal or a failed
    /// delete leaves the dialog open so the user can change the name.
    /// </summary>
    private void OkButton_Click(object sender, EventArgs e)
    {
      string exportFileName = this.ExportFileName;
      if (exportFileName == null)
      {
        return;
      }
      // A file name or folder holding invalid characters makes OK do nothing. The dialog stays
      // open with no message.
      int invalidFileNameCharIndex = exportFileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars());
      // The folder is read from the helper, which ExportLocationTextBox_TextChanged keeps equal to
      // the location box.
      int invalidPathCharIndex = this._vidHelper.ExportFolder.IndexOfAny(System.IO.Path.GetInvalidPathChars());

      if (invalidFileNameCharIndex >= 0 || invalidPathCharIndex >= 0)
      {
        return;
      }
      // FrameSelectRadioButton_CheckedChanged sets this flag whenever the mode changes.
      if (this._vidHelper.IsRangeOfFramesOption)
      {
        if (this.CheckRangeForExistingFiles() == true)
        {
          this.DialogResult = DialogResult.OK;
          this.Close();
        }
      }
      else
      {
        // Only individual mode needs a non-empty selection. Range mode always holds at least one
        // frame because start is clamped to be no greater than end.
        if (this._vidHelper.IndividualFrameNumbers.Count == 0)
        {
          MessageBox.Show(LanguageLookup.GetString("EXPORT_NO_FRAME_SELECTED"));
          return;
        }
        if (this.CheckIndividualForExistingFiles() == true)
        {
          this.DialogResult = DialogResult.OK;
          this.Close();
        }
      }
    }

    /// <summary>
    /// Builds one target name per selected frame, in list order. Every existing target is confirmed
    /// before any deletion starts, so declining any prompt returns false with nothing deleted. For
    /// frames 7 and 3, the name "run" and ".csv", it checks run_7.csv and then run_3.csv.
    /// </summary>
    private bool CheckIndividualForExistingFiles()
    {
      List<string> okToRemove = new List<string>();
      //first check for all these names
      foreach (int frame in this._vidHelper.IndividualFrameNumbers)
      {
        string saveFileName = this.ExportFileName;
        // Individual frames are checked by the one-based numbers stored in IndividualFrameNumbers.
        string checkFileName = this._vidHelper.ExportFolder + "\\" + saveFileName + "_" + frame.ToString();
        checkFileName = checkFileName + this._vidHelper.Extension;

        if (File.Exists(checkFileName))
        {
          // need to delete these files after everything has been confirmed. Can't question much after
          // files have been changed (i.e. deleted) so wait until after all the questions are done.
          if (SaveFileForm.ShowDialog(LanguageLookup.GetString("FILE_ALREADY_EXISTS_OVERWRITE") + " " + checkFileName) == SaveFileForm.SaveFileResult.Overwrite)
          {
            okToRemove.Add(checkFileName);
          }
          else
          {
            // Declining one file stops the check, and the files confirmed so far are still
            // untouched.
            return false;
          }
        }
      }
      // ok to remove files
      foreach (string fileName in okToRemove)
      {
        try
        {
          File.Delete(fileName);
        }
        catch
        {
          // Any exception from File.Delete stops the export. Files deleted before it stay deleted,
          // and later ones are left in place.
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Video exports check the single full path. The other kinds check one name per frame of the
    /// range and ask about each existing file before deleting any. A true result means either
    /// nothing stood in the way, or the user confirmed every overwrite and all the deletes
    /// succeeded.
    /// </summary>
    private bool CheckRangeForExistingFiles()
    {
      List<string> okToRemove = new List<string>();
      //in the case of video confirm the single file
      if (this._vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Video)
      {
        // Existence is tested on this form's full path text box, but the prompt and the delete use
        // the helper's copy. The ExportFullPath setter always writes both, so they hold the same
        // string.
        if (File.Exists(this.ExportFullPath))
        {
          if (SaveFileForm.ShowDialog(LanguageLookup.GetString("FILE_ALREADY_EXISTS_OVERWRITE") + " " + this._vidHelper.ExportFullPath) == SaveFileForm.SaveFileResult.Overwrite)
          {
            try
            {
              File.Delete(this._vidHelper.ExportFullPath);
            }
            catch
            {
              return false;
            }
            return true;
          }
          // Declining the overwrite returns false, which keeps the dialog open.
          return false;
        }
        // No file exists at the path, so there is nothing to confirm.
        return true;
      }
      else // images, data, IS2's
      {
        // Range export checks one file per frame: folder + "\" + base name + "_" + frame number +
        // extension. For StartFrame 0, EndFrame 2, name "run" and ".bmp" it checks run_1.bmp,
        // run_2.bmp and run_3.bmp. The loop runs inclusive of EndFrame and, like the export, uses
        // the one-based frame number.
        for (int i = this._vidHelper.StartFrame; i <= this._vidHelper.EndFrame; i++)
        {
          // The base name is the export file name, so the "_###" placeholder shown in the full
          // path is not part of the checked names (e.g. "run_1.bmp").
          string saveFileName = this.ExportFileName;
          string checkFileName = this._vidHelper.ExportFolder + "\\" + saveFileName + "_" + (i + 1).ToString();
          checkFileName = checkFileName + this._vidHelper.Extension;

          if (File.Exists(checkFileName))
          {
            // need to delete these files after everything has been confirmed. Can't question much after
            // files have been changed (i.e. deleted) so wait until after all the questions are done.
            if (SaveFileForm.ShowDialog(LanguageLookup.GetString("FILE_ALREADY_EXISTS_OVERWRITE") + " " + checkFileName) == SaveFileForm.SaveFileResult.Overwrite)
            {
              okToRemove.Add(checkFileName);
            }
            else
            {
              // One refusal ends the check before any file in okToRemove is deleted.
              return false;
            }
          }
        }

        // ok to remove files
        foreach (string fileName in okToRemove)
        {
          try
          {
            File.Delete(fileName);
          }
          catch
          {
            // A failed delete returns false. Files already removed earlier in this loop are not
            // restored.
            return false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Each checkbox handler copies its box's state into the matching helper flag. Only the data
    /// markers handler also changes other controls.
    /// </summary>
    private void VideoPalette_CheckedChanged(object sender, EventArgs e)
    {
      this._vidHelper.VideoPalette = this._videoPaletteCheckBox.Checked;
    }

    private void ImagePalette_CheckedChanged(object sender, EventArgs e)
    {
      this._vidHelper.ImagePalette = this._imagePaletteCheckBox.Checked;
    }

    private void DataMarkersOnly_CheckedChanged(object sender, EventArgs e)
    {
      this._vidHelper.DataMarkersOnly = this._dataMarkersOnlyCheckBox.Checked;
    }

    private void imageMarkers_CheckedChanged(object sender, EventArgs e)
    {
      this._vidHelper.ImageIncludeMarkers = this._imageMarkersCheckBox.Checked;
    }

    private void dataMarkers_CheckedChanged(object sender, EventArgs e)
    {
      this._dataMarkersOnlyCheckBox.Enabled = this._dataMarkersCheckBox.Checked;
      // Unchecking "Markers only" here fires DataMarkersOnly_CheckedChanged, which clears the
      // helper flag too. The next line also clears it directly.
      if (this._dataMarkersOnlyCheckBox.Checked && !this._dataMarkersCheckBox.Checked)
      {
        this._dataMarkersOnlyCheckBox.Checked = false;
        this._vidHelper.DataMarkersOnly = false;
      }
      this._vidHelper.DataIncludeMarkers = this._dataMarkersCheckBox.Checked;
    }

    private void videoMarkers_CheckedChanged(object sender, EventArgs e)
    {
      this._vidHelper.VideoIncludeMarkers = this._videoMarkersCheckBox.Checked;
    }

    private void videoTimeStamp_CheckedChanged(object sender, EventArgs e)
    {
      this._vidHelper.VideoTimeStamp = this._videoTimeStampCheckBox.Checked;
    }

    private void imageTimeStamp_CheckedChanged(object sender, EventArgs e)
    {
      this._vidHelper.ImageTimeStamp = this._imageTimeStampCheckBox.Checked;
    }

    private void videoTypeComboBox_SelectedValueChanged(object sender, EventArgs e)
    {
      // SelectedValue is unboxed as FusionImageType, the enum type the box was given in
      // InitializeComponent.
      this._vidHelper.VideoFusionType = (FusionImageType)this._videoTypeComboBox.SelectedValue;
    }

    private void imageTypeComboBox_SelectedValueChanged(object sender, EventArgs e)
    {
      this._vidHelper.ImageFusionType = (FusionImageType)this._imageTypeComboBox.SelectedValue;
    }

    /// <summary>
    /// The format handlers can also run when binding selects a box's first entry. Each run
    /// overwrites the helper's Extension, even while another export kind is active, which is why
    /// InitializeComponent sets ".avi" again after assigning the BindingContext. Example: a record
    /// whose Extension is "avi" gives both Extension and VideoType the value ".avi".
    /// </summary>
    private void videoFormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      VideoExportHelper.VideoFormatRecord vp = this._videoFormatComboBox.SelectedItem as VideoExportHelper.VideoFormatRecord;
      this._vidHelper.Extension = "." + vp.Extension;
      this._vidHelper.VideoType = this._vidHelper.Extension;
      this._vidHelper.VCodec = vp.VidCodec;
      // Reassigning the file name rebuilds the full path with the new extension.
      this.ExportFileName = this._exportFileTextBox.Text;
    }

    private void imageFormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // ImageType receives the record's Format value, not the dotted extension used in the file
      // name.
      VideoExportHelper.ImageFormatRecord ifr = this._imageFormatComboBox.SelectedItem as VideoExportHelper.ImageFormatRecord;
      this._vidHelper.Extension = "." + ifr.Extension;
      this._vidHelper.ImageType = ifr.Format;
      this.ExportFileName = this._exportFileTextBox.Text;
    }

    private void dataFormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      VideoExportHelper.DataFormatRecord dfr = this._dataFormatComboBox.SelectedItem as VideoExportHelper.DataFormatRecord;
      this._vidHelper.Extension = "." + dfr.Extension;
      // DataType is given the dotted extension, the same string that is used in the path.
      this._vidHelper.DataType = this._vidHelper.Extension;
      this.ExportFileName = this._exportFileTextBox.Text;
    }

    /// <summary>
    /// Copies the comma-separated display text into the helper's IndividualFrames string,
    /// separately from the IndividualFrameNumbers list. It runs on every text change, including
    /// each step of the rebuild in RemoveLastFrameButton_Click.
    /// </summary>
    private void AddedFramesTextBox_TextChanged(object sender, EventArgs e)
    {
      this._vidHelper.IndividualFrames = this._addedFramesTextBox.Text;
    }

    /// <summary>
    /// Adds the frame under the start track bar, which is the only frame selector shown in
    /// individual mode. The list keeps insertion order, so adding 5, then 2, then 5 again gives [5,
    /// 2] and the text "5,2". The text box is empty exactly when the list is, because each handler
    /// that changes one also updates the other.
    /// </summary>
    private void AddFrameButton_Click(object sender, EventArgs e)
    {
      // The displayed list is a comma-separated string. The first entry has no leading comma.
      if (this._addedFramesTextBox.Text == string.Empty)
      {
        // Frame numbers are stored one-based (track bar value + 1) to match the text box. Adding a
        // number that is already in the list does nothing.
        this._vidHelper.IndividualFrameNumbers.Add(this._startFrameTrackBar.Value + 1);
        // The box text equals the track bar value plus one once Scroll or Leave has run, and
        // clicking the button makes the box lose focus, which runs Leave first.
        this._addedFramesTextBox.Text = this._startFrameTextBox.Text;
      }
      else
      {
        foreach (int frameNumber in this._vidHelper.IndividualFrameNumbers)
        {
          if (frameNumber == this._startFrameTrackBar.Value + 1)
          {
            return;
          }
        }
        this._vidHelper.IndividualFrameNumbers.Add(this._startFrameTrackBar.Value + 1);
        this._addedFramesTextBox.Text = this._addedFramesTextBox.Text + "," + this._startFrameTextBox.Text;
      }
      // The remove buttons become enabled once at least one frame is in the list.
      this._removeLastFrameButton.Enabled = true;
      this._removeAllFramesButton.Enabled = true;
    }

    /// <summary>
    /// Example: [5, 2, 9] becomes [5, 2], and the box is rebuilt as "5,2". When the last entry is
    /// removed, both remove buttons are disabled again.
    /// </summary>
    private void RemoveLastFrameButton_Click(object sender, EventArgs e)
    {
      // The button is disabled whenever the list is empty, which keeps RemoveAt from receiving -1.
      // The display text is rebuilt from the remaining numbers.
      this._vidHelper.IndividualFrameNumbers.RemoveAt(this._vidHelper.IndividualFrameNumbers.Count - 1);
      this._addedFramesTextBox.Text = string.Empty;
      foreach (int frameNumber in this._vidHelper.IndividualFrameNumbers)
      {
        if (this._addedFramesTextBox.Text == string.Empty)
          this._addedFramesTextBox.Text = frameNumber.ToString();
        else
          this._addedFramesTextBox.Text = this._addedFramesTextBox.Text + "," + frameNumber.ToString();
      }
      if (this._addedFramesTextBox.Text == string.Empty)
      {
        this._removeLastFrameButton.Enabled = false;
        this._removeAllFramesButton.Enabled = false;
      }
    }

    /// <summary>
    /// After clearing, both remove buttons are disabled, and AddFrameButton_Click treats the empty
    /// text as the start of a new list.
    /// </summary>
    private void RemoveAllFramesButton_Click(object sender, EventArgs e)
    {
      this._addedFramesTextBox.Text = string.Empty;
      // A new list replaces the helper's list, and TextChanged pushes the empty string to
      // IndividualFrames.
      this._vidHelper.IndividualFrameNumbers = new List<int>();
      this._removeLastFrameButton.Enabled = false;
      this._removeAllFramesButton.Enabled = false;
    }

    /// <summary>
    /// The button's DialogResult property already gives Cancel. This handler also sets the result
    /// and closes the form explicitly.
    /// </summary>
    private void CancelButton_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// Opens the help file named in the settings at HelpTopic, with this form as the owner.
    /// </summary>
    private void HelpButton_Click(object sender, EventArgs e)
    {
      PDFHelp.ShowHelp(this, Settings.Default.HelpFileName, HelpNavigator.Topic, HelpTopic);
    }

    /// <summary>
    /// A start frame dragged past the end snaps back to the end. With the end at 40 (box "41"),
    /// dragging the start to 50 leaves the start at 40 and its box at "41". The preview, the time
    /// label and the helper then use the clamped value.
    /// </summary>
    private void StartFrameTrackBar_Scroll(object sender, EventArgs e)
    {
      this._startFrameTextBox.Text = (this._startFrameTrackBar.Value + 1).ToString();

      //make sure sure end frame isn't less than start frame so it doesn't try to create a video export with a negative number
      if (this._endFrameTrackBar.Value < this._startFrameTrackBar.Value)
      {
        this._startFrameTrackBar.Value = this._endFrameTrackBar.Value;
        this._startFrameTextBox.Text = this._endFrameTextBox.Text;
      }

      this.DrawPreview(this._startFrameTrackBar.Value, this._startFramePreview);
      this.SetTimeLabel(this._startFrameTrackBar.Value, this._firstFrameTime);
      // The helper stores the zero-based frame. The range overwrite check adds 1 when it builds
      // file names.
      this._vidHelper.StartFrame = this._startFrameTrackBar.Value;
    }

    /// <summary>
    /// Applies a typed one-based start frame. With LastFrame 99, "250" clamps to value 99 and text
    /// "100". "0" gives -1 and clamps to value 0 and text "1". "30" sets value 29. The value is
    /// then held at or below the end frame before the preview, the time label and the helper are
    /// updated.
    /// </summary>
    private void StartFrameTextBox_Leave(object sender, EventArgs e)
    {
      string startFrameText = this._startFrameTextBox.Text;
      if (startFrameText != string.Empty)
      {
        // Typed values are one-based and the track bar is zero-based. Values above the last frame
        // clamp to the last, and values below 1 clamp to 1. KeyPress allows only digits and
        // control characters, but Convert.ToInt32 can still throw on input that overflows an int.
        int result = Convert.ToInt32(startFrameText) - 1;
        if (result > this._vidHelper.LastFrame)
        {
          this._startFrameTrackBar.Value = this._vidHelper.LastFrame;
          this._startFrameTextBox.Text = (this._vidHelper.LastFrame + 1).ToString();
        }
        else if (result < 0)
        {
          this._startFrameTrackBar.Value = 0;
          this._startFrameTextBox.Text = (1).ToString();
        }
        else
        {
          this._startFrameTrackBar.Value = result;
        }

        //make sure sure end frame isn't less than start frame so it doesn't try to create a video export with a negative number
        if (result != 0)  // end frame should never have to alter a zero start frame therefore there is no trigger to drop through this exception
        {
          if (this._endFrameTrackBar.Value < this._startFrameTrackBar.Value)
          {
            this._startFrameTrackBar.Value = this._endFrameTrackBar.Value;
            this._startFrameTextBox.Text = this._endFrameTextBox.Text;
          }
        }

        this.DrawPreview(this._startFrameTrackBar.Value, this._startFramePreview);
        this.SetTimeLabel(this._startFrameTrackBar.Value, this._firstFrameTime);
        this._vidHelper.StartFrame = this._startFrameTrackBar.Value;
      }

      // Nothing was typed in the start frame box,
      // so reset that text box to the value of the track bar
      else
      {
        // An empty box is restored from the track bar so the text and the value stay in step.
        this._startFrameTextBox.Text = (this._startFrameTrackBar.Value + 1).ToString();
        this.DrawPreview(this._startFrameTrackBar.Value, this._startFramePreview);
        this.SetTimeLabel(this._startFrameTrackBar.Value, this._firstFrameTime);
        this._vidHelper.StartFrame = this._startFrameTrackBar.Value;
      }
    }

    private void StartFrameTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        // Enter applies the value without leaving the box. Leaving later runs the handler again on
        // the same text and gives the same result.
        StartFrameTextBox_Leave(sender, e);
      }
    }

    private void StartFrameTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Rejects every printable non-digit. Enter is also marked handled, which suppresses the
      // beep; the KeyDown handler has already applied the value.
      if ((e.KeyChar > 31 && (e.KeyChar < '0' || e.KeyChar > '9')) || e.KeyChar == '\r')
        e.Handled = true;
    }

    /// <summary>
    /// Mirror of StartFrameTrackBar_Scroll: an end frame dragged below the start snaps up to the
    /// start, so EndFrame does not fall below StartFrame.
    /// </summary>
    private void EndFrameTrackBar_Scroll(object sender, EventArgs e)
    {
      this._endFrameTextBox.Text = (this._endFrameTrackBar.Value + 1).ToString();
      // make sure start frame isn't greater than end frame so we don't try to make a reverse video
      if (this._endFrameTrackBar.Value < this._startFrameTrackBar.Value)
      {
        this._endFrameTrackBar.Value = this._startFrameTrackBar.Value;
        this._endFrameTextBox.Text = this._startFrameTextBox.Text;
      }

      this.DrawPreview(this._endFrameTrackBar.Value, this._endFramePreview);
      this.SetTimeLabel(this._endFrameTrackBar.Value, this._lastFrameTime);
      this._vidHelper.EndFrame = this._endFrameTrackBar.Value;
    }

    /// <summary>
    /// Uses the same clamping as StartFrameTextBox_Leave, then raises the end to the start if it
    /// fell below. An empty box is left as it is, and the helper keeps its previous end frame.
    /// </summary>
    private void EndFrameTextBox_Leave(object sender, EventArgs e)
    {
      string endFrameText = this._endFrameTextBox.Text;

      if (endFrameText != string.Empty)
      {
        int result = Convert.ToInt32(endFrameText) - 1;
        if (result > this._vidHelper.LastFrame)
        {
          this._endFrameTrackBar.Value = this._vidHelper.LastFrame;
          this._endFrameTextBox.Text = (this._vidHelper.LastFrame + 1).ToString();
        }
        else if (result < 0)
        {
          this._endFrameTrackBar.Value = 0;
          this._endFrameTextBox.Text = (1).ToString();
        }
        else
        {
          this._endFrameTrackBar.Value = result;
        }

        //make sure sure end frame isn't less than start frame so it doesn't try to create a video export with a negative number
        if (this._endFrameTrackBar.Value < this._startFrameTrackBar.Value)
        {
          this._endFrameTrackBar.Value = this._startFrameTrackBar.Value;
          this._endFrameTextBox.Text = this._startFrameTextBox.Text;
        }

        this.DrawPreview(this._endFrameTrackBar.Value, this._endFramePreview);
        this.SetTimeLabel(this._endFrameTrackBar.Value, this._lastFrameTime);
        this._vidHelper.EndFrame = this._endFrameTrackBar.Value;
      }
    }

    private void EndFrameTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        EndFrameTextBox_Leave(sender, e);
      }
    }

    private void EndFrameTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Same filter as the start box: printable non-digits and Enter are swallowed, while control
      // keys such as Backspace pass through.
      if ((e.KeyChar > 31 && (e.KeyChar < '0' || e.KeyChar > '9')) || e.KeyChar == '\r')
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Records the last usable name, then strips any extension through the ExportFileName setter.
    /// Typing "run.avi" sets SavedFileName to "run", reassigns the text to "run" and re-enters this
    /// handler once. On that second pass both steps leave the values unchanged.
    /// </summary>
    private void ExportFileTextBox_TextChanged(object sender, EventArgs e)
    {
      this.SavedFileName = System.IO.Path.GetFileNameWithoutExtension(this._exportFileTextBox.Text);
      this.ExportFileName = this._exportFileTextBox.Text;
    }

    /// <summary>
    /// Runs on every typed change and whenever ExportFolder assigns the box, keeping the helper's
    /// folder and the displayed full path current.
    /// </summary>
    private void ExportLocationTextBox_TextChanged(object sender, EventArgs e)
    {
      this._vidHelper.ExportFolder = this._exportLocationTextBox.Text;
      this.ExportFullPath = this.ExportFullPath;
    }

    /// <summary>
    /// Opens the folder picker at the current folder. Only OK replaces the folder, and it does so
    /// through ExportFolder so the full path and the helper follow.
    /// </summary>
    private void BrowseButton_Click(object sender, EventArgs e)
    {
      FolderBrowserDialog fbd = new FolderBrowserDialog();
      fbd.SelectedPath = this.ExportFolder;
      if (fbd.ShowDialog() == DialogResult.OK)
      {
        this.ExportFolder = fbd.SelectedPath;
      }
    }

    // radio button which determines frame export type - individual or range
    // range - will export the range of frames where the type is in this order
    // 1) video - all into an Avi file
    // 2) image - with file names where the frame number is appended before the numeral type
    // individual - no video, with frame number appending
    private void FrameSelectRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      RadioButton radioButton = sender as RadioButton;
      if (radioButton == null)
        return;

      // Switching modes raises CheckedChanged on both buttons, once for the one being unchecked
      // and once for the one being checked. Only the checked one acts.
      if (radioButton.Checked)
      {
        // Individual mode hides the end-frame controls and uses the start track bar to pick frames
        // for the list.
        if (radioButton == this._individualFrameRadioButton)
        {
          this._endFrameTextBox.Visible = false;
          this._endFrameTrackBar.Visible = false;
          this._lastFrameLabel.Visible = false;
          this._lastFramePreviewLabel.Visible = false;
          this._endFramePreview.Visible = false;
          this._lastFrameTime.Visible = false;
          // In individual mode the hidden end frame is reset to the last frame, so the range is
          // full again when range mode returns.
          this._endFrameTrackBar.Value = this._vidHelper.LastFrame;
          this._endFrameTextBox.Text = (this._vidHelper.LastFrame + 1).ToString();
          this._vidHelper.EndFrame = this._vidHelper.LastFrame;
          this._firstFrameLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_SELECT_FRAME");
          this._firstFramePreviewLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_FRAME_PREVIEW");
          this._lastPreviewOutline.Visible = false;
          this._addFrameButton.Visible = true;
          this._addedFramesTextBox.Visible = true;
          // Video needs a range, so it is disabled in individual mode and an active video choice
          // switches to images.
          this._videoRadioButton.Enabled = false;
          if (this._vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Video)
          {
            // Selecting the image button raises OutputSelectRadioButton_CheckedChanged, which sets
            // the image format, the extension and the path.
            this._imageRadioButton.Select();
          }
          // Paging moves one frame at a time while single frames are picked. Range mode sets it
          // back to 5.
          this._startFrameTrackBar.LargeChange = 1;
          this._removeLastFrameButton.Visible = true;
          this._removeAllFramesButton.Visible = true;
          this._selectedFramesLabel.Visible = true;
          this._vidHelper.IsRangeOfFramesOption = false;
        }
        else if (radioButton == this._rangeFrameRadioButton)
        {
          // The end time label is refreshed because the end frame may have been reset while it was
          // hidden.
          this.SetTimeLabel(this._endFrameTrackBar.Value, this._lastFrameTime);
          this._endFrameTextBox.Visible = true;
          this._endFrameTrackBar.Visible = true;
          this._lastFrameLabel.Visible = true;
          this._endFramePreview.Visible = true;
          this._lastFrameTime.Visible = true;
          this._firstFrameLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_FIRST_FRAME");
          this._firstFramePreviewLabel.Text = LanguageLookup.GetString("VIDEO_EXPORT_FIRST_FRAME_PREVIEW");
          this._lastFramePreviewLabel.Visible = true;
          this._lastPreviewOutline.Visible = true;
          this._addFrameButton.Visible = false;
          this._addedFramesTextBox.Visible = false;
          this._videoRadioButton.Enabled = true;
          this._startFrameTrackBar.LargeChange = 5;
          this._removeLastFrameButton.Visible = false;
          this._removeAllFramesButton.Visible = false;
          this._selectedFramesLabel.Visible = false;
          this._vidHelper.IsRangeOfFramesOption = true;
        }
      }
    }

    /// <summary>
    /// Each export kind sets ExportFormat before reassigning ExportFileName, because the full path
    /// uses the format to decide whether to add the "_###" placeholder. Each kind then enables only
    /// its own option controls. Images and data take the extension from their format box's current
    /// record, video uses ".avi" and is2 uses ".is2".
    /// </summary>
    private void OutputSelectRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      RadioButton radioButton = sender as RadioButton;
      if (radioButton == null)
        return;

      // update export type based on the radioButton selected
      if (radioButton.Checked)
      {
        if (radioButton == this._videoRadioButton)
        {
          this._vidHelper.ExportFormat = VideoExportHelper.VidExFormat.Video;
          this._vidHelper.Extension = ".avi";
          this.ExportFileName = this._exportFileTextBox.Text;
          this._dataFormatComboBox.Enabled = false;
          this._dataMarkersCheckBox.Enabled = false;
          this._dataMarkersOnlyCheckBox.Enabled = false;
          this._imageFormatComboBox.Enabled = false;
          this._imageTypeComboBox.Enabled = false;
          this._imageMarkersCheckBox.Enabled = false;
          this._imageTimeStampCheckBox.Enabled = false;
          this._imagePaletteCheckBox.Enabled = false;
          this._videoFormatComboBox.Enabled = true;
          this._videoTypeComboBox.Enabled = true;
          this._videoMarkersCheckBox.Enabled = true;
          this._videoTimeStampCheckBox.Enabled = true;
          this._videoPaletteCheckBox.Enabled = true;
        }
        if (radioButton == this._imageRadioButton)
        {
          this._vidHelper.ExportFormat = VideoExportHelper.VidExFormat.Image;
          VideoExportHelper.ImageFormatRecord ifr = this._imageFormatComboBox.SelectedItem as VideoExportHelper.ImageFormatRecord;
          this._vidHelper.Extension = "." + ifr.Extension;
          this.ExportFileName = this._exportFileTextBox.Text;
          this._dataFormatComboBox.Enabled = false;
          this._dataMarkersCheckBox.Enabled = false;
          this._dataMarkersOnlyCheckBox.Enabled = false;
          this._imageFormatComboBox.Enabled = true;
          this._imageTypeComboBox.Enabled = true;
          this._imageMarkersCheckBox.Enabled = true;
          this._imageTimeStampCheckBox.Enabled = true;
          this._imagePaletteCheckBox.Enabled = true;
          this._videoFormatComboBox.Enabled = false;
          this._videoTypeComboBox.Enabled = false;
          this._videoMarkersCheckBox.Enabled = false;
          this._videoTimeStampCheckBox.Enabled = false;
          this._videoPaletteCheckBox.Enabled = false;
        }
        if (radioButton == this._dataRadioButton)
        {
          this._vidHelper.ExportFormat = VideoExportHelper.VidExFormat.Data;
          VideoExportHelper.DataFormatRecord dfr = this._dataFormatComboBox.SelectedItem as VideoExportHelper.DataFormatRecord;
          this._vidHelper.Extension = "." + dfr.Extension;
          this.ExportFileName = this._exportFileTextBox.Text;
          this._dataFormatComboBox.Enabled = true;
          this._dataMarkersCheckBox.Enabled = true;
          // "Markers only" can be enabled only when markers are included.
          // dataMarkers_CheckedChanged keeps the same rule and clears it when markers are switched
          // off.
          this._dataMarkersOnlyCheckBox.Enabled = this._dataMarkersCheckBox.Checked;
          this._imageFormatComboBox.Enabled = false;
          this._imageTypeComboBox.Enabled = false;
          this._imageMarkersCheckBox.Enabled = false;
          this._imageTimeStampCheckBox.Enabled = false;
          this._imagePaletteCheckBox.Enabled = false;
          this._videoFormatComboBox.Enabled = false;
          this._videoTypeComboBox.Enabled = false;
          this._videoMarkersCheckBox.Enabled = false;
          this._videoTimeStampCheckBox.Enabled = false;
          this._videoPaletteCheckBox.Enabled = false;
        }
        if (radioButton == this._is2RadioButton)
        {
          this._vidHelper.ExportFormat = VideoExportHelper.VidExFormat.Is2;
          this._vidHelper.Extension = ".is2";
          this.ExportFileName = this._exportFileTextBox.Text;
          this._dataFormatComboBox.Enabled = false;
          this._dataMarkersCheckBox.Enabled = false;
          this._dataMarkersOnlyCheckBox.Enabled = false;
          this._imageFormatComboBox.Enabled = false;
          this._imageTypeComboBox.Enabled = false;
          this._imageMarkersCheckBox.Enabled = false;
          this._imageTimeStampCheckBox.Enabled = false;
          this._imagePaletteCheckBox.Enabled = false;
          this._videoFormatComboBox.Enabled = false;
          this._videoTypeComboBox.Enabled = false;
          this._videoMarkersCheckBox.Enabled = false;
          this._videoTimeStampCheckBox.Enabled = false;
          this._videoPaletteCheckBox.Enabled = false;
        }
      }
    }

    /// <summary>
    /// Writes the capture time of a zero-based frame as hh:mm:ss.fff, using the helper's
    /// millisecond timing.
    /// </summary>
    private void SetTimeLabel(int frame, Label timeLabel)
    {
      // Frames are looked up as frame - 1. Frame 0 shows zero time, and values outside
      // 0..LastFrame leave the label as it was. For example, 90061001 ms shows as "01:01:01.001";
      // whole days are not shown.
      if (frame > 0 && frame <= this._vidHelper.LastFrame)
      {
        TimeSpan frameTime = TimeSpan.FromMilliseconds(this._vidHelper.GetMS(frame - 1));

        string estimatedFrameTimeTxt = string.Format("{0:D2}:{1:D2}:{2:D2}.{3:d3}",
                                                        frameTime.Hours,
                                                        frameTime.Minutes,
                                                        frameTime.Seconds,
                                                        frameTime.Milliseconds);
        timeLabel.Text = estimatedFrameTimeTxt;
      }
      else if (frame == 0)
      {
        timeLabel.Text = "00:00:00.000";
      }
    }

    /// <summary>
    /// Scales the base overlay of a zero-based frame to the preview size. When the current export
    /// includes markers, it draws the scaled marker layer over that image.
    /// </summary>
    private void DrawPreview(int frame, Label displayImageLabel)
    {
      // A null array or a non-bitmap first overlay leaves the preview unchanged. Index 0 is the
      // base image and index 1 is an optional marker layer.
      IImageFrame[] overlays = this._vidHelper.GetOverlays(frame);

      if (overlays == null)
      {
        return;
      }

      //get reference to the overlay bitmap
      Bitmap overlay = overlays[(int)ExportFrameIndex.Image].OverlayImage as Bitmap;
      if (overlay == null)
      {
        return;
      }

      // The label is resized on every call, so the preview follows the helper's current scaled
      // size.
      displayImageLabel.Size = new Size(this._vidHelper.ScaledWidth, this._vidHelper.ScaledHeight);
      // A scaled copy is made, so the later Overlay call draws on this copy and not on the
      // helper's overlay bitmap.
      displayImageLabel.Image = new Bitmap(overlay, displayImageLabel.Size);

      // When markers are excluded, the early returns below leave the plain base image that was
      // already assigned above.
      if (overlays[(int)ExportFrameIndex.Marker] != null)
      {
        Bitmap markerOverlayBitmap = overlays[(int)ExportFrameIndex.Marker].OverlayImage as Bitmap;
        if (markerOverlayBitmap != null)
        {
          // Markers are left off the preview when the current video or image export excludes them.
          // Other formats always show them.
          if (this._vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Video && this._vidHelper.VideoIncludeMarkers == false)
          {
            return;
          }
          if (this._vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Image && this._vidHelper.ImageIncludeMarkers == false)
          {
            return;
          }
          displayImageLabel.Image = this.Overlay((Bitmap)displayImageLabel.Image, new Bitmap(markerOverlayBitmap, displayImageLabel.Size));
        }
      }
    }

    private Bitmap Overlay(Bitmap bottomBitmap, Bitmap topBitmap)
    {
      // Draws on the bottom bitmap and returns it. The caller's image is changed in place.
      using (Graphics gr = Graphics.FromImage(bottomBitmap))
      {
        // The caller scaled the top bitmap to the label size, so drawing it at the origin covers
        // the base exactly. Where its pixels are transparent, the base shows through.
        gr.DrawImage(topBitmap, new Point(0, 0));
      }
      return bottomBitmap;
    }


    /// <summary>
    /// _components is disposed only on an explicit Dispose call. The base Form disposes the child
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_components != null)
          _components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion Methods
  }
}
