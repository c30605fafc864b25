using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// Delegate for the <see cref="CCSPSession.DeviceQueryComplete"/> event.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="device"></param>
    public delegate void OnDeviceQueryComplete(String uri, IDevice device);
    
    /// <summary>
    /// Delegate for the <see cref="CCSPSession.ParameterQueryComplete"/> event.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="parameter"></param>
    public delegate void OnParameterQueryComplete(String uri, IParameter parameter);

    /// <summary>
    /// Delegate for the parameter tree query complete event.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="treeNode"></param>
    public delegate void OnParameterTreeQueryComplete(String uri, TreeNode<ParameterFolder> treeNode);

    /// <summary>
    /// Delegate for the <see cref="CCSPSession.AlarmQueryComplete"/> event.
    /// </summary>
    /// <param name="deviceUri"></param>
    /// <param name="rt"></param>
    /// <param name="alarm"></param>
    public delegate void OnAlarmQueryComplete(String deviceUri, RequestType rt, IAlarm alarm);

    /// <summary>
    /// Delegate for the <see cref="CCSPSession.AlarmTopologyQueryComplete"/> event.
    /// </summary>
    /// <param name="deviceUri"></param>
    /// <param name="rt"></param>
    /// <param name="alarm"></param>
    public delegate void OnAlarmTopologyQueryComplete(String deviceUri, RequestType rt, List<IAlarm> alarm);
    
    /// <summary>
    /// Delegate for the <see cref="CCSPSession.SystemDiscoveryComplete"/> event.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="newSystemTree"></param>
    public delegate void OnSystemDiscoveryComplete(String uri, TreeNode<IDevice> newSystemTree);

    /// <summary>
    /// Delegate for the <see cref="CCSPSession.PropertyChanged"/> event.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="properties"></param>
    /// <param name="transactionId"></param>
    public delegate void OnPropertyChange(String uri, PropertyDictionary properties, int transactionId);

    /// <summary>
    /// Delegate for the <see cref="CCSPSession.PresetResponse"/> event.
    /// </summary>
    /// <param name="presetUri">URI of preset sent.</param>
    /// <param name="command"></param>
    /// <param name="presetResponse"></param>
    public delegate void OnPresetQueryComplete(String presetUri, String command, Object presetResponse);
    
    
    /// <summary>
    /// Delegate for the <see cref="CCSPSession.MethodCallComplete"/> event.
    /// </summary>
    /// <param name="presetUri">URI of preset sent.</param>
    /// <param name="command"></param>
    /// <param name="presetResponse"></param>
    public delegate void OnMethodCallComplete(String presetUri, String command, Object presetResponse);

    /// <summary>
    /// Delegate for the <see cref="CCSPSession.Error"/> event.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="rt"></param>
    /// <param name="command"></param>
    /// <param name="error"></param>
    public delegate void OnError(String uri, RequestType rt, String command, Exception error);
    
    /// <summary>
    /// Delegate for the <see cref="CCSPSession.ConnectionStatusChanged"/> event.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="isConnected"></param>
    /// <param name="message"></param>
#pragma warning disable 0419
    public delegate void OnConnectionStatusChanged(String uri, bool isConnected, String message);
#pragma warning restore 0419

	#region Message Categories

	/// <summary>
	/// Message category code
	/// </summary>
	public enum MsgType : byte 
	{
		/// <summary>
		/// These byte values are category codes on the wire and are compared with bytes that are
		/// received. Renumbering a member or adding one with a taken value would break decoding,
		/// and every value must fit in a byte (0..255).
		/// </summary>
		Address = 1,
		Object = 2,
		Command = 3,
		Payload = 4,
		Transaction = 7,
		Authorization = 8,
		SequenceRequest = 15,
		/// <summary>
		/// Asynchronous and Error sit at the top of the byte range, apart from the small request
		/// codes, so new categories fit in the gap between 15 and 254.
		/// </summary>
		Asynchronous = 254,
		Error = 255
	}

    #endregion


    /// <summary>
    /// Mask enumeration for value of parameter flags property
    /// </summary>
    public enum ParamMask
    {
        /// <summary>
        /// These are single-bit masks and are tested one bit at a time against the PARAMFLAGS
        /// property value. A new flag needs the next free power of two (0x10) so that it does not
        /// overlap an existing bit.
        /// </summary>
        HIDDEN      = 0x1,  // hidden from public GUIs
        ENABLE      = 0x2,  // enabled for remote control
        WACCESS     = 0x4,  // write access for preset save
        ISMUTE      = 0x8,  // is part of current device mute control
    }


