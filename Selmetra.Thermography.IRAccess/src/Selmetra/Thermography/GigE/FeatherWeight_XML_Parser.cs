/*
 * A lightweight in-memory model of a device's feature description, built as plain node objects.
 * Every node derives from INode, which holds the name, type and visibility plus a set of optional
 * string attributes. Each subclass constructor fixes its own NodeType through the base
 * constructor, so the type tag always matches the class. CategoryNode groups child nodes into a
 * tree, EnumerationNode holds its EnumEntry list, and CommandNode and EnumerationNode point
 * through pValue at the IntRegNode that holds their register value.
 */
namespace Selmetra.Thermography.GigE
{
    using System;
    using System.Collections.Generic;

    public class INode
    {
        /// <summary>
        /// The optional attributes start as empty strings rather than null, so callers can read
        /// them without null checks even when the description never set them.
        /// </summary>
        public string ExposeStatic = "";
        public string Extension = "";
        public string Name;
        public NodeType Type;
        public Visibility Visible;

        public string ToolTip = "";
        public string Description = "";
        public string DisplayName = "";
        public string EventID = "";
        public string IsDepricated = "";
        public string Streamable = "";

        /// <summary>
        /// When called with no arguments, a node gets a placeholder name, NodeType.Unknown and
        /// Visibility.Invisible. Every subclass here passes its own type, and most of them leave
        /// visibility at Invisible.
        /// </summary>
        public INode(string name = "BLANK__BLANK", NodeType type = NodeType.Unknown, Visibility vis = Visibility.Invisible)
        {
            this.Name = name;
            this.Type = type;
            this.Visible = vis;
        }

        /// <summary>
        /// The base implementation ignores the value and always returns null.
        /// </summary>
        public virtual string Write(byte[] value) => null;
    }

    public partial class BooleanNode : INode, IBooleanNode
    {
        public BooleanNode(string name) : base(name, NodeType.Boolean) { }
    }

    public class CategoryNode : INode, ICategoryNode
    {
        public List<INode> ChildNodes;

        /// <summary>
        /// Categories are the only nodes here that default to Beginner visibility. The list is
        /// stored as passed, without a copy, so later edits to it show through GetFeatures; passing
        /// null makes GetFeatures return null.
        /// </summary>
        public CategoryNode(string name, List<INode> nodeList) : base(name, NodeType.Category, Visibility.Beginner)
        {
            this.ChildNodes = nodeList;
        }

        #region Implementation of ICategoryNode

        public List<INode> GetFeatures()
        {
            return this.ChildNodes;
        }

        #endregion
    }

    public partial class CommandNode : INode, ICommandNode
    {
        /// <summary>
        /// The register that backs this command, together with the value written for it; both stay
        /// unset until the caller assigns them.
        /// </summary>
        public IntRegNode pValue;
        public int CommandValue;

        public CommandNode(string name) : base(name, NodeType.Command) { }
    }

    public class ConverterNode : INode, IConverterNode
    {
        public ConverterNode(string name) : base(name, NodeType.Converter) { }
    }

    public partial class EnumerationNode : INode, IEnumerationNode
    {
        /// <summary>
        /// Null until the caller assigns a list, so GetEntries can return null.
        /// </summary>
        public List<EnumEntry> EnumList;
        public IntRegNode pValue;

        public EnumerationNode(string name) : base(name, NodeType.Enumeration) { }

        #region Implementation of IEnumerationNode

        public List<EnumEntry> GetEntries()
        {
            return this.EnumList;
        }

        #endregion
    }

    public class EnumEntry : INode, IEnumEntry
    {
        public int Value;
        public StructEntry Struct;

        public EnumEntry(string name) : base(name, NodeType.EnumEntry) { }
    }

    public class StructEntry
    {
        public StructEntry() { }
    }

    public class StructRegNode : INode, IStructRegNode
    {
        public StructRegNode(string name) : base(name, NodeType.StructReg) { }
    }

    public partial class FloatRegNode : INode, IFloatRegNode
    {
        public FloatRegNode(string name) : base(name, NodeType.FloatReg) { }
    }

    public class FormulaNode : INode, IFormulaNode
    {
        public FormulaNode(string name) : base(name, NodeType.Formula) { }
    }

    public partial class IntegerNode : INode, IIntegerNode
    {
        public IntegerNode(string name) : base(name, NodeType.Integer) { }
    }

    public partial class IntRegNode : INode, IIntRegNode
    {
        /// <summary>
        /// Signed int fields, unlike StringRegNode, which uses uint for the same two values.
        /// </summary>
        public int Address;
        public int Length;

        public Access AccessMode;
        public bool IsSigned;
        public bool IsBigEndian;

        public IntRegNode(string name) : base(name, NodeType.IntReg) { }
    }

    public class IntSwissKnifeNode : INode, IIntSwissKnifeNode
    {
        public IntSwissKnifeNode(string name) : base(name, NodeType.IntSwissKnife) { }
    }

    public class MaskedIntRegNode : INode, IMaskedIntRegNode
    {
        public MaskedIntRegNode(string name) : base(name, NodeType.MaskedIntReg) { }
    }

    public partial class RegisterNode : INode, IRegisterNode
    {
        public int Address;
        public ushort Length;
        public Access AccessMode;

        public string Port;
        public bool Cachable;
        public uint PollingTime;

        /// <summary>
        /// The full constructor for a register whose address, access mode and length are already
        /// known.
        /// </summary>
        public RegisterNode(string name, int address, Access aMode, ushort length) : base(name, NodeType.Register)
        {
            this.Address = address;
            this.AccessMode = aMode;
            this.Length = length;
        }

        /// <summary>
        /// The short form leaves Address and Length at 0 and AccessMode at its default value.
        /// </summary>
        public RegisterNode(string name) : base(name, NodeType.Register) { }
    }

    public partial class StringRegNode : INode, IStringRegNode
    {
        public uint Address;
        public uint Length;
        public Access AccessMode;

        public StringRegNode(string name, uint address, uint length, Access accessMode) : base(name, NodeType.StringReg)
        {
            Address = address;
            Length = length;
            AccessMode = accessMode;
        }
    }


    public class SwissKnifeNode : INode, ISwissKnifeNode
    {
        public SwissKnifeNode(string name) : base(name, NodeType.SwissKnife) { }
    }


    public partial class Port : IPort
    {
        /// <summary>
        /// Port does not derive from INode and carries no name or type.
        /// </summary>
        public Port() { }
    }
}
