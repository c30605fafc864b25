using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// Values with the 0x80 bit set are list forms of the scalar type in the low bits, for example
    /// 0x84 is an Int32 list.
    /// </summary>
    public enum DataType : byte
    {
        Null = 0x00,
        Int16 = 0x02,
        Int32 = 0x04,
        String = 0x10,
        Int16List = 0x82,
        Int32List = 0x84,
        StringList = 0x90,
    }

    /// <summary>
    /// Each response code is its request code plus one, for example Invoke 0x08 and InvokeResponse
    /// 0x09.
    /// </summary>
    public enum CmdType : byte
    {
        Invalid = 0x00,
        Query = 0x04,
        QueryStatic = 0x05,
        QueryDynamic = 0x06,
        QueryMethod = 0x07,

        Invoke = 0x08,
        InvokeResponse = 0x09,

        Status = 0x12,
        Response = 0x13,

        QueryId = 0x18,
        QueryIdResponse = 0x19,

        ChangeQuery = 0x27,
        Assign = 0x40,
        Adjust = 0x41,
        AdjustCoarse = 0x42,
        Default = 0x43
    }

    public enum DeviceStates
    {
        Active = 0x00,
        Local = 0x01,
        Inactive = 0x02,
        Muted = 0x03,
        Initialized = 0x04,
        Discovering = 0x05,
        Disabled = 0x06,
        Failsafe = 0x07
    }

    /// <summary>
    /// Bit flags. NOTAVAIL (0x9) sets the same bit as HIDDEN (0x1), so testing for it also matches
    /// HIDDEN.
    /// </summary>
    public enum AlarmMask
    {
        HIDDEN = 0x1,
        ISTRIGGER = 0x2,
        ACKNOWLEDGE = 0x4,
        NOTAVAIL = 0x9,
        DISABLE = 0x10,
        MUTE = 0x20,
    }
}

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// Element type byte of a packed fragment, the scalar part of DataType. A list sets the
    /// SequenceType.LIST bit on top of it.
    /// </summary>
    public enum PackDataType : byte
    {
        NULL = 0x00,
        INT16 = 0x02,
        INT32 = 0x04,
        STR = 0x10,
    }

    /// <summary>
    /// Bit added to a PackDataType for a list of that type (see DataType).
    /// </summary>
    public enum SequenceType : byte
    {
        LIST = 0x80,
    }

    /// <summary>
    /// OBJTYPE of a pushed table row object ("table.column.row" without a cell value): it carries
    /// no object type, so it reads as 0, unlike a cell which carries its cell type.
    /// </summary>
    internal enum ParameterObjectType
    {
        Parameter = 0x00,
    }

    /// <summary>
    /// Bits of a row's byte in the TABLE_ROW_TOPOLOGY mask: the row exists, and it is still being
    /// set up by the frame.
    /// </summary>
    internal enum ParameterTableRowBitMaskFlag
    {
        Exist = 0x01,
        Pending = 0x02,
    }
}
