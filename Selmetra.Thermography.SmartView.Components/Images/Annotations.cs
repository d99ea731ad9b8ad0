using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>An image that carries text annotations (categories of items).</summary>
    public interface IAnnotationsContainer
    {
        Annotations Annotations { get; }
    }

    /// <summary>One annotation text; checked items are the ones chosen for the image.</summary>
    [Serializable]
    public class AnnotationItem
    {
        private string text;
        private bool isChecked;

        [field: NonSerialized]
        internal event EventHandler Changed;

        public AnnotationItem()
            : this(string.Empty, false)
        {
        }

        public AnnotationItem(string text, bool isChecked)
        {
            this.text = text ?? string.Empty;
            this.isChecked = isChecked;
        }

        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value ?? string.Empty;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public AnnotationItem Clone
        {
            get { return new AnnotationItem(text, isChecked); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>A list that tells its owner when it changes.</summary>
    [Serializable]
    public class NotifyingCollection<T> : Collection<T>
    {
        [field: NonSerialized]
        internal event EventHandler ItemAdded;
        [field: NonSerialized]
        internal event EventHandler ItemRemoved;

        public T Item(int index)
        {
            return this[index];
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            ItemAdded?.Invoke(item, EventArgs.Empty);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            ItemRemoved?.Invoke(old, EventArgs.Empty);
            ItemAdded?.Invoke(item, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            T old = this[index];
            base.RemoveItem(index);
            ItemRemoved?.Invoke(old, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            T[] old = new T[Count];
            CopyTo(old, 0);
            base.ClearItems();
            foreach (T item in old)
                ItemRemoved?.Invoke(item, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A named group of annotation items. CategoryType "many" lets several items be checked at once;
    /// any other type allows one.
    /// </summary>
    [Serializable]
    public class AnnotationCategory
    {
        private string name = string.Empty;
        private string categoryType = string.Empty;
        private readonly NotifyingCollection<AnnotationItem> annotationItems = new NotifyingCollection<AnnotationItem>();

        [field: NonSerialized]
        internal event EventHandler Changed;

        public AnnotationCategory()
        {
            annotationItems.ItemAdded += Item_Added;
            annotationItems.ItemRemoved += Item_Removed;
        }

        public AnnotationCategory(string name, string categoryType)
            : this()
        {
            this.name = name ?? string.Empty;
            this.categoryType = categoryType ?? string.Empty;
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value ?? string.Empty;
                    RaiseChanged();
                }
            }
        }

        public string CategoryType
        {
            get { return categoryType; }
            set
            {
                if (categoryType != value)
                {
                    categoryType = value ?? string.Empty;
                    RaiseChanged();
                }
            }
        }

        public NotifyingCollection<AnnotationItem> AnnotationItems
        {
            get { return annotationItems; }
        }

        /// <summary>A copy with copies of the items.</summary>
        public AnnotationCategory Clone
        {
            get
            {
                AnnotationCategory copy = CloneShallow;
                foreach (AnnotationItem item in annotationItems)
                    copy.annotationItems.Add(item.Clone);
                return copy;
            }
        }

        /// <summary>A copy of the name and type, without items.</summary>
        public AnnotationCategory CloneShallow
        {
            get { return new AnnotationCategory(name, categoryType); }
        }

        /// <summary>Reads an "anncat" element: name and type attributes, one "it" element per item.</summary>
        public void FromXmlNode(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
                return;
            name = element.GetAttribute("name");
            categoryType = element.GetAttribute("type");
            annotationItems.Clear();
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement it = child as XmlElement;
                if (it != null && it.Name == "it")
                    annotationItems.Add(new AnnotationItem(it.InnerText, string.Equals(it.GetAttribute("checked"), "true", StringComparison.OrdinalIgnoreCase)));
            }
            RaiseChanged();
        }

        internal XmlElement ToXmlElement(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("anncat");
            element.SetAttribute("name", name);
            element.SetAttribute("type", categoryType);
            foreach (AnnotationItem item in annotationItems)
            {
                XmlElement it = doc.CreateElement("it");
                it.InnerText = item.Text;
                it.SetAttribute("checked", item.IsChecked ? "true" : "false");
                element.AppendChild(it);
            }
            return element;
        }

        private void Item_Added(object sender, EventArgs e)
        {
            ((AnnotationItem)sender).Changed += Item_Changed;
            RaiseChanged();
        }

        private void Item_Removed(object sender, EventArgs e)
        {
            ((AnnotationItem)sender).Changed -= Item_Changed;
            RaiseChanged();
        }

        private void Item_Changed(object sender, EventArgs e)
        {
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// The annotations of an image: categories of items, read from and written to the annotation XML
    /// &lt;annotations&gt;&lt;anncat name=".." type=".."&gt;&lt;it checked="true"&gt;text&lt;/it&gt;...
    /// The events tell the image to store the annotations again.
    /// </summary>
    public class Annotations
    {
        private readonly NotifyingCollection<AnnotationCategory> categories = new NotifyingCollection<AnnotationCategory>();
        private bool loading;

        public event EventHandler CategoryAdded;
        public event EventHandler CategoryChanged;
        public event EventHandler CategoryRemoved;

        public Annotations()
        {
            categories.ItemAdded += Category_Added;
            categories.ItemRemoved += Category_Removed;
        }

        public NotifyingCollection<AnnotationCategory> Categories
        {
            get { return categories; }
        }

        /// <summary>The first category of that name, or null.</summary>
        public AnnotationCategory this[string name]
        {
            get
            {
                foreach (AnnotationCategory category in categories)
                {
                    if (category.Name == name)
                        return category;
                }
                return null;
            }
        }

        /// <summary>Whether the stored text was in the old syntax (converted when read).</summary>
        public bool IsOldSyntaxXml { get; set; }

        /// <summary>The annotations as XML; setting it replaces all categories (old syntax is converted).</summary>
        public string Xml
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("annotations");
                doc.AppendChild(root);
                foreach (AnnotationCategory category in categories)
                    root.AppendChild(category.ToXmlElement(doc));
                return doc.OuterXml;
            }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!string.IsNullOrEmpty(value))
                    doc.LoadXml(value);
                FromXmlDocument(doc);
            }
        }

        /// <summary>Replaces all categories with those of the document.</summary>
        public void FromXmlDocument(XmlDocument doc)
        {
            if (doc.DocumentElement != null && AnnotationUtils.IsOldSchoolFlexCamType(doc))
            {
                XmlDocument converted = new XmlDocument();
                converted.LoadXml(AnnotationUtils.ConvertOldAnnotationSyntaxToNew(doc.OuterXml));
                doc = converted;
            }
            loading = true;
            try
            {
                categories.Clear();
                if (doc.DocumentElement != null)
                {
                    foreach (XmlNode node in doc.SelectNodes("/annotations/anncat"))
                    {
                        AnnotationCategory category = new AnnotationCategory();
                        category.FromXmlNode(node);
                        categories.Add(category);
                    }
                }
            }
            finally
            {
                loading = false;
            }
            CategoryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Category_Added(object sender, EventArgs e)
        {
            ((AnnotationCategory)sender).Changed += Category_Changed;
            if (!loading)
                CategoryAdded?.Invoke(sender, EventArgs.Empty);
        }

        private void Category_Removed(object sender, EventArgs e)
        {
            ((AnnotationCategory)sender).Changed -= Category_Changed;
            if (!loading)
                CategoryRemoved?.Invoke(sender, EventArgs.Empty);
        }

        private void Category_Changed(object sender, EventArgs e)
        {
            if (!loading)
                CategoryChanged?.Invoke(sender, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The two annotation XML syntaxes: the old one keeps a category's name and type as child
    /// elements (&lt;anncat&gt;&lt;name/&gt;&lt;select/&gt;&lt;it/&gt;...), the new one as attributes
    /// (&lt;anncat name=".." type=".."&gt;&lt;it/&gt;...).
    /// </summary>
    public static class AnnotationUtils
    {
        public static bool IsOldSchoolFlexCamType(XmlDocument doc)
        {
            XmlNodeList names = doc.SelectNodes("/annotations/anncat/name");
            XmlNodeList selects = doc.SelectNodes("/annotations/anncat/select");
            return (names != null && names.Count > 0) || (selects != null && selects.Count > 0);
        }

        public static string ConvertOldAnnotationSyntaxToNew(string xml)
        {
            XmlDocument source = Load(xml);
            XmlDocument result = new XmlDocument();
            XmlElement root = result.CreateElement("annotations");
            result.AppendChild(root);
            foreach (XmlNode node in source.SelectNodes("/annotations/anncat"))
            {
                XmlNode name = node.SelectSingleNode("name");
                XmlNode select = node.SelectSingleNode("select");
                XmlElement category = result.CreateElement("anncat");
                category.SetAttribute("name", name != null ? name.InnerText : string.Empty);
                category.SetAttribute("type", select != null ? select.InnerText : string.Empty);
                foreach (XmlNode it in node.SelectNodes("it"))
                    category.AppendChild(CopyItem(result, it));
                root.AppendChild(category);
            }
            return result.OuterXml;
        }

        public static string ConvertNewAnnotationSyntaxToOld(string xml)
        {
            XmlDocument source = Load(xml);
            XmlDocument result = new XmlDocument();
            XmlElement root = result.CreateElement("annotations");
            result.AppendChild(root);
            foreach (XmlNode node in source.SelectNodes("/annotations/anncat"))
            {
                XmlElement element = (XmlElement)node;
                XmlElement category = result.CreateElement("anncat");
                XmlElement name = result.CreateElement("name");
                name.InnerText = element.GetAttribute("name");
                category.AppendChild(name);
                XmlElement select = result.CreateElement("select");
                select.InnerText = element.GetAttribute("type");
                category.AppendChild(select);
                foreach (XmlNode it in node.SelectNodes("it"))
                    category.AppendChild(CopyItem(result, it));
                root.AppendChild(category);
            }
            return result.OuterXml;
        }

        private static XmlDocument Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>An item keeps its text and its checked attribute (when it has one).</summary>
        private static XmlElement CopyItem(XmlDocument doc, XmlNode it)
        {
            XmlElement copy = doc.CreateElement("it");
            copy.InnerText = it.InnerText;
            XmlAttribute isChecked = it.Attributes != null ? it.Attributes["checked"] : null;
            if (isChecked != null)
                copy.SetAttribute("checked", isChecked.Value);
            return copy;
        }
    }
}
