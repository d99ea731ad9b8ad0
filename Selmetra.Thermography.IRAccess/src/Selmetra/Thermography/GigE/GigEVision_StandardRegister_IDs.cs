/*
 * Declares identifiers and interfaces for describing and reaching GigE Vision device features. It
 * holds an ordinal list of standard registers, enums for the node kind, visibility level and
 * access mode of GenICam-style feature nodes, and one interface per node kind exposing typed get,
 * set and limit operations. IPort gives byte-buffer reads and writes by address and length.
 */
using System;

namespace Selmetra.Thermography.GigE
{
/// <summary>
/// Values are consecutive ordinals, not register addresses. The explicit numbers on every tenth
/// entry (Model_Name = 10 up to SCCFG511 = 110) match the running count, which ends with Version at
/// 120. An insertion shifts the entries up to the next explicit value, which then repeats its
/// predecessor's value: adding one entry after Reserved makes Manufacturer_Name 10, the same as
/// Model_Name.
/// </summary>
public enum GigEVision_StandardRegister_IDs
{
    Reserved = 0,
    Device_Mode,
    Device_MAC_Address_High_NetInt_0,
    Device_MAC_Address_Low_NetInt_0,
    Network_Interface_Capability_NetInt_0,
    Network_Interface_Configuration_NetInt_0,
    Current_IP_Address_NetInt_0,
    Current_Subnet_Mask_NetInt_0,
    Current_Default_Gateway_NetInt_0,
    Manufacturer_Name,
    Model_Name = 10,
    Device_Version,
    Manufacturer_Info,
    Serial_Number,
    User_Defined_Name,
    XML_Description_First_URL,
    XML_Description_Second_URL,
    Number_Of_Network_Interfaces,
    Persistent_IP_Address_NetInt_0,
    Persistent_Subnet_Mask_NetInt_0 = 19,
    Persistent_Default_Gateway_NetInt_0,
    Link_Speed_NetInt_0,
    Device_MAC_Address_High_NetInt_1,
    Device_MAC_Address_Low_NetInt_1,
    Network_Interface_Capability_NetInt_1,
    Network_Interface_Configuration_NetInt_1,
    Current_IP_Address_NetInt_1,
    Current_Subnet_Mask_NetInt_1,
    Current_Default_Gateway_NetInt_1,
    Persistent_IP_Address_NetInt_1,
    Persistent_Subnet_Mask_NetInt_1 = 30,
    Persistent_Default_Gateway_NetInt_1,
    Link_Speed_NetInt_1,
    Device_MAC_Address_High_NetInt_2,
    Device_MAC_Address_Low_NetInt_2,
    Network_Interface_Capability_NetInt_2,
    Network_Interface_Configuration_NetInt_2,
    Current_IP_Address_NetInt_2,
    Current_Subnet_Mask_NetInt_2,
    Current_Default_Gateway_NetInt_2,
    Persistent_IP_Address_NetInt_2 = 40,
    Persistent_Subnet_Mask_NetInt_2,
    Persistent_Default_Gateway_NetInt_2,
    Link_Speed_NetInt_2,
    Device_MAC_Address_High_NetInt_3,
    Device_MAC_Address_Low_NetInt_3,
    Network_Interface_Capability_NetInt_3,
    Network_Interface_Configuration_NetInt_3,
    Current_IP_Address_NetInt_3,
    Current_Subnet_Mask_NetInt_3,
    Current_Default_Gateway_NetInt_3 = 50,
    Persistent_IP_Address_NetInt_3,
    Persistent_Subnet_Mask_NetInt_3,
    Persistent_Default_Gateway_NetInt_3,
    Link_Speed_NetInt_3,
    Number_Of_Message_Channels,
    Number_Of_Stream_Channels,
    Number_Of_Action_Signals,
    Action_Device_Key,
    Number_Of_Active_Links,
    GVSP_Capability = 60,
    Message_Channel_Capability,
    GVCP_Capability,
    Heartbeat_Timeout,
    Timestamp_Tick_Frequency_High,
    Timestamp_Tick_Frequency_Low,
    Timestamp_Control,
    Timestamp_Value_High,
    Timestamp_Value_Low,
    Discovery_ACK_Delay,
    GVCP_Configuration = 70,
    Pending_Timeout,
    Control_Switchover_Key,
    GVSP_Configuration,
    Physical_Link_Configuration_Capability,
    Physical_Link_Configuration,
    IEEE_1588_Status,
    Scheduled_Action_Command_Queue_Size,
    CCP,
    Primary_Application_Port,
    Primary_Application_IP_Address = 80,
    MCP,
    MCDA,
    MCTT,
    MCRC,
    MCSP,
    SCP0,
    SCPS0,
    SCPD0,
    SCDA0,
    SCSP0 = 90,
    SCC0,
    SCCFG0,
    SCZ0,
    SCZD0,
    SCP1,
    SCPS1,
    SCPD1,
    SCDA1,
    SCSP1,
    SCC1 = 100,
    SCCFG1,
    SCZ1,
    SCZD1,
    /// <summary>
    /// Stream-channel entries exist only for channels 0, 1 and 511, and action-group entries only
    /// for groups 0, 1 and 127, so no other index has an identifier here.
    /// </summary>
    SCP511,
    SCPS511,
    SCPD511,
    SCDA511,
    SCSP511,
    SCC511,
    SCCFG511 = 110,
    SCZ511,
    SCZD511,
    Manifest_Table,
    Action_Group_Key_0,
    Action_Group_Mask_0,
    Action_Group_Key_1,
    Action_Group_Mask_1,
    Action_Group_Key_127,
    Action_Group_Mask_127,
    Version
}
/// <summary>
/// Do not remove an entry an add new entries at the end of the list.
/// </summary>
public enum NodeType : ushort 
{
	/// <summary>
	/// Numbering is implicit from 0, so each name's position is its stored two-byte value: Boolean
	/// is 1, IntReg is 9 and EnumEntry is 16.
	/// </summary>
	Unknown = 0,
	Boolean,
	Category,
	Command,
	Converter,
	Enumeration,
	FloatReg,
	Formula,
	Integer,
	IntReg,
	IntSwissKnife,
	MaskedIntReg,
	Register,
	StringReg,
	SwissKnife,
	StructReg,
	EnumEntry
};
public enum Visibility : ushort
{
	Invisible = 0,
	Beginner,
	Expert,
	Guru
};
public enum Access : ushort
{
	/// <summary>
	/// Numbering starts at 1, so a default or uninitialized Access holds 0, which is none of RW, RO
	/// or WO.
	/// </summary>
	RW = 1, 
	RO, 
	WO
};
public interface ICommandNode {
    void Execute();
    bool IsDone();
};
/// <summary>
/// The byte count is passed separately from the array, so a call can use just a prefix of a larger
/// buffer. Nothing in the signature ties Length to pBuffer.Length.
/// </summary>
public interface IRegisterNode {
    // Access methods
    void Get(byte[] pBuffer, long Length);
    void Set(byte[] pBuffer, long Length);
    //Get Methods
    long GetAddress();
    long GetLength();
};
public interface ICategoryNode {
    // Methods
    System.Collections.Generic.List<INode> GetFeatures();
};
public interface IEnumerationNode {
    // Methods
    System.Collections.Generic.List<EnumEntry> GetEntries();
    // Access methods
    string GetStringValue();
    void SetStringValue(string value);
    long GetIntValue();
    void SetIntValue(long value);
};
public interface IFloatRegNode {
    //Get Methods
    long GetInc();
    bool HasInc();
    double GetMax();
    double GetMin();
    string GetUnit();
    //Set Methods
    void ImposeMax(long max);
    void ImposeMin(long min);
    // Access methods
    double GetValue();
    void SetValue(double value);
};
public interface IIntegerNode {
    // Access methods
    long GetValue();
    void SetValue(long value);
    // Get Methods
    long GetInc();
    long GetMax();
    long GetMin();
    string GetUnit();
    //Set Methods
    void ImposeMax(long max);
    void ImposeMin(long min);
};
public interface IStringRegNode {
    // Access methods
    string GetValue();
    void SetValue(string value);
    // Get Methods
    long GetMaxLenght();
};
public interface IBooleanNode {
    // Methods:
    bool GetValue();
    void SetValue(bool value);
};
public interface IPort {
    void Read(byte[] pBuffer, long Address, long Length);
    void Write(byte[] pBuffer, long Address, long Length);
};
}
