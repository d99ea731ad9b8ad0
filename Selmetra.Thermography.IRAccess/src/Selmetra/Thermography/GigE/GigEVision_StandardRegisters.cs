/*
 * Holds a fixed table of the GigE Vision bootstrap registers and serves it as a dictionary keyed
 * by register ID. Each row records an address, a byte length, a name, a support level, an access
 * type and a description. The rows live in a private static array in ascending address order. The
 * public static GigEVision_BootstrapRegisters property builds its dictionary from that array on
 * first read, caches it in a second static field and returns that same instance on every later
 * read. Reserved gaps and range placeholders sit in the array so the address map reads as a
 * continuous sequence, but they all share one ID, so at most one of them can become a dictionary
 * entry.
 */
using System.Collections.Generic;

namespace Selmetra.Thermography.GigE
{
// Disable the 'Remark: The field xxx is never used' in visual studio.
#pragma warning disable 169  
    
    internal class GigEVision_StandardRegisters
    {
        #region Fields and Constructors
        #region Fields and Constructors for the RegisterDefinition class
        /// <summary>A definition for a single register to be referenced by</summary>
        public class RegisterDefinition
        {
            /// <summary>
            /// Cache for the lookup table. It has no initializer, so it stays null until the first
            /// read of GigEVision_BootstrapRegisters fills it. Because it is static, there is one
            /// table for the whole process, not one per RegisterDefinition instance. The getter
            /// checks this field for null to decide whether to build the table. Nothing shown here
            /// sets it back to null, so after the first read the row array is not walked again.
            /// </summary>
            private static Dictionary<GigEVision_StandardRegister_IDs, RegisterDefinition>
                _gigEVision_BootstrapRegisters_dictionary;

            /// <summary>
            /// Stores the seven values exactly as given, with no checks. A zero length, an empty
            /// description, or an ID that another row already uses is accepted here. The only place
            /// where duplicate IDs are dealt with is the dictionary build in
            /// GigEVision_BootstrapRegisters, which keeps the first row for each ID. The argument
            /// order matches the layout of every row literal in the array below: ID, address, name,
            /// support level, access type, length, description. Swapping two uint arguments
            /// (address and length) would still compile, so keep that order when adding rows.
            /// </summary>
            public RegisterDefinition(
                    GigEVision_StandardRegister_IDs id,
                    uint address, 
                    string name, 
                    GigEVision_StandardRegisters.GigEVision_SupportLevel supportLevel,
                    GigEVision_StandardRegisters.GigEVision_AccessType accessType,
                    uint length,
                    string description)
            {
                // The ID is kept even when it repeats. Every reserved gap and both range
                // placeholders pass the same Reserved value, so ID alone does not identify a row
                // in the array. It only identifies a row in the dictionary, after the first-wins
                // filtering.
                ID = id;
                Address = address;
                Name = name;
                SupportLevel = supportLevel;
                AccessType = accessType;
                Length = length;
                Description = description;
            }

