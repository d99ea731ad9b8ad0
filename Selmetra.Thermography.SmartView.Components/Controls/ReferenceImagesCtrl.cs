using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The reference images of an image, infrared and visible, as thumbnails of ImageSize. Add
    /// attaches picture files (the dialog starts in the folder of its kind and reports a change of
    /// folder), Remove detaches the selected ones. For an IR video the visible picture of the frame
    /// shown is the first thumbnail of the visible list.
    /// </summary>
    public class ReferenceImagesCtrl : UserControl
    {
        private readonly ListView infraredList = NewList(), visibleList = NewList();
        private IReferenceImagesContainer container;
        private Size imageSize = new Size(40, 30);
        private Bitmap videoControlImage;

        public event EventHandler InfraredImageFolderChanged;
        public event EventHandler VisibleLightImageFolderChanged;

        public ReferenceImagesCtrl()
        {
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2 };
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            table.Controls.Add(Section("Infrared", infraredList, true), 0, 0);
            table.Controls.Add(Section(LanguageLookup.GetString("VISIBLE_LIGHT_REFERENCE_IMAGE") ?? "Visible", visibleList, false), 0, 1);
            Controls.Add(table);
        }

        private static ListView NewList()
        {
            return new ListView { Dock = DockStyle.Fill, View = View.LargeIcon, LargeImageList = new ImageList { ColorDepth = ColorDepth.Depth24Bit }, HideSelection = false };
        }

        private Control Section(string title, ListView list, bool infrared)
        {
            GroupBox group = new GroupBox { Text = title, Dock = DockStyle.Fill };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            Button add = new Button { Text = LanguageLookup.GetString("BROWSE_ELL") ?? "Add...", AutoSize = true };
            Button remove = new Button { Text = LanguageLookup.GetString("DELETE_ROW") ?? "Remove", AutoSize = true };
            add.Click += delegate { AddFiles(infrared); };
            remove.Click += delegate { RemoveSelected(infrared); };
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            group.Controls.Add(list);
            group.Controls.Add(buttons);
            return group;
        }

        public IReferenceImagesContainer ReferenceImagesContainer
        {
            get { return container; }
            set { container = value; Fill(); }
        }

        /// <summary>Size of the thumbnails.</summary>
        public Size ImageSize
        {
            get { return imageSize; }
            set { imageSize = value; Fill(); }
        }

        public string InfraredImagesFolder { get; set; }
        public string VisibleLightImagesFolder { get; set; }

        public List<IReferenceImage> VisibleReferenceImages
        {
            get { return container != null ? container.VisibleReferenceImages : null; }
        }

        /// <summary>The visible picture of the IR video frame shown (first visible thumbnail).</summary>
        public void UpdateIRVideoVLControlImage(Bitmap image)
        {
            videoControlImage = image;
            Fill();
        }

        /// <summary>A new bitmap of the size with the image drawn into it whole (aspect kept, centred, black around).</summary>
        public Bitmap DrawImageIntoBitmap(Bitmap image, Size size)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Black);
                if (image != null && image.Width > 0 && image.Height > 0)
                {
                    double scale = Math.Min((double)bmp.Width / image.Width, (double)bmp.Height / image.Height);
                    int width = (int)Math.Round(image.Width * scale), height = (int)Math.Round(image.Height * scale);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, (bmp.Width - width) / 2, (bmp.Height - height) / 2, width, height);
                }
            }
            return bmp;
        }

        private void Fill()
        {
            FillList(infraredList, container != null ? container.InfraredReferenceImages : null, null);
            FillList(visibleList, VisibleReferenceImages, videoControlImage);
        }

        private void FillList(ListView list, List<IReferenceImage> images, Bitmap first)
        {
            list.BeginUpdate();
            list.Items.Clear();
            foreach (Image old in list.LargeImageList.Images)
                old.Dispose();
            list.LargeImageList.Images.Clear();
            list.LargeImageList.ImageSize = new Size(Math.Max(1, Math.Min(256, imageSize.Width)), Math.Max(1, Math.Min(256, imageSize.Height)));
            if (first != null)
            {
                list.LargeImageList.Images.Add(DrawImageIntoBitmap(first, list.LargeImageList.ImageSize));
                list.Items.Add(string.Empty, 0);
            }
            if (images != null)
            {
                foreach (IReferenceImage reference in images)
                {
                    Image picture = reference.IsiImage != null ? reference.IsiImage.MainImage : null;
                    list.LargeImageList.Images.Add(DrawImageIntoBitmap(picture as Bitmap ?? (picture != null ? new Bitmap(picture) : null), list.LargeImageList.ImageSize));
                    list.Items.Add(new ListViewItem(reference.Label ?? string.Empty, list.LargeImageList.Images.Count - 1) { Tag = reference });
                }
            }
            list.EndUpdate();
        }

        private void AddFiles(bool infrared)
        {
            if (container == null)
                return;
            string folder = infrared ? InfraredImagesFolder : VisibleLightImagesFolder;
            using (OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Filter = "Images|*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff;*.is2|*.*|*.*" })
            {
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    dialog.InitialDirectory = folder;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                foreach (string file in dialog.FileNames)
                    container.Add(infrared, new ReferenceImageFromFile(file) { Label = Path.GetFileNameWithoutExtension(file) });
                string chosen = Path.GetDirectoryName(dialog.FileNames[0]);
                if (chosen != folder)
                {
                    if (infrared)
                    {
                        InfraredImagesFolder = chosen;
                        InfraredImageFolderChanged?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        VisibleLightImagesFolder = chosen;
                        VisibleLightImageFolderChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            Fill();
        }

        private void RemoveSelected(bool infrared)
        {
            if (container == null)
                return;
            foreach (ListViewItem item in (infrared ? infraredList : visibleList).SelectedItems)
            {
                IReferenceImage reference = item.Tag as IReferenceImage;
                if (reference != null)
                    container.Remove(infrared, reference);
            }
            Fill();
        }
    }
}