/** Contains a list of the object types for a given object encoded to ID */
	public enum ObjType : byte
	{
		Null			= 0x00,
		System			= 0x01,
        Frame			= 0x02,
        /// <summary>
        /// Frame and Container share the value 0x02, so a received byte of 0x02 cannot tell the two
        /// apart, and ToString or a switch on the value may show either name. Keep the two equal;
        /// giving Container its own code would change what goes out on the wire.
        /// </summary>
        Container		= 0x02, // use this, same as frame
		Branch			= 0x03,
		Device			= 0x04,
		Integer			= 0x05,
		Enum			= 0x06,
		String			= 0x07,
		EnumType		= 0x08,
		Alarm			= 0x09,
		ParamTable		= 0x0A,
		IntColumn		= 0x0B,
		EnumColumn		= 0x0C,
		StrColumn		= 0x0D,
		IntColumnElem	= 0x0E,
		EnumColumnElem	= 0x0F,
		StrColumnElem	= 0x10,
		AlarmTable		= 0x11,
		AlarmTableElem	= 0x12,
		KeyColumn		= 0x13,
		KeyColumnElem	= 0x14,
		/// <summary>
		/// MAX is one past the last real type (0x14). It can bound a range check or size a table
		/// indexed by type, so it must move up whenever a type is added.
		/// </summary>
		MAX				= 0x15
	};

	#region Property Types

	/** Enumerates the types of property which are sent across this canal*/
	public enum PropType : byte
	{
		/// <summary>
		/// Property codes are single bytes on the wire and the numbering has deliberate gaps
		/// (23..30, 54, 60..62, 67..79, 81..82, 87..95, 100, 103..105). New codes must not reuse a
		/// number that a device may already send.
		/// </summary>
		NULL				= 0x00,
		OBJTYPE				= 1,
		NAME				= 2,
		NUMOBJ				= 3,
		DESCRIPTION			= 4,
		PRODUCTID			= 5,
		PRODUCTFAMILY		= 6,
		IFVERSION			= 7,
		VERSION				= 8,
		SYSTEMTYPE			= 9,
		OPTIONS				= 10,
		MUTEKEEPALIVE		= 11,
		CUSTOMNAME			= 12, 
		MUTEDEVICE			= 13,
		GLOBALPRIORITY		= 14,
		DEVSTATE			= 15, 
		ALTNAME				= 16, 
		DEVFEATURES			= 17, 
		DYNAMICNAMES		= 18,
		BOOTPROGRESS		= 19, 
		EVENT_NOTIFY		= 20, 
		SERIALNUM			= 21,
		LICENSEKEY			= 22,

		/// <summary>
		/// Obsolete codes keep their numbers so that older devices that still send them are not
		/// read as some other property.
		/// </summary>
		PARAMOBSOLETE		= 31,

		GUIHINT1			= 32,
		GUIHINT2			= 33,
		PARAMFLAGS			= 34,
		SHORTNAME			= 35,
		INTVALUE			= 36,

		INTDEFAULT			= 37,
		STRVALUE			= 38,
		STRDEFAULT			= 39,
		PRECISION			= 40,
		UNITS				= 41,
		RANGELOW			= 42,

		RANGEHIGH			= 43,
		STRMAXLEN			= 44,
		ENUMREF				= 45,
		ENUMENABLELIST		= 46,


		ENUMLABELS			= 47,
		HYSTRIGGER			= 48,
		HYSCLEAR			= 49,
		EVENTPRIORITY		= 50,
		ALARMACK			= 51,
		DISABLEALARM		= 52,
		MUTEOBJECT			= 53,
		ALARMFLAGS			= 55,
		ALARMACTIVE			= 56,
		ALARMCOUNT			= 57,
		ALARMCATEGORY		= 58,
		ALARMDATA			= 59,

		ALARMPARAM_OBSOLETE	= 63,

		OBJSUBTYPE			= 64, 
		
		VALUECHANGE_DELAY	= 65, 
		LEASETIME			= 66,

		KEY_NAMES			= 80,		
		/// <summary>
		/// Sets the upper limit on the row count of a dynamic table.
		/// </summary>
		MAX_TABLE_ENTRIES	= 83, // For Dynamic Tables. Max entries in the table.
		CHILD_TABLE_IDS		= 84,
		PARENT_TABLE_ID		= 85,
		KEY_VALUES			= 86,

		// --- PROPERTIES SENT IN PUT COMMAND
		SYSTEM_TOPOLOGY		= 96,
		FRAME_TOPOLOGY		= 97,
		DEV_L2DICT			= 98,
		DEV_UI_TOPOLOGY		= 99,	// device view of model topology with proper ordering etc.
		PARAM_TOPOLOGY		= 101,	// device view of parameter topology
		ALARM_TOPOLOGY		= 102,	// device view of alarm topology

		PRESET_READ			= 106,
		PRESET_WRITE		= 107,
		VALUE_METHOD		= 108,
		DEVICE_INFO			= 109,
		DEVFEATURE_INFO		= 110,
				
		DYN_DEVICENAME		= 111,
		CHILDPROPERTY_QUERY = 112,

		ALARMSTATE_SET		= 113,
		PREVIEW_METHOD		= 114,
		FACTORYRECALL_METHOD= 115,
		SERVER_PRESET_SAVE	= 116,
		SERVER_PRESET_LOAD	= 117,
		SERVER_PRESET_DELETE= 118,
		SERVER_PRESET_LIST	= 119,
		SERVER_PRESET_METADATA= 120,
		SERVER_PRESET_RENAME= 121,
		TABLE_ROW_TOPOLOGY	= 122,	// returns topology for a single table row
		TABLE_GET_CHILD_NAME= 123,	// returns name for a row column as string

		/// <summary>
		/// ERROR and ERRORDATA take the top byte values, 255 and 254, matching MsgType.Error at
		/// 255. Their order is reversed relative to their declaration.
		/// </summary>
		ERROR				= 255,
		ERRORDATA			= 254
	}
	#endregion Property Types
}