            /// <summary>
            /// Key under which the row is filed in GigEVision_BootstrapRegisters. A lookup by ID
            /// returns the first row in array order that carries it. For Reserved, that is the gap
            /// at 0x0018, unless Reserved is the enum's zero value, in which case it is skipped.
            /// Either way, the "Other stream channels registers" and "Other action signals
            /// registers" rows are never reachable through the dictionary. They can only be seen by
            /// walking the private array.
            /// </summary>
            public GigEVision_StandardRegister_IDs ID { get; private set; }
            /// <summary>
            /// Byte offset of the register in the device's bootstrap register space. Every address
            /// in the table is a multiple of four, and the array lists them in strictly ascending
            /// order, so a row's span ends where the next row's address begins. For example,
            /// Manufacturer Name sits at 0x0048 with Length 0x0020, and 0x0048 + 0x0020 = 0x0068,
            /// which is the address of the next row, Model Name.
            /// </summary>
            public uint Address { get; private set; }
            /// <summary>
            /// Display text, separate from the enum ID and not always derived from it. CCP is shown
            /// as "Control Channel Privilege (CCP)", and two rows with the Reserved ID carry
            /// descriptive names for whole address ranges instead of "Reserved". Code that needs a
            /// stable key should use ID or Address, not this string.
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Mandatory or Optional for real registers, and NA for reserved gaps. The two "Other
            /// ..." placeholder rows use the Reserved ID but are marked Optional, not NA. A test of
            /// SupportLevel == NA therefore does not find every Reserved row, and a test of ID ==
            /// Reserved does not find only NA rows.
            /// </summary>
            public GigEVision_StandardRegisters.GigEVision_SupportLevel SupportLevel { get; private set; }
            /// <summary>
            /// How the register may be accessed. NA marks reserved gaps; the other three values
            /// cover the real registers. Only three rows are WriteOnly: Action Device Key,
            /// Timestamp Control and Control Switchover Key. The two "Other ..." placeholders are
            /// marked ReadWrite even though their Length is zero, so a non-NA access type alone
            /// does not mean the row spans any bytes.
            /// </summary>
            public GigEVision_StandardRegisters.GigEVision_AccessType AccessType { get; private set; }
            /// <summary>
            /// Number of bytes the register occupies, starting at Address. Plain numeric registers
            /// use 0x0004. String registers use 0x0010, 0x0020 or 0x0030, and the two URL registers
            /// and the Manifest Table use 0x0200 (512 bytes). Reserved gaps and range placeholders
            /// store zero. Their real extent is the distance to the next row: the gap at 0x0018
            /// runs to 0x0024, that is 12 bytes, although its Length says 0.
            /// </summary>
            public uint Length { get; private set; }
            /// <summary>
            /// Human-readable text for the register. It is the empty string for every row named
            /// "Reserved". The two range placeholders carry the stride rules of the blocks they
            /// stand for (0x40 bytes per stream channel, 0x10 bytes per action signal).
            /// </summary>
            public string Description { get; private set; }

            /// <summary>
            /// Read-only view of the table keyed by ID, built on first access from the row array.
            /// After the build, a read such as
            /// GigEVision_BootstrapRegisters[GigEVision_StandardRegister_IDs.CCP].Address yields
            /// 0x0A00 without scanning the array. Asking for an ID that has no row, or whose rows
            /// were all filtered out, throws KeyNotFoundException through the Dictionary indexer.
            /// TryGetValue avoids that throw. The property is static and reachable from outside the
            /// nested class, so callers need no RegisterDefinition instance.
            /// </summary>
            public static Dictionary<GigEVision_StandardRegister_IDs, RegisterDefinition> GigEVision_BootstrapRegisters
            {
                // Builds at most once per cache lifetime: a null field triggers the build, and a
                // non-null field is returned as it is.
                get
                {
                    // A null field is the only signal that the table has not been built yet. The
                    // row array is already filled at this point, because a static field
                    // initializer runs before any static member of the class is used.
                    if (_gigEVision_BootstrapRegisters_dictionary == null)
                    {
                        // Starts from an empty dictionary that the loop below fills. The field
                        // holds the new dictionary before the loop runs, so the field is non-null
                        // from this point on.
                        _gigEVision_BootstrapRegisters_dictionary = new Dictionary<GigEVision_StandardRegister_IDs, RegisterDefinition>();
                        // Walks the rows in array order, so for a repeated ID the lowest-address
                        // row wins and later rows that reuse that ID are skipped. The ContainsKey
                        // check is what stops Add from throwing on such repeats. The default-value check leaves
                        // out every row whose ID is the enum's zero value.
                        foreach (RegisterDefinition gigEVision_BootstrapRegister in _gigEVision_BootstrapRegisters)
                        { if (gigEVision_BootstrapRegister.ID != default(GigEVision_StandardRegister_IDs)
                                && !_gigEVision_BootstrapRegisters_dictionary.ContainsKey(gigEVision_BootstrapRegister.ID))
                            { _gigEVision_BootstrapRegisters_dictionary.Add(gigEVision_BootstrapRegister.ID, gigEVision_BootstrapRegister); } }                     
                    }
                    // Returns the cached instance itself. Every caller after the first gets the
                    // same Dictionary object, not a copy, so an entry added or removed through it
                    // is seen by all later readers.
                    return _gigEVision_BootstrapRegisters_dictionary;
                }
            }

