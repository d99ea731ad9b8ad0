using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView
{
	partial class GlobalEditorForm
	{
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(GlobalEditorForm));
        	this.closeButton = new Button();
        	this.imageControlsTabCtrl = new TabControl();
        	this.analysisTab = new TabPage();
        	this.analysisCtrl = new ImageAnalysisCtrl();
        	this.selectImagePrompt = new Label();
        	this.selectImageComboBox = new ComboBox();
        	this.helpButton = new Button();
        	this.editorPanel = new Panel();
        	this.imagePanel = new Panel();
        	this.imageCtrl = new IsiImageCtrl();
        	this.paletteScaleCtrl = new PaletteScaleCtrl();
        	this.buttonsPanel = new Panel();
        	this.splitContainer = new SplitContainer();
        	imageControlsTabCtrl.SuspendLayout();
        	analysisTab.SuspendLayout();
        	editorPanel.SuspendLayout();
        	imagePanel.SuspendLayout();
        	buttonsPanel.SuspendLayout();
        	splitContainer.Panel1.SuspendLayout();
        	splitContainer.Panel2.SuspendLayout();
        	splitContainer.SuspendLayout();
			SuspendLayout();
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			// 
			// imageControlsTabCtrl
			// 
			this.imageControlsTabCtrl.Controls.Add(this.analysisTab);
			resources.ApplyResources(this.imageControlsTabCtrl, "imageControlsTabCtrl");
			this.imageControlsTabCtrl.Name = "imageControlsTabCtrl";
			this.imageControlsTabCtrl.SelectedIndex = 0;
			// 
			// analysisTab
			// 
			this.analysisTab.Controls.Add(this.analysisCtrl);
			resources.ApplyResources(this.analysisTab, "analysisTab");
			this.analysisTab.Name = "analysisTab";
			// 
			// analysisCtrl
			// 
			this.analysisCtrl.EmissivityInterface = null;
			this.analysisCtrl.EnableColorAlarm = true;
			this.analysisCtrl.Fusion = null;
			this.analysisCtrl.IsiImageCtrl = null;
			resources.ApplyResources(this.analysisCtrl, "analysisCtrl");
			this.analysisCtrl.MarkersInterface = null;
			this.analysisCtrl.Name = "analysisCtrl";
			this.analysisCtrl.PaletteScaleCtrl = null;
			this.analysisCtrl.ShowMarkers = false;
			// 
			// selectImagePrompt
			// 
			resources.ApplyResources(this.selectImagePrompt, "selectImagePrompt");
			this.selectImagePrompt.Name = "selectImagePrompt";
			// 
			// selectImageComboBox
			// 
			this.selectImageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.selectImageComboBox, "selectImageComboBox");
			this.selectImageComboBox.Name = "selectImageComboBox";
			this.selectImageComboBox.SelectedIndexChanged += new System.EventHandler(this.selectImageComboBox_SelectedIndexChanged);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.Click += new EventHandler(this.helpButton_Click);
			// 
			// editorPanel
			// 
			this.editorPanel.Controls.Add(this.imageControlsTabCtrl);
			resources.ApplyResources(this.editorPanel, "editorPanel");
			this.editorPanel.MinimumSize = new Size(397, 641);
			this.editorPanel.Name = "editorPanel";
			// 
			// imagePanel
			// 
			this.imagePanel.Controls.Add(this.imageCtrl);
			this.imagePanel.Controls.Add(this.selectImagePrompt);
			this.imagePanel.Controls.Add(this.selectImageComboBox);
			this.imagePanel.Controls.Add(this.paletteScaleCtrl);
			resources.ApplyResources(this.imagePanel, "imagePanel");
			this.imagePanel.Name = "imagePanel";
			this.imagePanel.Resize += new System.EventHandler(this.viewPanel_Resize);
			// 
			// imageCtrl
			// 
			resources.ApplyResources(this.imageCtrl, "imageCtrl");
			this.imageCtrl.AutoEditMarkerProperties = false;
			this.imageCtrl.BorderStyle = BorderStyle.FixedSingle;
			this.imageCtrl.Cursor = Cursors.Default;
			this.imageCtrl.MarkerMouseMode = MarkerTypes.None;
			this.imageCtrl.Name = "imageCtrl";
			// 
			// paletteScaleCtrl
			// 
			this.paletteScaleCtrl.Fusion = null;
			this.paletteScaleCtrl.IsothermTicks = false;
			resources.ApplyResources(this.paletteScaleCtrl, "paletteScaleCtrl");
			this.paletteScaleCtrl.Name = "paletteScaleCtrl";
			this.paletteScaleCtrl.PaletteInterface = null;
			// 
			// buttonsPanel
			// 
			this.buttonsPanel.Controls.Add(this.closeButton);
			this.buttonsPanel.Controls.Add(this.helpButton);
			resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
			this.buttonsPanel.Name = "buttonsPanel";
			// 
			// splitContainer
			// 
			resources.ApplyResources(this.splitContainer, "splitContainer");
			this.splitContainer.FixedPanel = FixedPanel.Panel1;
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.editorPanel);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.imagePanel);
			// 
			// GlobalEditorForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.buttonsPanel);
			this.Name = "GlobalEditorForm";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.GlobalEditorForm_Load);
			imageControlsTabCtrl.ResumeLayout(false);
			analysisTab.ResumeLayout(false);
			editorPanel.ResumeLayout(false);
			imagePanel.ResumeLayout(false);
			buttonsPanel.ResumeLayout(false);
			splitContainer.Panel1.ResumeLayout(false);
			splitContainer.Panel2.ResumeLayout(false);
			splitContainer.ResumeLayout(false);
			ResumeLayout(false);
		}
		
		private SplitterFormConfigurationHelper formConfig;

		// data on the images on which the controls are operating
		private List<IsiImage> images;
		private MultiplePalettesProxyManager paletteProxy;
		private MultipleEmissivitiesProxy emissivityProxy;
		private MultipleMarkerCollectionsProxyManager markerCollectionProxy;

		private TabPage analysisTab;
		private Button closeButton;
		private TabControl imageControlsTabCtrl;
		private Label selectImagePrompt;
		private ComboBox selectImageComboBox;

        private Button helpButton;

		private IsiImageCtrl imageCtrl;
		private ImageAnalysisCtrl analysisCtrl;
		
		private Panel editorPanel;
		private Panel imagePanel;
		private SplitContainer splitContainer;
		private Panel buttonsPanel;
		private PaletteScaleCtrl paletteScaleCtrl;
	}
}
