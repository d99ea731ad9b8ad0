using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>An image attached to another one for reference (a photo note or a second thermogram).</summary>
    public interface IReferenceImage
    {
        /// <summary>The attached image.</summary>
        IsiImage IsiImage { get; }

        /// <summary>The name shown for it.</summary>
        string Label { get; set; }

        event EventHandler ReferenceImageChanged;
    }

    /// <summary>Kind of picture a reference image holds.</summary>
    public enum IReferenceImageType
    {
        VLImage = 0,
        IRImage = 1
    }

    /// <summary>A plain picture as an IsiImage (the picture of a reference image).</summary>
    public class BitmapImage : IsiImage
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Image image)
        {
            MainImage = image;
        }

        public override IsiImage NewTypeOfThis()
        {
            return new BitmapImage();
        }
    }

    /// <summary>
    /// What the reference images have in common: the label, the change event and the XML an image
    /// stores them in. Each kind writes an element with a "kind" attribute and reads back only its
    /// own kind.
    /// </summary>
    public abstract class ReferenceImageBase : IReferenceImage, IDisposable
    {
        protected const string KindAttribute = "kind";
        protected const string LabelAttribute = "label";
        private string label;

        public event EventHandler ReferenceImageChanged;

        public abstract IsiImage IsiImage { get; }

        public string Label
        {
            get { return label; }
            set
            {
                if (label != value)
                {
                    label = value;
                    OnReferenceImageChanged();
                }
            }
        }

        protected void OnReferenceImageChanged()
        {
            ReferenceImageChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Writes the reference into element (attributes and text).</summary>
        public virtual void Serialize(XmlElement element)
        {
            if (label != null)
                element.SetAttribute(LabelAttribute, label);
        }

        /// <summary>Reads the reference back from a node that Serialize wrote.</summary>
        public virtual void Deserialize(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element != null && element.HasAttribute(LabelAttribute))
                label = element.GetAttribute(LabelAttribute);
        }

        protected static bool IsKind(XmlNode node, string kind)
        {
            XmlElement element = node as XmlElement;
            return element != null && element.GetAttribute(KindAttribute) == kind;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The XML of three lists of reference images: a root element with one element per image,
        /// named nodeNames[1] for infrared, nodeNames[2] for visible and nodeNames[0] for others.
        /// Images that are not ReferenceImageBase are left out.
        /// </summary>
        public static string GetReferenceImagesXml(string rootNodeName, string[] nodeNames, List<IReferenceImage> infrared, List<IReferenceImage> visible, List<IReferenceImage> other)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(rootNodeName);
            doc.AppendChild(root);
            Append(doc, root, nodeNames[1], infrared);
            Append(doc, root, nodeNames[2], visible);
            Append(doc, root, nodeNames[0], other);
            return doc.OuterXml;
        }

        private static void Append(XmlDocument doc, XmlElement root, string nodeName, List<IReferenceImage> images)
        {
            if (images == null)
                return;
            foreach (IReferenceImage image in images)
            {
                ReferenceImageBase reference = image as ReferenceImageBase;
                if (reference == null)
                    continue;
                XmlElement element = doc.CreateElement(nodeName);
                reference.Serialize(element);
                root.AppendChild(element);
            }
        }
    }

    /// <summary>A reference to an image file, opened through ImageLoader (and released through it).</summary>
    public class ReferenceImageFromFile : ReferenceImageBase
    {
        private const string Kind = "file";
        private const string FileAttribute = "file";
        private string fileName;
        private IsiImage image;

        public ReferenceImageFromFile(string fileName)
        {
            this.fileName = fileName ?? string.Empty;
        }

        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>The file's image, opened on first use; null when it cannot be opened.</summary>
        public override IsiImage IsiImage
        {
            get
            {
                if (image == null && !string.IsNullOrEmpty(fileName))
                    image = ImageLoader.LoadImage(fileName);
                return image;
            }
        }

        /// <summary>Lets go of the opened image (if it was opened).</summary>
        internal void Release()
        {
            if (image != null)
            {
                ImageLoader.UnloadImage(image);
                image = null;
            }
        }

        public override void Dispose()
        {
            Release();
        }

        public static bool CanDeserialize(XmlNode node)
        {
            return IsKind(node, Kind);
        }

        public override void Serialize(XmlElement element)
        {
            element.SetAttribute(KindAttribute, Kind);
            element.SetAttribute(FileAttribute, fileName);
            base.Serialize(element);
        }

        public override void Deserialize(XmlNode node)
        {
            base.Deserialize(node);
            XmlElement element = (XmlElement)node;
            fileName = element.GetAttribute(FileAttribute);
            image = null;
        }
    }

    /// <summary>The visible-light picture of a fused image, as its first visible reference image.</summary>
    public class ReferenceImageFromFusion : ReferenceImageBase
    {
        private const string Kind = "fusion";
        private readonly IFusion fusion;
        private BitmapImage image;

        public ReferenceImageFromFusion(IFusion fusion)
        {
            this.fusion = fusion;
            Label = LanguageLookup.GetString(LanguageLookup.VISIBLE_LIGHT_REFERENCE_IMAGE);
        }

        public override IsiImage IsiImage
        {
            get
            {
                if (image == null && fusion != null)
                    image = new BitmapImage(fusion.GetVisibleLightImage(new Size(-1, -1), CropSize.Full, 0));
                return image;
            }
        }

        public static bool CanDeserialize(XmlNode node)
        {
            return IsKind(node, Kind);
        }

        public override void Serialize(XmlElement element)
        {
            element.SetAttribute(KindAttribute, Kind);
            base.Serialize(element);
        }

        public override void Dispose()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
        }
    }

    /// <summary>
    /// A picture held by the image itself: one of the file's reference pictures (by index), or a
    /// picture handed over. Its element's text is "0" for infrared, "1" for visible light.
    /// </summary>
    public class ReferenceImageFromImage : ReferenceImageBase
    {
        private const string Kind = "image";
        private const string IndexAttribute = "index";
        private readonly int index = -1;
        private readonly bool isIR;
        private readonly BitmapImage image;

        public ReferenceImageFromImage(Image picture, int index, bool isIR)
        {
            this.index = index;
            this.isIR = isIR;
            image = new BitmapImage(picture);
            Label = "Reference_" + index.ToString(CultureInfo.InvariantCulture);
        }

        public ReferenceImageFromImage(Image picture, IReferenceImageType type, bool isIR)
        {
            this.isIR = isIR;
            image = new BitmapImage(picture);
        }

        /// <summary>Reads the reference back and takes the picture from the image's reference list 0.</summary>
        public ReferenceImageFromImage(IRImageCommonAttributes source, XmlNode node, bool isIR)
        {
            this.isIR = isIR;
            Deserialize(node);
            XmlElement element = node as XmlElement;
            int stored;
            if (element != null && int.TryParse(element.GetAttribute(IndexAttribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out stored))
                index = stored;
            Image picture = null;
            if (source != null && source.ReferenceImagesList != null && index >= 0 && index < source.ReferenceImagesList.GetReferenceImageCount(0))
            {
                ReferenceImage reference = source.ReferenceImagesList.GetReferenceImageByIndex(0, index);
                if (reference != null)
                    picture = reference.GetImage();
            }
            image = new BitmapImage(picture);
        }

        public bool IsIR
        {
            get { return isIR; }
        }

        public override IsiImage IsiImage
        {
            get { return image; }
        }

        public static bool CanDeserialize(XmlNode node)
        {
            return IsKind(node, Kind);
        }

        public override void Serialize(XmlElement element)
        {
            element.SetAttribute(KindAttribute, Kind);
            element.SetAttribute(IndexAttribute, index.ToString(CultureInfo.InvariantCulture));
            base.Serialize(element);
            element.InnerText = isIR ? "0" : "1";
        }

        public override void Dispose()
        {
            image.Dispose();
        }
    }
}