            /// <summary>
            /// The complete row list in ascending address order. Repeating blocks follow fixed
            /// strides. Stream channel n starts at 0x0D00 + n * 0x40; for channel 511 that is
            /// 0x0D00 + 0x7FC0 = 0x8CC0, the SCP511 address. Action group n starts at 0x9800 + n *
            /// 0x10; for group 127 that is 0x9800 + 0x7F0 = 0x9FF0. Network interfaces 1 to 3 start
            /// at 0x0600 + n * 0x80, for example 0x0700 for interface 2, with Current IP at offset
            /// 0x1C (0x071C). Only channels 0, 1 and 511 and groups 0, 1 and 127 have rows of their
            /// own.
            /// </summary>
            private static RegisterDefinition[] _gigEVision_BootstrapRegisters = new RegisterDefinition[] 
            {
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Version, 
                    0x0000, 
                    "Version", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Version of the GigE Standard with which the device is compliant. The two most-significant bytes are allocated to the major number of the version, the two least-significant bytes for the minor number."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_Mode, 
                    0x0004, 
                    "Device Mode", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Information about device mode of operation."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_High_NetInt_0, 
                    0x0008, 
                    "Device MAC Address – High (Network interface #0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "The two most-significant bytes of this area are reserved and will return 0. Upper 2 bytes of the MAC address are stored in the lower 2 significant bytes of this register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_Low_NetInt_0, 
                    0x000C, 
                    "Device MAC Address – Low (Network interface #0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Lower 4 bytes of the MAC address"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Capability_NetInt_0, 
                    0x0010, 
                    "Network Interface Capability (Network interface #0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Supported IP Configuration and PAUSE schemes. Bits can be OR-ed.All other bits are reserved and set to 0. DHCP and LLA bits must be on."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Configuration_NetInt_0, 
                    0x0014, 
                    "Network Interface Configuration (Network interface #0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Activated IP Configuration and PAUSE schemes. Bits can be OR-ed.LLA is always activated and is readonly. PAUSE settings might be hard-coded."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0018, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_IP_Address_NetInt_0, 
                    0x0024, 
                    "Current IP Address(Network interface #0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current IP address of this device on its first interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0028, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Subnet_Mask_NetInt_0, 
                    0x0034, 
                    "Current Subnet Mask(Network interface #0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current subnet mask used by this device on its first interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0038, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Default_Gateway_NetInt_0, 
                    0x0044, 
                    "Current Default Gateway (Network interface #0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current default gateway used by this device on its first interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Manufacturer_Name, 
                    0x0048, 
                    "Manufacturer Name", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0020, 
                    "Provides the name of the manufacturer of the device. This string is provided in the manufacturer_name field of the DISCOVERY_ACK message. String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Model_Name, 
                    0x0068, 
                    "Model Name", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0020, 
                    "Provides the model name of the device. This string is provided in the model_name field of the DISCOVERY_ACK message. String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_Version, 
                    0x0088, 
                    "Device Version", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0020, 
                    "Provides the version of the device. This string is provided in the device_version field of the DISCOVERY_ACK message. String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Manufacturer_Info, 
                    0x00A8, 
                    "Manufacturer Info", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0030, 
                    "Provides extended manufacturer information about the device. This string is provided in the manufacturer_specific_info field of the DISCOVERY_ACK message. String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Serial_Number, 
                    0x00D8, 
                    "Serial Number", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0010, 
                    "When supported, this string contains the serial number of the device. It can be used to identify the device. This optional register is supported when bit 1 of the GVCP Capability register is set. This string is provided in the serial_number field of the DISCOVERY_ACK message (set to all NULL when not supported). String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.User_Defined_Name, 
                    0x00E8, 
                    "User-defined Name", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0010, 
                    "When supported, this string contains a user-programmable name to assign to the device. It can be used to identify the device. This optional register is supported when bit 0 of the GVCP Capability register is set. This string is provided in the user_defined_name field of the DISCOVERY_ACK message (set to all NULL when not supported). String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x00F8, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.XML_Description_First_URL, 
                    0x0200, 
                    "First URL", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0200, 
                    "String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.XML_Description_Second_URL, 
                    0x0400, 
                    "Second URL", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0200, 
                    "String using the format in character_set_index of Device Mode register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Number_Of_Network_Interfaces, 
                    0x0600, 
                    "Number of Network Interfaces", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the number of physical network interfaces on this device. A device must have at least one network interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0604, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_IP_Address_NetInt_0, 
                    0x064C, 
                    "Persistent IP Address(Network interface #0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0650, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Subnet_Mask_NetInt_0, 
                    0x065C, 
                    "Persistent Subnet Mask (Network interface #0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0660, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Default_Gateway_NetInt_0, 
                    0x066C, 
                    "Persistent Default Gateway (Network interface #0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Link_Speed_NetInt_0, 
                    0x0670, 
                    "Link Speed (Network interface #0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "32-bit value indicating current Ethernet link speed in Mbits per second on the first interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0674, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_High_NetInt_1, 
                    0x0680, 
                    "Device MAC Address – High (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "The two most-significant bytes of this area are reserved and will return 0. Upper 2 bytes of the MAC address are stored in the lower 2 significant bytes of this register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_Low_NetInt_1, 
                    0x0684, 
                    "Device MAC Address – Low (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Lower 4 bytes of the MAC address"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Capability_NetInt_1, 
                    0x0688, 
                    "Network Interface Capability (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Supported IP Configuration and PAUSE schemes. Bits can be OR-ed. All other bits are reserved and set to 0. DHCP and LLA bits must be on. "),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Configuration_NetInt_1, 
                    0x068C, 
                    "Network Interface Configuration (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Activated IP Configuration and PAUSE schemes. Bits can be OR-ed. LLA is always activated and is readonly. PAUSE settings might be hard-coded."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0690, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_IP_Address_NetInt_1, 
                    0x069C, 
                    "Current IP Address (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current IP address of this device on its second interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x06A0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Subnet_Mask_NetInt_1, 
                    0x06AC, 
                    "Current Subnet Mask(Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current subnet mask used by this device on its second interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x06B0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Default_Gateway_NetInt_1, 
                    0x06BC, 
                    "Current Default Gateway (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current default gateway used by this device on its second interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x06C0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_IP_Address_NetInt_1, 
                    0x06CC, 
                    "Persistent IP Address(Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x06D0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Subnet_Mask_NetInt_1, 
                    0x06DC, 
                    "Persistent Subnet Mask (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x06E0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Default_Gateway_NetInt_1, 
                    0x06EC, 
                    "Persistent Default Gateway (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Link_Speed_NetInt_1, 
                    0x06F0, 
                    "Link Speed (Network interface #1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "32-bit value indicating current Ethernet link speed in Mbits per second on the second interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x06F4, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_High_NetInt_2, 
                    0x0700, 
                    "Device MAC Address – High (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "The two most-significant bytes of this area are reserved and will return 0. Upper 2 bytes of the MAC address are stored in the lower 2 significant bytes of this register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_Low_NetInt_2, 
                    0x0704, 
                    "Device MAC Address – Low (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Lower 4 bytes of the MAC address."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Capability_NetInt_2, 
                    0x0708, 
                    "Network Interface Capability (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Supported IP Configuration and PAUSE schemes. Bits can be OR-ed. All other bits are reserved and set to 0. DHCP and LLA bits must be on."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Configuration_NetInt_2, 
                    0x070C, 
                    "Network Interface Configuration (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Activated IP Configuration and PAUSE schemes. Bits can be OR-ed. LLA is always activated and is readonly. PAUSE settings might be hard-coded."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0710, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_IP_Address_NetInt_2, 
                    0x071C, 
                    "Current IP Address (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current IP address of this device on its third interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0720, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Subnet_Mask_NetInt_2, 
                    0x072C, 
                    "Current Subnet Mask(Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current subnet mask used by this device on its third interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0730, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Default_Gateway_NetInt_2, 
                    0x073C, 
                    "Current Default Gateway (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current default gateway used by this device on its third interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0740, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_IP_Address_NetInt_2, 
                    0x074C, 
                    "Persistent IP Address(Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0750, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Subnet_Mask_NetInt_2, 
                    0x075C, 
                    "Persistent Subnet Mask (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0760, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Default_Gateway_NetInt_2, 
                    0x076C, 
                    "Persistent Default Gateway (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Link_Speed_NetInt_2, 
                    0x0770, 
                    "Link Speed (Network interface #2)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "32-bit value indicating current Ethernet link speed in Mbits per second on the third interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0774, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_High_NetInt_3, 
                    0x0780, 
                    "Device MAC Address – High Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "The two most-significant bytes of this area are reserved and will return 0. Upper 2 bytes of the MAC address are stored in the lower 2 significant bytes of this register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Device_MAC_Address_Low_NetInt_3, 
                    0x0784, 
                    "Device MAC Address – Low (Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Lower 4 bytes of the MAC address"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Capability_NetInt_3, 
                    0x0788, 
                    "Network Interface Capability (Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Supported IP Configuration and PAUSE schemes. Bits can be OR-ed. All other bits are reserved and set to 0. DHCP and LLA bits must be on."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Network_Interface_Configuration_NetInt_3, 
                    0x078C, 
                    "Network Interface Configuration (Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Activated IP Configuration and PAUSE schemes. Bits can be OR-ed. LLA is always activated and is readonly. PAUSE settings might be hard-coded."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0790, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_IP_Address_NetInt_3, 
                    0x079C, 
                    "Current IP Address (Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current IP address of this device on its fourth interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x07A0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Subnet_Mask_NetInt_3, 
                    0x07AC, 
                    "Current Subnet Mask(Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current subnet mask used by this device on its fourth interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x07B0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Current_Default_Gateway_NetInt_3, 
                    0x07BC, 
                    "Current Default Gateway (Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Current default gateway used by this device on its fourth interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x07C0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_IP_Address_NetInt_3, 
                    0x07CC, 
                    "Persistent IP Address(Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x07D0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Subnet_Mask_NetInt_3, 
                    0x07DC, 
                    "Persistent Subnet Mask (Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x07E0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Persistent_Default_Gateway_NetInt_3, 
                    0x07EC, 
                    "Persistent Default Gateway Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Only available if Persistent IP is supported by the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Link_Speed_NetInt_3, 
                    0x07F0, 
                    "Link Speed (Network interface #3)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "32-bit value indicating current Ethernet link speed in Mbits per second on the fourth interface."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x07F4, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Number_Of_Message_Channels, 
                    0x0900, 
                    "Number of Message Channels", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the number of message channels supported by this device. It can take two values: 0 or 1."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Number_Of_Stream_Channels, 
                    0x0904, 
                    "Number of Stream Channels", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the number of stream channels supported by this device. It can take any value from 0 to 512."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Number_Of_Action_Signals, 
                    0x0908, 
                    "Number of Action Signals", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the number of separate action signals supported by this device.It can take any value ranging from 0 to 128."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Action_Device_Key, 
                    0x090C, 
                    "Action Device Key", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.WriteOnly, 
                    0x0004, 
                    "Device key to check the validity of action commands."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Number_Of_Active_Links, 
                    0x0910, 
                    "Number of Active Links", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the number of physical links that are currently active."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0914, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.GVSP_Capability, 
                    0x092C, 
                    "GVSP Capability", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the capabilities of the stream channels.It lists which of the non-mandatory stream channel features are supported. Note: Mandatory only for transmitter, receiver and transceiver devices. Not applicable for peripherals."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Message_Channel_Capability, 
                    0x0930, 
                    "Message Channel Capability", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the capabilities of the message channel. It lists which of the non-mandatory message channel features are supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.GVCP_Capability, 
                    0x0934, 
                    "GVCP Capability", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "This is a capability register indicating which one of the non-mandatory GVCP features are supported by this device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Heartbeat_Timeout, 
                    0x0938, 
                    "Heartbeat Timeout", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "In msec, default is 3000 msec. Internally, the heartbeat is rounded according to the clock used for heartbeat. The heartbeat timeout shall have a minimum precision of 100ms. The minimal value is 500 ms."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Timestamp_Tick_Frequency_High, 
                    0x093C, 
                    "Timestamp Tick Frequency – High", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "64-bit value indicating the number of timestamp clock tick in 1 second. This register holds the most significant bytes. Timestamp tick frequency is 0 if timestamp is not supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Timestamp_Tick_Frequency_Low, 
                    0x0940, 
                    "Timestamp Tick Frequency – Low", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "64-bit value indicating the number of timestamp clock tick in 1 second. This register holds the least significant bytes. Timestamp tick frequency is 0 if timestamp is not supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Timestamp_Control, 
                    0x0944, 
                    "Timestamp Control", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.WriteOnly, 
                    0x0004, 
                    "Used to latch the current timestamp value. No need to clear to 0."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Timestamp_Value_High, 
                    0x0948, 
                    "Timestamp Value – High", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Latched value of the timestamp (most significant bytes)"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Timestamp_Value_Low, 
                    0x094C, 
                    "Timestamp Value – Low", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Latched value of the timestamp (least significant bytes)"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Discovery_ACK_Delay, 
                    0x0950, 
                    "Discovery ACK Delay", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Maximum randomized delay in ms to acknowledge a DISCOVERY_CMD."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.GVCP_Configuration, 
                    0x0954, 
                    "GVCP Configuration", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Configuration of GVCP optional features"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Pending_Timeout, 
                    0x0958, 
                    "Pending Timeout", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Pending Timeout to report the longest GVCP command execution time before issuing a PENDING_ACK. If PENDING_ACK is not supported, then this is the worstcase execution time before command completion."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Control_Switchover_Key, 
                    0x095C, 
                    "Control Switchover Key", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.WriteOnly, 
                    0x0004, 
                    "Key to authenticate primary application switchover requests."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.GVSP_Configuration, 
                    0x0960, 
                    "GVSP Configuration", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Configuration of the optional GVSP features."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Physical_Link_Configuration_Capability, 
                    0x0964, 
                    "Physical Link Configuration Capability", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the physical link configuration supported by this device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Physical_Link_Configuration, 
                    0x0968, 
                    "Physical Link Configuration", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Indicates the currently active physical link configuration"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.IEEE_1588_Status, 
                    0x096C, 
                    "IEEE 1588 Status", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Reports the state of the IEEE 1588 clock"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Scheduled_Action_Command_Queue_Size, 
                    0x0970, 
                    "Scheduled Action Command Queue Size", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Indicates the number of Scheduled Action Commands that can be queued (size of the queue)."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0974, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.CCP, 
                    0x0A00, 
                    "Control Channel Privilege (CCP)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Control Channel Privilege register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Primary_Application_Port, 
                    0x0A04, 
                    "Primary Application Port", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "UDP source port of the control channel of the primary application."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0A08, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Primary_Application_IP_Address, 
                    0x0A14, 
                    "Primary Application IP Address", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Source IP address of the control channel of the primary application."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0A18, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.MCP, 
                    0x0B00, 
                    "Message Channel Port (MCP)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Message Channel Port register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0B04, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.MCDA, 
                    0x0B10, 
                    "Message Channel Destination Address (MCDA)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Message Channel Destination Address register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.MCTT, 
                    0x0B14, 
                    "Message Channel Transmission Timeout (MCTT)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Message Channel Transmission Timeout in ms."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.MCRC, 
                    0x0B18, 
                    "Message Channel Retry Count (MCRC)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    " Message Channel Retry Count."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.MCSP, 
                    0x0B1C, 
                    "Message Channel Source Port (MCSP)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Message Channel Source Port."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0B20, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCP0, 
                    0x0D00, 
                    "Stream Channel Port 0 (SCP0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "First Stream Channel Port register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCPS0, 
                    0x0D04, 
                    "Stream Channel Packet Size 0 (SCPS0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "First Stream Channel Packet Size register. Mandatory only for transmitter, receiver and transceiver devices. Not applicable for peripherals."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCPD0, 
                    0x0D08, 
                    "Stream Channel Packet Delay 0 (SCPD0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "First Stream Channel Packet Delay register. Mandatory only for transmitter devices. Not applicable for others."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0D0C, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCDA0, 
                    0x0D18, 
                    "Stream Channel Destination Address 0 (SCDA0)", 
                    GigEVision_SupportLevel.Mandatory, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "First Stream Channel Destination Address register.Mandatory only for transmitter, receiver and transceiver devices. Not applicable for peripherals."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCSP0, 
                    0x0D1C, 
                    "Stream Channel Source Port 0 (SCSP0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "First Stream Channel Source Port register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCC0, 
                    0x0D20, 
                    "Stream Channel Capability 0 (SCC0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "First Stream Channel Capability register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCCFG0, 
                    0x0D24, 
                    "Stream Channel Configuration 0 (SCCFG0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "First Stream Channel Configuration register."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCZ0, 
                    0x0D28, 
                    "Stream Channel Zone (SCZ0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "First Stream Channel Zone register (multi-zone image payload type only)."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCZD0, 
                    0x0D2C, 
                    "Stream Channel Zone Direction (SCZD0)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "First Stream Channel Zone Direction register (multi-zone image payload type only)."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0D30, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCP1, 
                    0x0D40, 
                    "Stream Channel Port 1 (SCP1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCPS1, 
                    0x0D44, 
                    "Stream Channel Packet Size 1 (SCPS1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCPD1, 
                    0x0D48, 
                    "Stream Channel Packet Delay 1 (SCPD1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0D4C, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCDA1, 
                    0x0D58, 
                    "Stream Channel Destination Address 1 (SCDA1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCSP1, 
                    0x0D5C, 
                    "Stream Channel Source Port 1 (SCSP1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCC1, 
                    0x0D60, 
                    "Stream Channel Capability 1 (SCC1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCCFG1, 
                    0x0D64, 
                    "Stream Channel Configuration 1 (SCCFG1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCZ1, 
                    0x0D68, 
                    "Stream Channel Zone (SCZ1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCZD1, 
                    0x0D6C, 
                    "Stream Channel Zone Direction (SCZD1)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "Second stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0D70, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x0D80, 
                    "Other stream channels registers", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0000, 
                    "Each stream channel is allocated a section of 64 bytes (0x40). Only supported channels are available."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCP511, 
                    0x8CC0, 
                    "Stream Channel Port 511 (SCP511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCPS511, 
                    0x8CC4, 
                    "Stream Channel Packet Size 511 (SCPS511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCPD511, 
                    0x8CC8, 
                    "Stream Channel Packet Delay 511 (SCPD511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x8CCC, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCDA511, 
                    0x8CD8, 
                    "Stream Channel Destination Address 511 (SCDA511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCSP511, 
                    0x8CDC, 
                    "Stream Channel Source Port 511 (SCSP511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCC511, 
                    0x8CE0, 
                    "Stream Channel Capability 511 (SCC511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCCFG511, 
                    0x8CE4, 
                    "Stream Channel Configuration 511 (SCCFG511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCZ511, 
                    0x8CE8, 
                    "Stream Channel Zone (SCZ511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.SCZD511, 
                    0x8CEC, 
                    "Stream Channel Zone Direction (SCZD511)", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0004, 
                    "512th stream channel, if supported."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x8CF0, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Manifest_Table, 
                    0x9000, 
                    "Manifest Table", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadOnly, 
                    0x0200, 
                    "Manifest Table providing information to retrieve XML documents stored in the device."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x9200, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Action_Group_Key_0, 
                    0x9800, 
                    "Action Group Key 0", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "First action signal group key"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Action_Group_Mask_0, 
                    0x9804, 
                    "Action Group Mask 0", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "First action signal group mask"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x9808, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Action_Group_Key_1, 
                    0x9810, 
                    "Action Group Key 1", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Second action signal group key"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Action_Group_Mask_1, 
                    0x9814, 
                    "Action Group Mask 1", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "Second action signal group mask"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x9818, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x9820, 
                    "Other action signals registers", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0000, 
                    "Each action signal is allocated a section of 16 bytes (0x10). Only supported action signals are available."),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Action_Group_Key_127, 
                    0x9FF0, 
                    "Action Group Key 127", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "128th action signal group key"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Action_Group_Mask_127, 
                    0x9FF4, 
                    "Action Group Mask 127", 
                    GigEVision_SupportLevel.Optional, 
                    GigEVision_AccessType.ReadWrite, 
                    0x0004, 
                    "128th action signal group mask"),
                new RegisterDefinition (
                    GigEVision_StandardRegister_IDs.Reserved, 
                    0x9FF8, 
                    "Reserved", 
                    GigEVision_SupportLevel.NA, 
                    GigEVision_AccessType.NA, 
                    0x0000, 
                    ""),
            };
        }
        #endregion
        #endregion

        /// <summary>
        /// Access mode stored in every RegisterDefinition. NA is set explicitly to zero, so
        /// default(GigEVision_AccessType), and any field of this type that was never assigned,
        /// reads as NA. The three values that follow take 1, 2 and 3 by the usual implicit
        /// increment.
        /// </summary>
        public enum GigEVision_AccessType
        {
            /// <summary>The access support level is not applicable. Use for "reserved" registers.</summary>
            NA = 0,
            /// <summary>
            /// Value 1. The register can be read but not written. Identity, capability, current
            /// network settings, link speed, channel counts and timestamp readouts are all marked
            /// this way in the table.
            /// </summary>
            ReadOnly,
            /// <summary>
            /// Value 2. The register accepts writes only. In the table it is used for exactly three
            /// rows: Action Device Key, Timestamp Control and Control Switchover Key.
            /// </summary>
            WriteOnly,
            /// <summary>
            /// Value 3, which numerically equals ReadOnly | WriteOnly (1 | 2 = 3). The enum carries
            /// no Flags attribute, though, so the three values are meant as separate choices. The
            /// table uses this value for settings such as Heartbeat Timeout, CCP and the stream
            /// channel port, size and destination registers, as well as for the two range
            /// placeholders.
            /// </summary>
            ReadWrite
        };

        /// <summary>
        /// How far a device must implement a register, stored in every RegisterDefinition. NA is
        /// explicitly zero, so default(GigEVision_SupportLevel) and any unassigned field of this
        /// type read as NA. Mandatory and Optional take 1 and 2 by implicit increment. Reserved
        /// gaps use NA, but the two range placeholders are Optional, so support level alone does
        /// not separate real registers from placeholder rows.
        /// </summary>
        public enum GigEVision_SupportLevel
        {
            /// <summary>The support level is not applicable. Use for "reserved" registers.</summary>
            NA = 0,
            /// <summary>Mandatory support is necessary to ensure standard control flows.</summary>            
            Mandatory,
            /// <summary>Optional support is necessary for a specific function that's required for the specific application to work.</summary>
            Optional
        };
    }
}
