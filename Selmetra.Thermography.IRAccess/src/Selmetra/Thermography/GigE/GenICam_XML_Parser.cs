/*
 * Reads a GenICam-style device description XML and turns selected features into node objects:
 * enumeration, register, command and integer-register nodes that carry display text, visibility
 * and register addresses. GetImportantNodes looks up four fixed features through FindFeature and
 * builds each one with its own method. Those methods copy descriptive children, follow a pValue
 * reference to an integer register, and take its address from a separate base-address feature plus
 * a fixed offset. ParseRoot instead starts from the element named Root and resolves each pFeature
 * reference through GetNode, which dispatches on the tag reported by GetNodeType. Every lookup
 * reads the shared XmlDocument, and ParseRoot stores the root it builds. Most builders catch
 * exceptions and return null or a partly filled node instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Selmetra.Thermography.GigE
{
    /// <summary>
    /// Holds one XmlDocument for its whole lifetime and scans it again from the top on every
    /// lookup, so nothing is cached between calls except the root node.
    /// </summary>
    internal class GenICam_XML_Parser : IDisposable
    {
        /// <summary>
        /// The parsed description read by FindFeature and by every builder; GetImportantNodes
        /// returns null when it is null.
        /// </summary>
        XmlDocument _xml;
        /// <summary>
        /// Set only by ParseRoot after a successful build and stays null otherwise.
        /// </summary>
        INode _rootNode;
        bool _disposed = false;

        /// <summary>
        /// Loads and parses the file immediately, so a missing file or malformed XML throws from
        /// XmlDocument.Load here rather than during a later lookup.
        /// </summary>
        public GenICam_XML_Parser(string xmlPath)
        {
            _xml = new XmlDocument();
            _xml.Load(xmlPath);
        }

        /// <summary>
        /// Keeps the caller's document object itself, so changes later made through the caller's
        /// reference are seen by every lookup.
        /// </summary>
        public GenICam_XML_Parser(XmlDocument xml)
        {
            _xml = xml;
        }

        /// <summary>
        /// Scans only the direct children of the document element for one whose Name attribute is
        /// exactly Root (ordinal, case-sensitive), and builds it as a category whatever its tag is.
        /// The null-conditional Attributes access skips comment and text nodes, whose Attributes is
        /// null. If GetNode returns null, the scan continues with later siblings, so the first Root
        /// that builds wins and false means none did.
        /// </summary>
        public bool ParseRoot()
        {
            foreach (XmlNode node in _xml.DocumentElement.ChildNodes)
            {
                string name = node.Attributes?["Name"]?.InnerText;
                if (name != null && name.Equals("Root"))
                {
                    INode iNode = GetNode(NodeType.Category, "Root", node);
                    if (iNode != null)
                    {
                        _rootNode = iNode;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Null until ParseRoot has returned true.
        /// </summary>
        public INode RootNode { get { return _rootNode; } }

        public INode FindNode(string name)
        {
            return null;
        }

        /// <summary>
        /// Builds a fresh map keyed by the four feature names used in the lookups. When it returns
        /// a dictionary all four keys are present, but a value is null when FindFeature finds no
        /// such feature, because each builder returns null for a null element. Two calls return
        /// independent dictionaries with newly built nodes.
        /// </summary>
        public Dictionary<string, INode> GetImportantNodes()
        {
            Dictionary<string, INode> iNodes = new Dictionary<string, INode>();
            // The dictionary created above is dropped on this path, so callers must handle a null
            // result as well as null values.
            if (_xml == null) return null;
            XmlNode node = FindFeature("FLK_TI_StreamDataSourceSelector");
            iNodes.Add("FLK_TI_StreamDataSourceSelector", GetStreamSelect(node));
            node = FindFeature("FLK_TI_CalibrationInfo");
            iNodes.Add("FLK_TI_CalibrationInfo", GetCalibrationInfo(node));
            node = FindFeature("AcquisitionStart");
            iNodes.Add("AcquisitionStart", GetAcqStart(node));
            node = FindFeature("AcquisitionStop");
            iNodes.Add("AcquisitionStop", GetAcqStop(node));

            return iNodes;
        }

        /// <summary>
        /// Builds an enumeration node from the selector element. It copies display text and
        /// visibility and collects every EnumEntry child with its decimal Value. It then resolves
        /// the pValue reference into an integer register whose address comes from the base-address
        /// feature rather than from the referenced element.
        /// </summary>
        INode GetStreamSelect(XmlNode node)
        {
            if (node == null) return null;
            string name = node.Attributes["Name"]?.InnerText;
            XmlNode pValueNode = null;
            EnumerationNode enumNode = new EnumerationNode(name);
            try
            {
                // The list is created before any parsing, so a caught failure still returns a node
                // with a non-null, possibly partial, list.
                enumNode.EnumList = new List<EnumEntry>();
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    string sNodeName = subNode.Name;
                    switch (sNodeName)
                    {
                        case "ToolTip":
                            enumNode.ToolTip = subNode.InnerText;
                            break;
                        case "Description":
                            enumNode.Description = subNode.InnerText;
                            break;
                        case "DisplayName":
                            enumNode.DisplayName = subNode.InnerText;
                            break;
                        // Unlike StringToVisibility, unrecognized text here leaves Visible at
                        // whatever the node constructor set.
                        case "Visibility":
                            switch (subNode.InnerText)
                            {
                                case "Beginner":
                                    enumNode.Visible = Visibility.Beginner;
                                    break;
                                case "Expert":
                                    enumNode.Visible = Visibility.Expert;
                                    break;
                                case "Guru":
                                    enumNode.Visible = Visibility.Guru;
                                    break;
                                case "Invisible":
                                    enumNode.Visible = Visibility.Invisible;
                                    break;
                            }
                            break;
                        // An entry without a Name attribute is still added, with a null name, and
                        // an entry without a Value child keeps whatever Value EnumEntry starts
                        // with.
                        case "EnumEntry":
                            XmlAttribute att = subNode.Attributes["Name"];
                            EnumEntry enumEntry = new EnumEntry(att == null ? null : att.InnerText);
                            // Only the Value, Description and DisplayName children of each entry
                            // are kept; any other child is ignored.
                            foreach (XmlNode eNode in subNode)
                            {
                                switch (eNode.Name)
                                {
                                    case "Value":
                                        // Decimal only. Hex or empty text throws, and the outer
                                        // catch then returns the node built so far, without this
                                        // entry or any entries after it.
                                        enumEntry.Value = int.Parse(eNode.InnerText);
                                        break;
                                    case "Description":
                                        enumEntry.Description = eNode.InnerText;
                                        break;
                                    case "DisplayName":
                                        enumEntry.DisplayName = eNode.InnerText;
                                        break;
                                }
                            }
                            enumNode.EnumList.Add(enumEntry);
                            break;
                        // Only the element is found here; it is read after all children have been
                        // seen, and if there are several pValue children the last one wins.
                        case "pValue":
                            pValueNode = FindFeature(subNode.InnerText);
                            break;
                        default:
                            break;
                    }
                }
                //get the pValue node
                if (pValueNode != null)
                {
                    // Only Sign, Length, Access and Endianess of the referenced element are read;
                    // any address children it has are ignored.
                    IntRegNode iNode = new IntRegNode(pValueNode.Attributes["Name"]?.InnerText);
                    foreach (XmlNode subNode in pValueNode.ChildNodes)
                    {
                        string sNodeName = subNode.Name;
                        switch (sNodeName)
                        {
                            case "Sign":
                                // Any text other than exactly Signed gives false.
                                iNode.IsSigned = subNode.InnerText.Equals("Signed");
                                break;
                            case "Length":
                                iNode.Length = int.Parse(subNode.InnerText);
                                break;
                            case "Access":
                                iNode.AccessMode = StringToAccess(subNode.InnerText);
                                break;
                            case "Endianess":
                                // Any text other than exactly BigEndian gives false.
                                iNode.IsBigEndian = subNode.InnerText.Equals("BigEndian");
                                break;
                        }
                    }
                    // If this feature is absent, addrNode is null and the loop below throws; the
                    // catch then returns the enumeration without a pValue.
                    XmlNode addrNode = FindFeature("FLK_TI_StreamDataSourcesControl_BaseAddr");

                    foreach (XmlNode subNode in addrNode.ChildNodes)
                    {
                        if (subNode.Name.Equals("Value"))
                        {
                            // Drops a two-character prefix such as 0x, because
                            // NumberStyles.HexNumber does not accept one, and text shorter than
                            // two characters throws. Example: 0x100 becomes 100, which parses as
                            // 256, so the register address is 260.
                            string hex = subNode.InnerText.Substring(2);
                            iNode.Address = int.Parse(hex, System.Globalization.NumberStyles.HexNumber) + 4;
                        }
                    }
                    enumNode.pValue = iNode;
                }
                return enumNode;
            }
            catch (Exception)
            {

            }
            return enumNode;
        }

        /// <summary>
        /// Builds a register node from the element's display text and visibility, then takes its
        /// length and address from a separate feature. There is no try/catch here, so a missing
        /// address feature or an unparsable value throws out through GetImportantNodes.
        /// </summary>
        INode GetCalibrationInfo(XmlNode node)
        {
            if (node?.Attributes == null) return null;
            RegisterNode regNode = new RegisterNode(node.Attributes["Name"]?.InnerText);
            foreach (XmlNode subNode in node.ChildNodes)
            {
                string sNodeName = subNode.Name;
                switch (sNodeName)
                {
                    case "ToolTip":
                        regNode.ToolTip = subNode.InnerText;
                        break;
                    case "Description":
                        regNode.Description = subNode.InnerText;
                        break;
                    case "DisplayName":
                        regNode.DisplayName = subNode.InnerText;
                        break;
                    case "Visibility":
                        switch (subNode.InnerText)
                        {
                            case "Beginner":
                                regNode.Visible = Visibility.Beginner;
                                break;
                            case "Expert":
                                regNode.Visible = Visibility.Expert;
                                break;
                            case "Guru":
                                regNode.Visible = Visibility.Guru;
                                break;
                            case "Invisible":
                                regNode.Visible = Visibility.Invisible;
                                break;
                        }
                        break;
                }
            }

            XmlNode addrNode = FindFeature("FLK_TI_CalibrationInfo_SpanBytes_RegAddr");
            foreach (XmlNode subNode in addrNode.ChildNodes)
            {
                if (subNode.Name.Equals("Value"))
                {
                    // Example: Value 0x20 gives 32, so Length is 32 and Address is 36. The cast to
                    // ushort keeps only the low 16 bits of values above 65535.
                    string hex = subNode.InnerText.Substring(2);
                    int len = int.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                    regNode.Length = (ushort)len;
                    regNode.Address = len + 4;

                }
            }
            return regNode;
        }

        /// <summary>
        /// Builds a command node the same way as the selector: display text, visibility and a
        /// decimal CommandValue, then an integer register from the pValue reference, addressed at
        /// the acquisition-mode base address plus 4.
        /// </summary>
        INode GetAcqStart(XmlNode node)
        {
            if (node?.Attributes == null) return null;
            CommandNode comNode = new CommandNode(node.Attributes["Name"]?.InnerText);
            XmlNode pValueNode = null;
            try
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    string sNodeName = subNode.Name;
                    switch (sNodeName)
                    {
                        case "ToolTip":
                            comNode.ToolTip = subNode.InnerText;
                            break;
                        case "Description":
                            comNode.Description = subNode.InnerText;
                            break;
                        case "DisplayName":
                            comNode.DisplayName = subNode.InnerText;
                            break;
                        case "CommandValue":
                            // A parse failure here is caught below, and the node is returned
                            // without a pValue because the register is only built after this loop.
                            comNode.CommandValue = int.Parse(subNode.InnerText);
                            break;
                        case "Visibility":
                            switch (subNode.InnerText)
                            {
                                case "Beginner":
                                    comNode.Visible = Visibility.Beginner;
                                    break;
                                case "Expert":
                                    comNode.Visible = Visibility.Expert;
                                    break;
                                case "Guru":
                                    comNode.Visible = Visibility.Guru;
                                    break;
                                case "Invisible":
                                    comNode.Visible = Visibility.Invisible;
                                    break;
                            }
                            break;
                        case "pValue":
                            pValueNode = FindFeature(subNode.InnerText);
                            break;
                        default:
                            break;
                    }
                }
                //get the pValue node
                if (pValueNode != null)
                {
                    IntRegNode iNode = new IntRegNode(pValueNode.Attributes["Name"]?.InnerText);
                    foreach (XmlNode subNode in pValueNode.ChildNodes)
                    {
                        string sNodeName = subNode.Name;
                        switch (sNodeName)
                        {
                            case "Sign":
                                iNode.IsSigned = subNode.InnerText.Equals("Signed");
                                break;
                            case "Length":
                                iNode.Length = int.Parse(subNode.InnerText);
                                break;
                            case "Access":
                                iNode.AccessMode = StringToAccess(subNode.InnerText);
                                break;
                            case "Endianess":
                                iNode.IsBigEndian = subNode.InnerText.Equals("BigEndian");
                                break;
                        }
                    }
                    // GetAcqStop reads the same base-address feature but adds 8 instead of 4, so
                    // the start and stop registers lie 4 apart.
                    XmlNode addrNode = FindFeature("FLK_TI_AcquisitionMode_RegAddr");

                    foreach (XmlNode subNode in addrNode.ChildNodes)
                    {
                        if (subNode.Name.Equals("Value"))
                        {
                            string hex = subNode.InnerText.Substring(2);
                            // Example: Value 0x0800 gives 2048, so the start register is at 2052.
                            iNode.Address = int.Parse(hex, System.Globalization.NumberStyles.HexNumber) + 4;
                        }
                    }
                    comNode.pValue = iNode;

                }
                return comNode;
            }
            catch (Exception)
            {

            }
            return comNode;
        }

        /// <summary>
        /// Parses the element exactly as GetAcqStart does; only the register address differs.
        /// </summary>
        INode GetAcqStop(XmlNode node)
        {
            if (node?.Attributes == null) return null;
            CommandNode comNode = new CommandNode(node.Attributes["Name"]?.InnerText);
            XmlNode pValueNode = null;
            try
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    string sNodeName = subNode.Name;
                    switch (sNodeName)
                    {
                        case "ToolTip":
                            comNode.ToolTip = subNode.InnerText;
                            break;
                        case "Description":
                            comNode.Description = subNode.InnerText;
                            break;
                        case "DisplayName":
                            comNode.DisplayName = subNode.InnerText;
                            break;
                        case "CommandValue":
                            comNode.CommandValue = int.Parse(subNode.InnerText);
                            break;
                        case "Visibility":
                            switch (subNode.InnerText)
                            {
                                case "Beginner":
                                    comNode.Visible = Visibility.Beginner;
                                    break;
                                case "Expert":
                                    comNode.Visible = Visibility.Expert;
                                    break;
                                case "Guru":
                                    comNode.Visible = Visibility.Guru;
                                    break;
                                case "Invisible":
                                    comNode.Visible = Visibility.Invisible;
                                    break;
                            }
                            break;
                        case "pValue":
                            pValueNode = FindFeature(subNode.InnerText);
                            break;
                        default:
                            break;
                    }
                }
                //get the pValue node
                if (pValueNode != null)
                {
                    IntRegNode iNode = new IntRegNode(pValueNode.Attributes["Name"]?.InnerText);
                    foreach (XmlNode subNode in pValueNode.ChildNodes)
                    {
                        string sNodeName = subNode.Name;
                        switch (sNodeName)
                        {
                            case "Sign":
                                iNode.IsSigned = subNode.InnerText.Equals("Signed");
                                break;
                            case "Length":
                                iNode.Length = int.Parse(subNode.InnerText);
                                break;
                            case "Access":
                                iNode.AccessMode = StringToAccess(subNode.InnerText);
                                break;
                            case "Endianess":
                                iNode.IsBigEndian = subNode.InnerText.Equals("BigEndian");
                                break;
                        }
                    }
                    XmlNode addrNode = FindFeature("FLK_TI_AcquisitionMode_RegAddr");

                    foreach (XmlNode subNode in addrNode.ChildNodes)
                    {
                        if (subNode.Name.Equals("Value"))
                        {
                            string hex = subNode.InnerText.Substring(2);
                            // Example: with the same 0x0800 base, 2048 + 4 + 4 gives 2056, which
                            // is 4 past the start register.
                            iNode.Address = int.Parse(hex, System.Globalization.NumberStyles.HexNumber) + 4 + 4;
                        }
                    }
                    comNode.pValue = iNode;

                }
                return comNode;
            }
            catch (Exception)
            {

            }
            return comNode;
        }

        /// <summary>
        /// Dispatches on the node type to the matching builder and passes the name and element
        /// through unchanged. Unknown, and any value not listed, gives null, so callers must accept
        /// null.
        /// </summary>
        INode GetNode(NodeType nt, string name, XmlNode node)
        {
            switch (nt)
            {
                case NodeType.Unknown:
                    break;
                case NodeType.Boolean:
                    return GetBooleanNode(name, node);
                case NodeType.Category:
                    return GetCategoryNode(name, node);
                case NodeType.Command:
                    return GetCommandNode(name, node);
                case NodeType.Converter:
                    return GetConverterNode(name, node);
                case NodeType.Enumeration:
                    return GetEnumerationNode(name, node);
                case NodeType.FloatReg:
                    return GetFloatRegNode(name, node);
                case NodeType.Formula:
                    return GetFormulaNode(name, node);
                case NodeType.Integer:
                    return GetIntegerNode(name, node);
                case NodeType.IntReg:
                    return GetIntRegNode(name, node);
                case NodeType.IntSwissKnife:
                    return GetIntSwissKnifeNode(name, node);
                case NodeType.MaskedIntReg:
                    return GetMaskedIntRegNode(name, node);
                case NodeType.Register:
                    return GetRegisterNode(name, node);
                case NodeType.StringReg:
                    return GetStringRegNode(name, node);
                case NodeType.SwissKnife:
                    return GetSwissKnifeNode(name, node);
                default:
                    break;
            }
            return null;
        }

        BooleanNode GetBooleanNode(string name, XmlNode node)
        {
            return null;
        }

        /// <summary>
        /// Resolves each pFeature child by name through FindFeature and builds it with GetNode. The
        /// category's list therefore keeps document order and one entry per reference, with null
        /// entries where a child can't be built. Other child elements only feed AddBaseAttributes.
        /// </summary>
        CategoryNode GetCategoryNode(string name, XmlNode node)
        {
            List<INode> nodes = new List<INode>();
            try
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    if (subNode.Name.Equals("pFeature"))
                    {
                        string featName = subNode.InnerText;
                        XmlNode feature = FindFeature(featName);
                        // This runs before the null check below, so a pFeature naming no element
                        // throws here. The catch then makes the whole category null, and ParseRoot
                        // in turn moves on or returns false.
                        NodeType nt = GetNodeType(feature);
                        // The empty-name branch is only reached for an element without a Name
                        // attribute, since a null feature has already thrown above.
                        if (feature != null && feature.Attributes["Name"]?.InnerText != null)
                        {
                            nodes.Add(GetNode(nt, feature.Attributes["Name"].InnerText, feature));
                        }
                        else
                        {
                            nodes.Add(GetNode(nt, "", feature));
                        }
                    }
                }
                // Built through an INode variable so AddBaseAttributes can take it by ref. The
                // cast back with as cannot fail, because the object is a CategoryNode.
                INode iNode = new CategoryNode(name, nodes);
                AddBaseAttributes(node, ref iNode);
                return iNode as CategoryNode;
            }
            catch (Exception)
            {

            }
            return null;
        }

        CommandNode GetCommandNode(string name, XmlNode node)
        {
            return null;
        }

        ConverterNode GetConverterNode(string name, XmlNode node)
        {
            return null;
        }

        EnumerationNode GetEnumerationNode(string name, XmlNode node)
        {
            return null;
        }

        FloatRegNode GetFloatRegNode(string name, XmlNode node)
        {
            return null;
        }

        FormulaNode GetFormulaNode(string name, XmlNode node)
        {
            return null;
        }

        IntegerNode GetIntegerNode(string name, XmlNode node)
        {
            return null;
        }

        IntRegNode GetIntRegNode(string name, XmlNode node)
        {
            return null;
        }

        IntSwissKnifeNode GetIntSwissKnifeNode(string name, XmlNode node)
        {
            return null;
        }

        MaskedIntRegNode GetMaskedIntRegNode(string name, XmlNode node)
        {
            return null;
        }

        RegisterNode GetRegisterNode(string name, XmlNode node)
        {
            return null;
        }

        /// <summary>
        /// Returns a string register only if Address, Length and Access children were all seen, and
        /// null if any is missing. Address is read as bare hex with no prefix, so 1A0 gives 416,
        /// while text carrying 0x throws and the catch returns null. Length is decimal, and a
        /// repeated child overwrites the earlier one.
        /// </summary>
        StringRegNode GetStringRegNode(string name, XmlNode node)
        {
            uint address = 0;
            uint length = 0;
            Access access = Access.RO;
            bool haveAccess = false;
            bool haveAddress = false;
            bool haveLength = false;
            try
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    string sNodeName = subNode.Name;
                    switch (sNodeName)
                    {
                        case "Address":
                            address = uint.Parse(subNode.InnerText, System.Globalization.NumberStyles.HexNumber);
                            haveAddress = true;
                            break;
                        case "Length":
                            length = uint.Parse(subNode.InnerText);
                            haveLength = true;
                            break;
                        case "Access":
                            access = StringToAccess(subNode.InnerText);
                            haveAccess = true;
                            break;
                    }
                }
                if (haveAddress && haveAccess && haveLength)
                {
                    INode iNode = new StringRegNode(name, address, length, access);
                    AddBaseAttributes(node, ref iNode);
                    return iNode as StringRegNode;
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        SwissKnifeNode GetSwissKnifeNode(string name, XmlNode node)
        {
            return null;
        }

        /// <summary>
        /// Maps the element's tag name, not its Name attribute, to a node type. A tag not listed
        /// gives Unknown, which GetNode turns into null, and a null node throws.
        /// </summary>
        NodeType GetNodeType(XmlNode node)
        {
            switch (node.Name)
            {
                case "Boolean":
                    return NodeType.Boolean;
                case "Category":
                    return NodeType.Category;
                case "Command":
                    return NodeType.Command;
                case "Converter":
                    return NodeType.Converter;
                case "Enumeration":
                    return NodeType.Enumeration;
                case "FloatReg":
                    return NodeType.FloatReg;
                case "Formula":
                    return NodeType.Formula;
                case "Integer":
                    return NodeType.Integer;
                case "IntReg":
                    return NodeType.IntReg;
                case "IntSwissKnife":
                    return NodeType.IntSwissKnife;
                case "MaskedIntReg":
                    return NodeType.MaskedIntReg;
                case "Register":
                    return NodeType.Register;
                case "StringReg":
                    return NodeType.StringReg;
                case "SwissKnife":
                    return NodeType.SwissKnife;
                default:
                    break;
            }
            return NodeType.Unknown;
        }

        /// <summary>
        /// Searches only the direct children of the document element and, inside each Group
        /// element, its direct children; deeper nesting is not searched. For each top-level node it
        /// checks the group's children first, then the group itself, then the node's own name. The
        /// first match in document order wins, so duplicate names resolve to the earliest one.
        /// Comparison is exact and case-sensitive, and the result is null when nothing matches.
        /// </summary>
        XmlNode FindFeature(string featureName)
        {
            foreach (XmlNode node in _xml.DocumentElement.ChildNodes)
            {
                if (node.Name.Equals("Group"))
                {
                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        string name = subNode.Attributes?["Name"]?.InnerText;
                        if (name != null && name.Equals(featureName))
                        {
                            return subNode;
                        }
                    }
                    string group = node.Attributes["Name"]?.InnerText;
                    if (group != null && group.Equals(featureName))
                    {
                        return node;
                    }
                }
                string subName = node.Attributes?["Name"]?.InnerText;
                if (subName != null && subName.Equals(featureName))
                {
                    return node;
                }
            }
            return null;
        }

        XmlNode Find2(string name)
        {
            if (_xml == null) return null;
            XmlNode node = _xml.FirstChild;
            while (node != null)
            {
                if (node?.Attributes != null)
                {
                    string att = node.Attributes["Name"]?.InnerText;
                    if (att != null && att.Equals(name)) return node;
                    node = node.NextSibling;
                }
                else return null;

            }
            return null;
        }

        /// <summary>
        /// Copies the common descriptive children onto the node as raw text, except Visibility,
        /// which is mapped through StringToVisibility. Children not listed are ignored, and a
        /// repeated child overwrites the earlier value. The ref parameter is never reassigned, so
        /// callers get back the same object.
        /// </summary>
        void AddBaseAttributes(XmlNode node, ref INode iNode)
        {
            foreach (XmlNode subNode in node.ChildNodes)
            {
                string sNodeName = subNode.Name;
                switch (sNodeName)
                {
                    case "ExposeStatic":
                        iNode.ExposeStatic = subNode.InnerText;
                        break;
                    case "Extension":
                        iNode.Extension = subNode.InnerText;
                        break;
                    case "ToolTip":
                        iNode.ToolTip = subNode.InnerText;
                        break;
                    case "Description":
                        iNode.Description = subNode.InnerText;
                        break;
                    case "DisplayName":
                        iNode.DisplayName = subNode.InnerText;
                        break;
                    case "EventID":
                        iNode.EventID = subNode.InnerText;
                        break;
                    case "IsDepricated":
                        iNode.IsDepricated = subNode.InnerText;
                        break;
                    case "Streamable":
                        iNode.Streamable = subNode.InnerText;
                        break;
                    case "Visibility":
                        iNode.Visible = StringToVisibility(subNode.InnerText);
                        break;
                }
            }
        }

        /// <summary>
        /// Unrecognized or null text maps to Invisible, so a misspelled level hides the node rather
        /// than causing a failure.
        /// </summary>
        Visibility StringToVisibility(string vis)
        {
            switch (vis)
            {
                case "Beginner":
                    return Visibility.Beginner;
                case "Expert":
                    return Visibility.Expert;
                case "Guru":
                    return Visibility.Guru;
                case "Invisible":
                    return Visibility.Invisible;
                default:
                    break;
            }
            return Visibility.Invisible;
        }

        /// <summary>
        /// Only RW, RO and WO are recognized; anything else, including null, gives RO.
        /// </summary>
        Access StringToAccess(string ac)
        {
            switch (ac)
            {
                case "RW":
                    return Access.RW;
                case "RO":
                    return Access.RO;
                case "WO":
                    return Access.WO;
            }
            return Access.RO;
        }

        public void Dispose()
        {
            if (_disposed) return;
        }

        /// <summary>
        /// Close only calls Dispose, so both calls have the same effect.
        /// </summary>
        public void Close()
        {
            Dispose();
        }
    }
}
