// Stand-in for the frame's object store as the CCSP side of the frame (FrameStandIn.Ccsp.cs)
// answers from it: a small frame in memory, written from what the client's helpers ask and parse.
// System root "1" holds the frame "1.0"; the frame holds its controller (slot 0) and two modules
// (slots 1 and 2). Each device "1.0.<slot>" has parameters "<device>.0.<n>": 0 a range, 1 an enum
// (its labels are the enum object "<device>.2.0"), 2 a string, 3 a table with a key, a range, an
// enum and a string column and rows 0, 1 and 3 (cells "<table>.<column>.<row>"), 4 its child
// table with a key and a string column and rows 0 and 1 (keys 1 and 2, as the table's rows 0 and
// 1), and a parameter tree with the folders "Settings" (parameters 0-2) and "Inputs" (the table).
// Each device reports the version of its FRAME_TOPOLOGY record and has three alarms
// "<device>.1.<id>" (1 critical, 2 a warning, 3 hidden) listed by its ALARM_TOPOLOGY invoke: one
// entry per alarm, a 4-byte id, the 4-byte flags and the name.
// Presets, the preset file and factory recall are in CcspFramePresets.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Frame
{
    public sealed partial class CcspFrame
    {
        private readonly Dictionary<string, Dictionary<PropType, object>> _objects = new Dictionary<string, Dictionary<PropType, object>>();
        private readonly Dictionary<string, Dictionary<PropType, byte[][]>> _invokes = new Dictionary<string, Dictionary<PropType, byte[][]>>();

        public CcspFrame()
        {
            Invoke("1", PropType.SYSTEM_TOPOLOGY, SystemRecord(0, "Frame"));
            Invoke("1.0", PropType.SYSTEM_TOPOLOGY, new byte[0]);
            Invoke("1.0", PropType.FRAME_TOPOLOGY, Concat(FrameRecord(0, 100, 1, "2.1", "Frame Controller"),
                FrameRecord(1, 200, 7, "1.4", "Module A"), FrameRecord(2, 200, 8, "1.5", "Module B")));
            AddDevice("1.0.0", "Frame Controller", "2.1");
            AddDevice("1.0.1", "Module A", "1.4");
            AddDevice("1.0.2", "Module B", "1.5");
            // The frame's description and name, which the device views show beside a custom name.
            Add("1.0.0.0.1287", PropType.OBJTYPE, (int)ObjType.String, PropType.NAME, "Frame Description", PropType.PARAMFLAGS, (int)ParamMask.ENABLE,
                PropType.STRVALUE, "Studio frame", PropType.STRMAXLEN, 32);
            Add("1.0.0.0.14", PropType.OBJTYPE, (int)ObjType.String, PropType.NAME, "Frame Name", PropType.PARAMFLAGS, (int)ParamMask.ENABLE,
                PropType.STRVALUE, "Frame 1", PropType.STRMAXLEN, 32);
            _defaults = Values(Devices);
        }

        /// <summary>
        /// The properties of an object (a copy), or null when there is no such object.
        /// </summary>
        public Dictionary<PropType, object> Query(string oid)
        {
            lock (_objects)
            {
                Dictionary<PropType, object> o;
                return _objects.TryGetValue(oid, out o) ? new Dictionary<PropType, object>(o) : null;
            }
        }

        /// <summary>
        /// The answer of an invoke (a list of byte arrays), or null when the object has none.
        /// </summary>
        public byte[][] Invoke(string oid, PropType property)
        {
            lock (_objects)
            {
                Dictionary<PropType, byte[][]> o;
                byte[][] value;
                return _invokes.TryGetValue(oid, out o) && o.TryGetValue(property, out value) ? value : null;
            }
        }

        /// <summary>
        /// Assign (absolute) or Adjust (relative: the value is added) one property of an object.
        /// False when there is no such object or the property is not a number to adjust.
        /// </summary>
        public bool Set(string oid, PropType property, object value, bool relative)
        {
            lock (_objects)
            {
                Dictionary<PropType, object> o;
                if (!_objects.TryGetValue(oid, out o))
                {
                    return false;
                }
                if (relative)
                {
                    object old;
                    if (!o.TryGetValue(property, out old) || !(old is int) || !(value is int))
                    {
                        return false;
                    }
                    value = (int)old + (int)value;
                }
                o[property] = value;
                return true;
            }
        }

        private void Invoke(string oid, PropType property, params byte[][] value)
        {
            if (!_invokes.ContainsKey(oid))
            {
                _invokes[oid] = new Dictionary<PropType, byte[][]>();
            }
            _invokes[oid][property] = value;
        }

        private void Add(string oid, params object[] properties)
        {
            Dictionary<PropType, object> o = new Dictionary<PropType, object>();
            for (int i = 0; i < properties.Length; i += 2)
            {
                o[(PropType)properties[i]] = properties[i + 1];
            }
            _objects[oid] = o;
        }

        private void AddDevice(string d, string name, string version)
        {
            const int visible = (int)ParamMask.ENABLE;
            Add(d, PropType.OBJTYPE, (int)ObjType.Device, PropType.NAME, name, PropType.DEVSTATE, (int)DeviceState.Managed,
                PropType.VERSION, version, PropType.SERIALNUM, "SN-" + d, PropType.CUSTOMNAME, "", PropType.DEVFEATURES, 1);
            Invoke(d, PropType.DEVFEATURE_INFO, Encoding.UTF8.GetBytes("HELP:HTTP:127.0.0.1/help"));
            Invoke(d, PropType.DEVICE_INFO, Encoding.UTF8.GetBytes(name + " information"));
            Invoke(d, PropType.DEV_L2DICT, Encoding.UTF8.GetBytes(name), Encoding.UTF8.GetBytes("Settings"), Encoding.UTF8.GetBytes("Inputs"));
            // Parameter tree: next folder 1, its parameters 0, 1, 2; leaf to folder 2 beside it, its table 3.
            Invoke(d, PropType.DEV_UI_TOPOLOGY, new byte[] { 0x24, 0, 0, 0, 1, 0x21, 0, 0, 0, 0, 0x31, 0, 0, 0, 1, 0x31, 0, 0, 0, 2, 0x14, 0, 0, 0, 2, 0x21, 0, 0, 0, 3 });
            Invoke(d, PropType.PARAM_TOPOLOGY, new byte[] { 0, 0, 0, 0 });
            // Priority 6-10 is critical, 1-5 a warning; trigger and clear in tenths.
            AddAlarm(d + ".1.1", "Input loss", 8, 0);
            AddAlarm(d + ".1.2", "Temperature", 3, 0);
            AddAlarm(d + ".1.3", "Service", 1, (int)AlarmMask.HIDDEN);

            Add(d + ".0.0", PropType.OBJTYPE, (int)ObjType.Integer, PropType.NAME, "Gain", PropType.PARAMFLAGS, visible,
                PropType.INTVALUE, 10, PropType.RANGELOW, -20, PropType.RANGEHIGH, 100, PropType.PRECISION, 0, PropType.UNITS, "dB");
            Add(d + ".0.1", PropType.OBJTYPE, (int)ObjType.Enum, PropType.NAME, "Mode", PropType.PARAMFLAGS, visible,
                PropType.INTVALUE, 1, PropType.ENUMREF, 0, PropType.ENUMENABLELIST, new[] { 0, 1, 2 });
            Add(d + ".2.0", PropType.OBJTYPE, (int)ObjType.EnumType, PropType.ENUMLABELS, new[] { "Off", "On", "Auto" });
            Add(d + ".0.2", PropType.OBJTYPE, (int)ObjType.String, PropType.NAME, "Label", PropType.PARAMFLAGS, visible,
                PropType.STRVALUE, name, PropType.STRMAXLEN, 32);

            string t = d + ".0.3";
            Add(t, PropType.OBJTYPE, (int)ObjType.ParamTable, PropType.NAME, "Inputs", PropType.PARAMFLAGS, visible,
                PropType.NUMOBJ, 4, PropType.KEY_NAMES, new[] { "Input" }, PropType.MAX_TABLE_ENTRIES, 8, PropType.CHILD_TABLE_IDS, new[] { 4 });
            Invoke(t, PropType.TABLE_GET_CHILD_NAME, Encoding.UTF8.GetBytes("Input details"));
            // Rows 0, 1 and 3 exist, row 2 does not.
            Invoke(t, PropType.TABLE_ROW_TOPOLOGY, new byte[] { 1, 1, 0, 1 });
            Add(t + ".0", PropType.OBJTYPE, (int)ObjType.KeyColumn);
            Add(t + ".1", PropType.OBJTYPE, (int)ObjType.IntColumn, PropType.NAME, "Level");
            Add(t + ".2", PropType.OBJTYPE, (int)ObjType.EnumColumn, PropType.NAME, "State", PropType.ENUMREF, 0);
            Add(t + ".3", PropType.OBJTYPE, (int)ObjType.StrColumn, PropType.NAME, "Source");
            foreach (int r in new[] { 0, 1, 3 })
            {
                Add(t + ".0." + r, PropType.OBJTYPE, (int)ObjType.KeyColumnElem, PropType.PARAMFLAGS, visible, PropType.KEY_VALUES, new[] { r + 1 });
                Add(t + ".1." + r, PropType.OBJTYPE, (int)ObjType.IntColumnElem, PropType.PARAMFLAGS, visible,
                    PropType.INTVALUE, 10 * r, PropType.RANGELOW, 0, PropType.RANGEHIGH, 100);
                Add(t + ".2." + r, PropType.OBJTYPE, (int)ObjType.EnumColumnElem, PropType.PARAMFLAGS, visible, PropType.INTVALUE, r % 3, PropType.ENUMENABLELIST, new[] { 0, 1, 2 });
                Add(t + ".3." + r, PropType.OBJTYPE, (int)ObjType.StrColumnElem, PropType.PARAMFLAGS, visible, PropType.STRVALUE, "Source " + r);
            }

            string c = d + ".0.4";
            Add(c, PropType.OBJTYPE, (int)ObjType.ParamTable, PropType.NAME, "Input details", PropType.PARAMFLAGS, visible,
                PropType.NUMOBJ, 2, PropType.KEY_NAMES, new[] { "Input" }, PropType.MAX_TABLE_ENTRIES, 8);
            Invoke(c, PropType.TABLE_ROW_TOPOLOGY, new byte[] { 1, 1 });
            Add(c + ".0", PropType.OBJTYPE, (int)ObjType.KeyColumn);
            Add(c + ".1", PropType.OBJTYPE, (int)ObjType.StrColumn, PropType.NAME, "Detail");
            foreach (int r in new[] { 0, 1 })
            {
                Add(c + ".0." + r, PropType.OBJTYPE, (int)ObjType.KeyColumnElem, PropType.PARAMFLAGS, visible, PropType.KEY_VALUES, new[] { r + 1 });
                Add(c + ".1." + r, PropType.OBJTYPE, (int)ObjType.StrColumnElem, PropType.PARAMFLAGS, visible, PropType.STRVALUE, "Detail " + r);
            }
        }

        private void AddAlarm(string oid, string name, int priority, int flags)
        {
            Add(oid, PropType.OBJTYPE, (int)ObjType.Alarm, PropType.NAME, name, PropType.ALARMACTIVE, 0, PropType.EVENTPRIORITY, priority,
                PropType.ALARMACK, 0, PropType.MUTEOBJECT, 0, PropType.HYSTRIGGER, 125, PropType.HYSCLEAR, 100, PropType.DISABLEALARM, 0,
                PropType.ALARMCOUNT, 0, PropType.ALARMFLAGS, flags);
        }

        // System topology record: 4-byte object id, 6 status bytes, 2-byte name length, name.
        private static byte[] SystemRecord(int objectId, string name)
        {
            byte[] n = Encoding.UTF8.GetBytes(name);
            return Concat(Int32(objectId), new byte[6], Int16(n.Length), n);
        }

        // Frame topology record: 4-byte frame index, 4 unused bytes, 4-byte product family, 4-byte
        // product id, 2-byte length and version, 2-byte length and name.
        private static byte[] FrameRecord(int index, int family, int product, string version, string name)
        {
            byte[] v = Encoding.UTF8.GetBytes(version), n = Encoding.UTF8.GetBytes(name);
            return Concat(Int32(index), new byte[4], Int32(family), Int32(product), Int16(v.Length), v, Int16(n.Length), n);
        }

        private static byte[] Int32(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static byte[] Int16(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
