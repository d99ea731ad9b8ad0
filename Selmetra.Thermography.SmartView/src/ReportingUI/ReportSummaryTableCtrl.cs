/*
 * Provides an editable grid of report summary rows, each with an include checkbox, a field name
 * and a summary whose editor offers earlier entries for that field. The ReportSummary property
 * converts between the grid rows and an IReportSummary in both directions. Cell, row and mouse
 * events keep the history and the include box current and raise SummaryFieldsChanged. The history
 * comes from ReportSummaryFieldHistories, keyed by field name, is attached to the summary cell
 * just before editing, and is handed to the TextBoxWithHistory editor by the custom cell.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    class ReportSummaryTableCtrl : DataGridView
    {
        /// <summary>
        /// Raised after row additions, removals and any cell value change, unless initializing is
        /// set.
        /// </summary>
        public event EventHandler SummaryFieldsChanged;       

        /// <summary>
        /// While true, suppresses SummaryFieldsChanged and the automatic ticking of the include
        /// box; UpdateTranslations sets it around its work.
        /// </summary>
        bool initializing = false;
        ContextMenuStrip contextMenu;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem deleteMenuItem;
        private DataGridViewCheckBoxColumn includeColumn;
        private DataGridViewTextBoxColumn fieldColumn;
        private DataGridViewTextBoxWithHistoryColumn summaryColumn;               
       
        /// <summary>
        /// Maps a field name to the IHistory&lt;string&gt; shown when editing that field's summary;
        /// it must be assigned before a row with a field name is edited, because the lookup does
        /// not check it for null.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content),]
        public Hashtable ReportSummaryFieldHistories
        {
            get { return reportSummaryFieldHistories; }
            set { reportSummaryFieldHistories = value; }
        }

        /// <summary>
        /// Reused by the ReportSummary getter, which clears and refills this same instance, so
        /// every caller of the getter receives one shared object.
        /// </summary>
        IReportSummary reportSummary = new ReportSummary();
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content),]
        public IReportSummary ReportSummary
        {
            // Rows with an empty field name, including the new-row placeholder, are skipped. A
            // checkbox value becomes its ToString text, "True" or "False", which matches the check
            // in ReportSummary.Included; an untouched box stays null.
            get 
            {
                reportSummary.Clear();
                foreach(DataGridViewRow row in this.Rows)
                {
                    string field = row.Cells[this.fieldColumn.Index].Value as string;
                    if(!string.IsNullOrEmpty(field))
                    {
                        string summary = row.Cells[this.summaryColumn.Index].Value as string;
                        string include = null;

                        if (row.Cells[this.includeColumn.Index].Value != null)
                        {                            
                            include = row.Cells[this.includeColumn.Index].Value.ToString();
                        }

                        reportSummary.Add(include, field, summary);
                    }
                }

                return reportSummary;
            }
            // Replaces the stored instance and rebuilds the rows in Fields order; only an include
            // text of exactly "True" ticks the box, and a missing summary shows as empty. A null
            // value throws when Fields is read. Each added row raises SummaryFieldsChanged, since
            // initializing is not set here.
            set 
            {
                reportSummary = value;
                this.Rows.Clear();
                IEnumerator enumerator = reportSummary.Fields.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string field = (string)enumerator.Current;
                    bool include = false;
                    if (reportSummary.Includes.ContainsKey(field))
                    {
                        if (reportSummary.Includes[field] == true.ToString())
                        {
                            include = true;
                        }
                    }
                       
                    string summary = string.Empty;
                    if (reportSummary.Summarys.ContainsKey(field))
                    {
                        summary = reportSummary.Summarys[field];
                    }
                    this.Rows.Add(new object[] { include, field, summary });
                }
            }
        }

        public ReportSummaryTableCtrl()
        {
            this.InitializeComponent();            
            UpdateTranslations();
        }

        private void UpdateTranslations()
        {
            // Saves and restores the flag rather than clearing it, so a caller that had already
            // set initializing keeps it set.
            bool initializingTemp = initializing;
            this.initializing = true;
            this.deleteMenuItem.Text = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("DELETE_ROW");

            this.fieldColumn.HeaderText = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("FIELD");
            this.includeColumn.HeaderText = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("INCLUDE");
            this.summaryColumn.HeaderText = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("SUMMARY");
            this.initializing = initializingTemp;
            
        }
        
        #region PublicMethods

        /// <summary>
        /// Removes only the first selected row; the right-click handler selects the clicked row
        /// before showing this menu.
        /// </summary>
        public void deleteMenuItem_Click(Object sender, EventArgs e)
        {
            if (this.SelectedRows.Count > 0)
            {
                this.Rows.Remove(this.SelectedRows[0]);
            }
        }
        #endregion
        #region ControlEventHandlers

        /// <summary>
        /// Attaches the right history to the summary cell before its editor opens, so the editor
        /// shows entries for the row's current field name.
        /// </summary>
        private void ReportSummaryTableCtrl_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.ColumnIndex == this.summaryColumn.Index)
            {
                UpdateSummaryCellHistory(e.RowIndex);
            }
        }

        private void ReportSummaryTableCtrl_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            OnSummaryFieldsChanged();
        }

        private void ReportSummaryTableCtrl_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            OnSummaryFieldsChanged();
        }

        /// <summary>
        /// Changing the field name swaps the summary cell's history, and changing the summary ticks
        /// the include box. That assignment runs this handler again for the include column, so one
        /// summary edit raises SummaryFieldsChanged twice.
        /// </summary>
        private void ReportSummaryTableCtrl_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == this.fieldColumn.Index)
            {
                //this is a user input cell update the summary text history pane
                UpdateSummaryCellHistory(e.RowIndex);
            }
            if(!initializing && e.ColumnIndex == this.summaryColumn.Index)
            {
                this.Rows[e.RowIndex].Cells[this.includeColumn.Index].Value = true;
            }
            OnSummaryFieldsChanged();
        }

        /// <summary>
        /// makes sure the history panel is updated with the correct history data for the current report field
        /// </summary>
        private void UpdateSummaryCellHistory(int rowIndex)
        {
            // A negative index, such as a header cell, is ignored.
            if (rowIndex >= 0)
            {
                UpdateSummaryCellHistory(this.Rows[rowIndex]);
            }
        }

        /// <summary>
        /// Looks up the history by exact field text, so a name with no entry sets a null history.
        /// The cast fails if the field cell holds a non-string value.
        /// </summary>
        private void UpdateSummaryCellHistory(DataGridViewRow row)
        {
            string label = (string)row.Cells[this.fieldColumn.Index].Value;
            if (label != null)
            {
                ((DataGridViewTextBoxWithHistoryCell)row.Cells[this.summaryColumn.Index]).History = (Selmetra.Thermography.SmartView.Components.IHistory<string>)this.ReportSummaryFieldHistories[label];
            }
        }
               
        /// <summary>
        /// if the fieldname specified is found, returns the row in the data grid view representing it, otherwise
        /// returns null
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private DataGridViewRow FindRow(string fieldName)
        {
            // Matches case-insensitively under the current culture and returns the first matching
            // row.
            DataGridViewRow returnValue = null;
            if (fieldName != null)
            {
                IEnumerator rowEnumerator = ((IEnumerable)this.Rows).GetEnumerator();
                while (rowEnumerator.MoveNext())
                {
                    DataGridViewRow row = (DataGridViewRow)rowEnumerator.Current;
                    object field = row.Cells[this.fieldColumn.Index].Value;
                    if (field is string)
                    {
                        string test = (string)field;
                        if (string.Compare(fieldName, test, true, CultureInfo.CurrentCulture) == 0)
                        {
                            returnValue = row;
                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        private void OnSummaryFieldsChanged()
        {
            if (!initializing)
            {
                if (SummaryFieldsChanged != null)
                {
                    SummaryFieldsChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        private void ReportSummaryTableCtrl_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Excluding the last row keeps the new-row placeholder, present because
            // AllowUserToAddRows is left at its default, from being offered for deletion.
            if (e.Button == MouseButtons.Right && 
                e.RowIndex >= 0 && e.RowIndex < this.Rows.Count - 1)
            {
                // Leaves the clicked row as the only selection, so deleteMenuItem_Click acts on
                // it.
                this.ClearSelection(-1, e.RowIndex, true);
                Rectangle cellRectangle = this.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                Point menuPoint = cellRectangle.Location;
                // e.X and e.Y are relative to the cell, so adding them to the cell's corner gives
                // a grid position; a click at 12,5 inside a cell at 40,66 opens the menu at 52,71.
                menuPoint.X += e.X;
                menuPoint.Y += e.Y;

                this.contextMenu.Show(this, menuPoint);
            }
        }

        private Hashtable reportSummaryFieldHistories;

        #region GenericDesigner
        private void InitializeComponent()
        {            
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportSummaryTableCtrl));
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.includeColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.fieldColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.summaryColumn = new DataGridViewTextBoxWithHistoryColumn();
            this.contextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteMenuItem});
            this.contextMenu.Name = "contextMenu";
            resources.ApplyResources(this.contextMenu, "contextMenu");
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Name = "deleteMenuItem";
            resources.ApplyResources(this.deleteMenuItem, "deleteMenuItem");
            this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
            // 
            // includeColumn
            // 
            resources.ApplyResources(this.includeColumn, "includeColumn");
            this.includeColumn.Name = "includeColumn";
            // 
            // fieldColumn
            // 
            resources.ApplyResources(this.fieldColumn, "fieldColumn");
            this.fieldColumn.Name = "fieldColumn";
            // 
            // summaryColumn
            // 
            resources.ApplyResources(this.summaryColumn, "summaryColumn");
            this.summaryColumn.Name = "summaryColumn";
            this.summaryColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            // 
            // ReportSummaryTableCtrl
            // 
            this.AllowUserToResizeRows = false;
            this.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.includeColumn,
            this.fieldColumn,
            this.summaryColumn});
            this.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ReportSummaryTableCtrl_CellValueChanged);
            this.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.ReportSummaryTableCtrl_CellMouseClick);
            this.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.ReportSummaryTableCtrl_CellBeginEdit);
            this.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.ReportSummaryTableCtrl_RowsAdded);
            this.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.ReportSummaryTableCtrl_RowsRemoved);
            this.contextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion        

        /// <summary>
        /// Does not call the base method, so ColumnAdded handlers are not raised for this grid's
        /// columns.
        /// </summary>
        protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
        {
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Recolors only the rows present now; rows added later keep the default style until
            // Enabled changes again.
            foreach (DataGridViewRow row in Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (this.Enabled)
                    {
                        cell.Style.BackColor = SystemColors.Window;
                    }
                    else
                    {
                        cell.Style.BackColor = SystemColors.Control;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Column whose cell template is DataGridViewTextBoxWithHistoryCell, so each of its cells edits
    /// through TextBoxWithHistory; the summary column's Fill mode overrides the 160 width.
    /// </summary>
    public class DataGridViewTextBoxWithHistoryColumn : DataGridViewColumn
    {
        /// <summary>
        /// Initializes a new instance of the DataGridViewTextBoxWithHistoryColumn class.
        /// </summary>
        public DataGridViewTextBoxWithHistoryColumn()
            : base(new DataGridViewTextBoxWithHistoryCell())
        {
            this.Width = 160;
        }  
    }

    public class DataGridViewTextBoxWithHistoryCell : DataGridViewTextBoxCell
    {
        private Selmetra.Thermography.SmartView.Components.IHistory<string> history;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content),]
        public Selmetra.Thermography.SmartView.Components.IHistory<string> History
        {
            get { return history; }
            set { history = value; }
        }

        /// <summary>
        /// Runs after CellBeginEdit has set History, so the editor receives the current field's
        /// history along with the cell text.
        /// </summary>
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // EditType makes the grid create a TextBoxWithHistory, which this cast relies on.
            Selmetra.Thermography.SmartView.Components.TextBoxWithHistory dcwihBox = this.DataGridView.EditingControl as Selmetra.Thermography.SmartView.Components.TextBoxWithHistory;
            dcwihBox.Text = (string)initialFormattedValue;
            dcwihBox.History = this.History;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content),]
        public override Type EditType
        {
            get { return typeof(Selmetra.Thermography.SmartView.Components.TextBoxWithHistory); }
        }

        /// <summary>
        /// Copies the editor text into Value before the base call detaches the control.
        /// </summary>
        public override void DetachEditingControl()
        {
            Selmetra.Thermography.SmartView.Components.TextBoxWithHistory dcwihBox = this.DataGridView.EditingControl as Selmetra.Thermography.SmartView.Components.TextBoxWithHistory;
            this.Value = dcwihBox.Text;
            base.DetachEditingControl();
        }        
    }
}
