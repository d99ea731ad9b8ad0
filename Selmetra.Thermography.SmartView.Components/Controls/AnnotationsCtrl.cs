using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The annotations of an image as a tree: categories with their items, an item ticked when it
    /// applies. When Editable, items are ticked and categories and items added, renamed and
    /// deleted (Dirty is then set). Copy, and dragging a node, hand a category, an item or all the
    /// annotations on (clipboard and drag formats "TreeHandle" with "AnnotationCategory",
    /// "AnnotationItem" or "Annotations" XML, as the image viewers take them); Paste takes them in.
    /// With AllowFileCommands the annotations are loaded from and saved to annotation files.
    /// </summary>
    public class AnnotationsCtrl : UserControl
    {
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, HideSelection = false, LabelEdit = true };
        private readonly ContextMenuStrip menu = new ContextMenuStrip();
        private readonly ToolStripItem loadItem, saveItem, newCategoryItem, newItemItem, renameItem, deleteItem, pasteItem;
        private Annotations annotations;
        private bool editable = true;
        private bool filling;

        public AnnotationsCtrl()
        {
            Controls.Add(tree);
            tree.ContextMenuStrip = menu;
            menu.Items.Add(Phrase("MENU_ITEM_COPY", "Copy"), null, delegate { Copy(tree.SelectedNode); });
            pasteItem = menu.Items.Add(Phrase("PASTE_ANNOTATIONS", "Paste Annotations"), null, delegate { Paste(Clipboard.GetDataObject()); });
            menu.Items.Add(new ToolStripSeparator());
            newCategoryItem = menu.Items.Add("New Category", null, delegate { NewCategory(); });
            newItemItem = menu.Items.Add("New Item", null, delegate { NewItem(); });
            renameItem = menu.Items.Add("Rename", null, delegate { if (tree.SelectedNode != null) tree.SelectedNode.BeginEdit(); });
            deleteItem = menu.Items.Add(Phrase("DELETE_ROW", "Delete"), null, delegate { Delete(tree.SelectedNode); });
            menu.Items.Add(new ToolStripSeparator());
            loadItem = menu.Items.Add(Phrase("MENU_ITEM_OPEN_ELL", "Open..."), null, delegate { Load(); });
            saveItem = menu.Items.Add(Phrase("MENU_ITEM_SAVE_AS_ELL_AMP", "Save As..."), null, delegate { Save(); });
            menu.Opening += delegate { UpdateMenu(); };

            tree.AfterCheck += TreeAfterCheck;
            tree.BeforeCheck += delegate (object sender, TreeViewCancelEventArgs e) { e.Cancel = !filling && (!editable || !(e.Node.Tag is AnnotationItem)); };
            tree.BeforeLabelEdit += delegate (object sender, NodeLabelEditEventArgs e) { e.CancelEdit = !editable; };
            tree.AfterLabelEdit += TreeAfterLabelEdit;
            tree.ItemDrag += delegate (object sender, ItemDragEventArgs e) { tree.DoDragDrop(DataFor(e.Item as TreeNode), DragDropEffects.Copy | DragDropEffects.Move); };
            tree.DragEnter += delegate (object sender, DragEventArgs e) { e.Effect = editable && e.Data.GetDataPresent("TreeHandle") ? DragDropEffects.Copy : DragDropEffects.None; };
            tree.DragDrop += delegate (object sender, DragEventArgs e) { Paste(e.Data); };
            tree.AllowDrop = true;
        }

        private static string Phrase(string id, string english)
        {
            return LanguageLookup.GetString(id) ?? english;
        }

        public Annotations Annotations
        {
            get { return annotations; }
            set
            {
                if (annotations != null)
                {
                    annotations.CategoryAdded -= AnnotationsChanged;
                    annotations.CategoryChanged -= AnnotationsChanged;
                    annotations.CategoryRemoved -= AnnotationsChanged;
                }
                annotations = value;
                if (annotations != null)
                {
                    annotations.CategoryAdded += AnnotationsChanged;
                    annotations.CategoryChanged += AnnotationsChanged;
                    annotations.CategoryRemoved += AnnotationsChanged;
                }
                Fill();
            }
        }

        /// <summary>Whether the annotations were changed here since it was last cleared.</summary>
        public bool Dirty { get; set; }

        public bool Editable
        {
            get { return editable; }
            set { editable = value; }
        }

        /// <summary>Offers loading and saving annotation files.</summary>
        public bool AllowFileCommands { get; set; }

        private void AnnotationsChanged(object sender, EventArgs e)
        {
            if (!filling)
                Fill();
        }

        private void Fill()
        {
            filling = true;
            tree.BeginUpdate();
            tree.Nodes.Clear();
            if (annotations != null)
            {
                foreach (AnnotationCategory category in annotations.Categories)
                {
                    TreeNode categoryNode = tree.Nodes.Add(category.Name);
                    categoryNode.Tag = category;
                    foreach (AnnotationItem item in category.AnnotationItems)
                        categoryNode.Nodes.Add(new TreeNode(item.Text) { Tag = item, Checked = item.IsChecked });
                }
            }
            tree.ExpandAll();
            tree.EndUpdate();
            filling = false;
        }

        private void Changed()
        {
            Dirty = true;
            Fill();
        }

        private void TreeAfterCheck(object sender, TreeViewEventArgs e)
        {
            AnnotationItem item = e.Node.Tag as AnnotationItem;
            if (filling || item == null)
                return;
            filling = true;
            item.IsChecked = e.Node.Checked;
            filling = false;
            Dirty = true;
        }

        private void TreeAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label == null || e.Label.Trim().Length == 0)
            {
                e.CancelEdit = true;
                return;
            }
            filling = true;
            if (e.Node.Tag is AnnotationCategory)
                ((AnnotationCategory)e.Node.Tag).Name = e.Label;
            else if (e.Node.Tag is AnnotationItem)
                ((AnnotationItem)e.Node.Tag).Text = e.Label;
            filling = false;
            Dirty = true;
        }

        private void UpdateMenu()
        {
            bool canEdit = editable && annotations != null;
            TreeNode node = tree.SelectedNode;
            newCategoryItem.Enabled = canEdit;
            newItemItem.Enabled = canEdit && node != null;
            renameItem.Enabled = deleteItem.Enabled = canEdit && node != null;
            IDataObject data = Clipboard.GetDataObject();
            pasteItem.Enabled = canEdit && data != null && data.GetDataPresent("TreeHandle");
            loadItem.Visible = saveItem.Visible = AllowFileCommands;
            loadItem.Enabled = canEdit;
        }

        #region Editing
        private AnnotationCategory CategoryOf(TreeNode node)
        {
            if (node == null)
                return null;
            return (node.Tag as AnnotationCategory) ?? (node.Parent != null ? node.Parent.Tag as AnnotationCategory : null);
        }

        private void NewCategory()
        {
            AnnotationCategory category = new AnnotationCategory("Category " + (annotations.Categories.Count + 1), string.Empty);
            annotations.Categories.Add(category);
            Changed();
        }

        private void NewItem()
        {
            AnnotationCategory category = CategoryOf(tree.SelectedNode);
            if (category == null)
                return;
            category.AnnotationItems.Add(new AnnotationItem("Item " + (category.AnnotationItems.Count + 1), false));
            Changed();
        }

        private void Delete(TreeNode node)
        {
            if (node == null)
                return;
            if (node.Tag is AnnotationCategory)
                annotations.Categories.Remove((AnnotationCategory)node.Tag);
            else
                CategoryOf(node).AnnotationItems.Remove((AnnotationItem)node.Tag);
            Changed();
        }
        #endregion

        #region Copy, drag and paste
        /// <summary>What a node hands on: its category or item; with no node, all the annotations as XML.</summary>
        private DataObject DataFor(TreeNode node)
        {
            DataObject data = new DataObject();
            data.SetData("TreeHandle", true);
            if (node == null)
                data.SetData("Annotations", annotations != null ? annotations.Xml : string.Empty);
            else if (node.Tag is AnnotationCategory)
                data.SetData("AnnotationCategory", ((AnnotationCategory)node.Tag).Clone);
            else
            {
                // An item goes with its category's name and type, so the receiver knows where it belongs.
                data.SetData("AnnotationItem", ((AnnotationItem)node.Tag).Clone);
                data.SetData("AnnotationCategory", CategoryOf(node).CloneShallow);
            }
            return data;
        }

        private void Copy(TreeNode node)
        {
            Clipboard.SetDataObject(DataFor(node), false);
        }

        /// <summary>
        /// A category replaces the one of the same name (or is added); an item is added to the category
        /// of its name (made when missing) unless it is there already; all annotations are merged
        /// category by category.
        /// </summary>
        private void Paste(IDataObject data)
        {
            if (!editable || annotations == null || data == null || !data.GetDataPresent("TreeHandle"))
                return;
            if (data.GetDataPresent("Annotations"))
            {
                Annotations pasted = new Annotations();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml((string)data.GetData("Annotations"));
                pasted.FromXmlDocument(doc);
                foreach (AnnotationCategory category in pasted.Categories)
                    PlaceCategory(category.Clone);
            }
            else
            {
                AnnotationCategory category = data.GetData("AnnotationCategory") as AnnotationCategory;
                AnnotationItem item = data.GetData("AnnotationItem") as AnnotationItem;
                if (item == null && category != null)
                {
                    PlaceCategory(category.Clone);
                }
                else if (item != null)
                {
                    AnnotationCategory target = (category != null ? annotations[category.Name] : null) ?? CategoryOf(tree.SelectedNode);
                    if (target == null)
                    {
                        target = category != null ? category.CloneShallow : new AnnotationCategory("Category 1", string.Empty);
                        annotations.Categories.Add(target);
                    }
                    bool present = false;
                    foreach (AnnotationItem existing in target.AnnotationItems)
                        present |= existing.Text == item.Text;
                    if (!present)
                        target.AnnotationItems.Add(item.Clone);
                }
            }
            Changed();
        }

        private void PlaceCategory(AnnotationCategory category)
        {
            AnnotationCategory existing = annotations[category.Name];
            if (existing != null)
                annotations.Categories.Remove(existing);
            annotations.Categories.Add(category);
        }
        #endregion

        #region Files
        private new void Load()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = Phrase("ANNOTATION_FILES_XML", "Annotation files (*.xml)|*.xml") })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                XmlDocument doc = new XmlDocument();
                doc.Load(dialog.FileName);
                annotations.FromXmlDocument(doc);
                Changed();
            }
        }

        private void Save()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = Phrase("ANNOTATION_FILES_XML", "Annotation files (*.xml)|*.xml") })
            {
                if (annotations != null && dialog.ShowDialog(this) == DialogResult.OK)
                    File.WriteAllText(dialog.FileName, annotations.Xml);
            }
        }
        #endregion
    }
}
