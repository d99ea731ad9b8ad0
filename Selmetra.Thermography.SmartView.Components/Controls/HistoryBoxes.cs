using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// A text box that drops down the texts used before (its History, most recent first); choosing
    /// one puts it in the box. Also the editing control of the report summary table's history cells.
    /// </summary>
    public class TextBoxWithHistory : ComboBox, IDataGridViewEditingControl
    {
        private IHistory<string> history;
        private bool valueChanged;

        public TextBoxWithHistory()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
        }

        public IHistory<string> History
        {
            get { return history; }
            set { history = value; FillItems(); }
        }

        private void FillItems()
        {
            string text = Text;
            BeginUpdate();
            Items.Clear();
            if (history != null)
                Items.AddRange(history.Cast<object>().ToArray());
            EndUpdate();
            Text = text;
        }

        protected override void OnDropDown(EventArgs e)
        {
            FillItems();
            base.OnDropDown(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (EditingControlDataGridView != null && !valueChanged)
            {
                valueChanged = true;
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
        }

        #region IDataGridViewEditingControl
        public DataGridView EditingControlDataGridView { get; set; }
        public int EditingControlRowIndex { get; set; }

        public object EditingControlFormattedValue
        {
            get { return Text; }
            set { Text = value as string; }
        }

        public bool EditingControlValueChanged
        {
            get { return valueChanged; }
            set { valueChanged = value; }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursors.IBeam; }
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
        }

        /// <summary>The box keeps the keys it needs while its list is open or the caret can still move.</summary>
        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                    return DroppedDown;
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.Delete:
                    return true;
                default:
                    return !dataGridViewWantsInputKey;
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return Text;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
                SelectAll();
            valueChanged = false;
        }
        #endregion
    }

    /// <summary>
    /// A rich-text box with a drop-down of the texts used before: the box edits the text in place
    /// (Rtf, Text); choosing an entry of the History list puts it in the box. RtfChanged is raised on
    /// every change of the text.
    /// </summary>
    public class RtfBoxWithHistory : ComboBox
    {
        private readonly RichTextBox editor = new RichTextBox();
        private IHistory<string> history;

        public event EventHandler RtfChanged;

        public RtfBoxWithHistory()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawVariable;
            editor.BorderStyle = BorderStyle.None;
            editor.TextChanged += delegate { RtfChanged?.Invoke(this, EventArgs.Empty); };
            Controls.Add(editor);
            PlaceEditor();
        }

        public IHistory<string> History
        {
            get { return history; }
            set { history = value; FillItems(); }
        }

        public string Rtf
        {
            get { return editor.Rtf; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    editor.Clear();
                else
                    editor.Rtf = value;
            }
        }

        /// <summary>The plain text of the box.</summary>
        public override string Text
        {
            get { return editor.Text; }
            set { editor.Text = value ?? string.Empty; }
        }

        private void FillItems()
        {
            Items.Clear();
            if (history != null)
                Items.AddRange(history.Cast<object>().ToArray());
        }

        private void PlaceEditor()
        {
            int button = SystemInformation.VerticalScrollBarWidth;
            editor.Bounds = new Rectangle(2, 2, Math.Max(1, ClientSize.Width - button - 4), Math.Max(1, ClientSize.Height - 4));
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Height > ItemHeight + 6)
                ItemHeight = Math.Min(255, Height - 6);
            PlaceEditor();
        }

        protected override void OnDropDown(EventArgs e)
        {
            FillItems();
            base.OnDropDown(e);
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            if (SelectedIndex >= 0)
            {
                editor.Text = (string)Items[SelectedIndex];
                SelectedIndex = -1;
                editor.Focus();
            }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            if (e.Index >= 0)
                e.ItemHeight = Math.Min(4, Math.Max(1, ((string)Items[e.Index]).Split('\n').Length)) * Font.Height + 4;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
                TextRenderer.DrawText(e.Graphics, (string)Items[e.Index], Font, e.Bounds, e.ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
            e.DrawFocusRectangle();
        }
    }

    /// <summary>
    /// A choice of picture: the pictures used before (History) as thumbnails, and a first entry that
    /// browses for a picture file in ImageFolder. Image is the chosen picture (null when none is).
    /// </summary>
    public class ImageBoxWithHistory : ComboBox
    {
        private const int ThumbnailHeight = 48;
        private IHistory<Image> history;
        private Image image;
        private string imageFolder;
        private int lastIndex = -1;
        private bool changing;

        public event EventHandler ImageChanged;
        public event EventHandler ImageFolderChanged;

        public ImageBoxWithHistory()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawVariable;
            Items.Add(LanguageLookup.GetString("BROWSE_ELL") ?? "Browse...");
        }

        public IHistory<Image> History
        {
            get { return history; }
            set
            {
                history = value;
                Image current = image;
                changing = true;
                while (Items.Count > 1)
                    Items.RemoveAt(1);
                if (history != null)
                    Items.AddRange(history.Cast<object>().ToArray());
                changing = false;
                Image = current;
            }
        }

        /// <summary>The folder the browse entry opens first.</summary>
        public string ImageFolder
        {
            get { return imageFolder; }
            set { imageFolder = value; }
        }

        public Image Image
        {
            get { return image; }
            set
            {
                int index = -1;
                if (value != null)
                {
                    index = Items.IndexOf(value);
                    if (index < 1)
                    {
                        Items.Insert(1, value);
                        index = 1;
                    }
                }
                Select(index);
            }
        }

        private void Select(int index)
        {
            changing = true;
            SelectedIndex = index;
            changing = false;
            lastIndex = index;
            Image chosen = index >= 1 ? (Image)Items[index] : null;
            if (!ReferenceEquals(chosen, image))
            {
                image = chosen;
                ImageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (changing)
                return;
            if (SelectedIndex == 0)
                Browse();
            else
                Select(SelectedIndex);
        }

        private void Browse()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Images|*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff|*.*|*.*";
                if (!string.IsNullOrEmpty(imageFolder) && Directory.Exists(imageFolder))
                    dialog.InitialDirectory = imageFolder;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Bitmap loaded;
                    using (Image file = System.Drawing.Image.FromFile(dialog.FileName))
                        loaded = new Bitmap(file);
                    string folder = Path.GetDirectoryName(dialog.FileName);
                    if (folder != imageFolder)
                    {
                        imageFolder = folder;
                        ImageFolderChanged?.Invoke(this, EventArgs.Empty);
                    }
                    Image = loaded;
                }
                else
                {
                    Select(lastIndex);
                }
            }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            if (e.Index >= 1)
                e.ItemHeight = ThumbnailHeight + 4;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                Image thumbnail = Items[e.Index] as Image;
                if (thumbnail != null && thumbnail.Height > 0)
                {
                    int height = Math.Max(1, e.Bounds.Height - 4);
                    int width = Math.Min(e.Bounds.Width - 4, thumbnail.Width * height / thumbnail.Height);
                    e.Graphics.DrawImage(thumbnail, e.Bounds.X + 2, e.Bounds.Y + 2, width, height);
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), Font, e.Bounds, e.ForeColor, TextFormatFlags.VerticalCenter);
                }
            }
            e.DrawFocusRectangle();
        }
    }

    /// <summary>
    /// A choice of colour: the designer's first entry (a colour, or text standing for "none" =
    /// Color.Transparent), the second entry that opens the colour dialog, then the colours used
    /// before (History). Color is the chosen colour.
    /// </summary>
    public class ColorBoxWithHistory : ComboBox
    {
        private const int NewColorIndex = 1;
        private IHistory<Color> history;
        private Color color = Color.Transparent;
        private int lastIndex = -1;
        private bool changing;

        public event EventHandler ColorChanged;

        public IHistory<Color> History
        {
            get { return history; }
            set
            {
                history = value;
                Color current = color;
                changing = true;
                while (Items.Count > NewColorIndex + 1)
                    Items.RemoveAt(NewColorIndex + 1);
                if (history != null)
                    Items.AddRange(history.Cast<object>().ToArray());
                changing = false;
                Color = current;
            }
        }

        private Color ValueAt(int index)
        {
            return index >= 0 && index < Items.Count && Items[index] is Color ? (Color)Items[index] : Color.Transparent;
        }

        public Color Color
        {
            get { return color; }
            set
            {
                int index = -1;
                for (int i = 0; i < Items.Count && index < 0; i++)
                {
                    if (i != NewColorIndex && ValueAt(i).ToArgb() == value.ToArgb())
                        index = i;
                }
                if (index < 0)
                {
                    index = Math.Min(Items.Count, NewColorIndex + 1);
                    Items.Insert(index, value);
                }
                Select(index);
            }
        }

        private void Select(int index)
        {
            changing = true;
            SelectedIndex = index;
            changing = false;
            lastIndex = index;
            Color chosen = ValueAt(index);
            if (chosen.ToArgb() != color.ToArgb())
            {
                color = chosen;
                ColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (changing)
                return;
            if (SelectedIndex != NewColorIndex)
            {
                Select(SelectedIndex);
                return;
            }
            using (ColorDialog dialog = new ColorDialog())
            {
                dialog.Color = color;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Color = dialog.Color;
                else
                    Select(lastIndex);
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                object item = Items[e.Index];
                if (item is Color)
                {
                    Rectangle swatch = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, e.Bounds.Width - 4, e.Bounds.Height - 4);
                    using (Brush brush = new SolidBrush((Color)item))
                        e.Graphics.FillRectangle(brush, swatch);
                    e.Graphics.DrawRectangle(Pens.Black, swatch);
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, Convert.ToString(item), Font, e.Bounds, e.ForeColor, TextFormatFlags.VerticalCenter);
                }
            }
            e.DrawFocusRectangle();
        }
    }
}
