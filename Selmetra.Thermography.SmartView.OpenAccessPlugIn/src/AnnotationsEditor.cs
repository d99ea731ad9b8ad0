using System;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    /// <summary>
    /// The Annotations File Editor tool: opens an annotation file (the annotation XML that images
    /// carry, &lt;annotations&gt;&lt;anncat name=".." type=".."&gt;&lt;it&gt;text&lt;/it&gt;...), lets the
    /// categories and their items be added, renamed and removed, and saves it.
    /// </summary>
    public class AnnotationsEditor : Form
    {
        /// <summary>Category types as the annotation XML stores them.</summary>
        private const string SingleChoiceType = "1";
        private const string MultipleChoiceType = "many";

        private readonly TreeView tree = new TreeView();
        private readonly CheckBox multipleChoice = new CheckBox();
        private Annotations annotations = new Annotations();
        private string fileName = string.Empty;

        /// <summary>Raised after a file has been written.</summary>
        public event EventHandler FileSaved;

        /// <summary>The folder the open and save dialogs start in; follows the last file opened or saved.</summary>
        public string AnnotationsFolder { get; set; }

        /// <summary>The annotations being edited.</summary>
        public Annotations Annotations
        {
            get { return annotations; }
        }

        public AnnotationsEditor()
        {
            Text = LanguageLookup.GetString("ANNOTATIONS_FILE_EDITOR_ELL").TrimEnd('.');
            Width = 420;
            Height = 480;

            ToolStrip tools = new ToolStrip();
            tools.Items.Add("Open", null, (s, e) => OpenWithDialog());
            tools.Items.Add(LanguageLookup.GetString("SAVE"), null, (s, e) => Save());
            tools.Items.Add("Save As", null, (s, e) => SaveWithDialog());
            tools.Items.Add(new ToolStripSeparator());
            tools.Items.Add("Add Category", null, (s, e) => AddCategory());
            tools.Items.Add("Add Item", null, (s, e) => AddItem());
            tools.Items.Add("Remove", null, (s, e) => RemoveSelected());

            multipleChoice.Text = "Several items of the category may be chosen";
            multipleChoice.Dock = DockStyle.Bottom;
            multipleChoice.Enabled = false;
            multipleChoice.CheckedChanged += MultipleChoice_CheckedChanged;

            tree.Dock = DockStyle.Fill;
            tree.LabelEdit = true;
            tree.HideSelection = false;
            tree.AfterLabelEdit += Tree_AfterLabelEdit;
            tree.AfterSelect += (s, e) => ShowCategoryType();

            Controls.Add(tree);
            Controls.Add(multipleChoice);
            Controls.Add(tools);
        }

        /// <summary>Reads an annotation file (either XML syntax) into the editor.</summary>
        public void LoadFile(string path)
        {
            Annotations loaded = new Annotations();
            loaded.Xml = File.ReadAllText(path);
            annotations = loaded;
            fileName = path;
            AnnotationsFolder = Path.GetDirectoryName(path);
            FillTree();
        }

        /// <summary>Writes the annotations to the file and raises FileSaved.</summary>
        public void SaveFile(string path)
        {
            File.WriteAllText(path, annotations.Xml);
            fileName = path;
            AnnotationsFolder = Path.GetDirectoryName(path);
            FileSaved?.Invoke(this, EventArgs.Empty);
        }

        private void OpenWithDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = LanguageLookup.GetString("ANNOTATION_FILES_XML");
                dialog.InitialDirectory = AnnotationsFolder;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    LoadFile(dialog.FileName);
            }
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(fileName))
                SaveWithDialog();
            else
                SaveFile(fileName);
        }

        private void SaveWithDialog()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = LanguageLookup.GetString("ANNOTATION_FILES_XML");
                dialog.InitialDirectory = AnnotationsFolder;
                dialog.FileName = Path.GetFileName(fileName);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SaveFile(dialog.FileName);
            }
        }

        private void FillTree()
        {
            tree.BeginUpdate();
            tree.Nodes.Clear();
            foreach (AnnotationCategory category in annotations.Categories)
            {
                TreeNode categoryNode = tree.Nodes.Add(category.Name);
                categoryNode.Tag = category;
                foreach (AnnotationItem item in category.AnnotationItems)
                    categoryNode.Nodes.Add(item.Text).Tag = item;
            }
            tree.ExpandAll();
            tree.EndUpdate();
            ShowCategoryType();
        }

        private AnnotationCategory SelectedCategory
        {
            get
            {
                TreeNode node = tree.SelectedNode;
                if (node != null && node.Parent != null)
                    node = node.Parent;
                return node == null ? null : (AnnotationCategory)node.Tag;
            }
        }

        private void AddCategory()
        {
            AnnotationCategory category = new AnnotationCategory("Category " + (annotations.Categories.Count + 1), SingleChoiceType);
            annotations.Categories.Add(category);
            FillTree();
            tree.SelectedNode = tree.Nodes[tree.Nodes.Count - 1];
            tree.SelectedNode.BeginEdit();
        }

        private void AddItem()
        {
            AnnotationCategory category = SelectedCategory;
            if (category == null)
                return;
            AnnotationItem item = new AnnotationItem("Item " + (category.AnnotationItems.Count + 1), false);
            category.AnnotationItems.Add(item);
            FillTree();
            TreeNode categoryNode = tree.Nodes[annotations.Categories.IndexOf(category)];
            tree.SelectedNode = categoryNode.Nodes[categoryNode.Nodes.Count - 1];
            tree.SelectedNode.BeginEdit();
        }

        private void RemoveSelected()
        {
            TreeNode node = tree.SelectedNode;
            if (node == null)
                return;
            if (node.Parent == null)
                annotations.Categories.Remove((AnnotationCategory)node.Tag);
            else
                ((AnnotationCategory)node.Parent.Tag).AnnotationItems.Remove((AnnotationItem)node.Tag);
            FillTree();
        }

        private void Tree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }
            AnnotationCategory category = e.Node.Tag as AnnotationCategory;
            if (category != null)
                category.Name = e.Label;
            else
                ((AnnotationItem)e.Node.Tag).Text = e.Label;
        }

        private void ShowCategoryType()
        {
            AnnotationCategory category = SelectedCategory;
            multipleChoice.Enabled = category != null;
            multipleChoice.Checked = category != null && category.CategoryType == MultipleChoiceType;
        }

        private void MultipleChoice_CheckedChanged(object sender, EventArgs e)
        {
            AnnotationCategory category = SelectedCategory;
            if (category != null)
                category.CategoryType = multipleChoice.Checked ? MultipleChoiceType : SingleChoiceType;
        }
    }
}
