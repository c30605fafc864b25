// Stand-in for the frame's presets and methods (part of CcspFrame): the invokes whose answer
// depends on the frame's state. Server presets are invoked on the system object "1" with the
// arguments the client sends (a preset set: "Slot<n>" for module n, "Sys" for the system, "Slot"
// for all modules; then the id and the name): a preset is a snapshot of the set's parameter values
// (cells included), listed as "<set>,<id>,<name>"; load restores the values. PRESET_READ on a
// device answers its values as bytes (lines "<oid>\t<I|S>\t<value>"), PRESET_WRITE sets them again.
// ALARM_TOPOLOGY lists a device's alarms with their flags as they are now.
// FACTORYRECALL_METHOD on a module restores its values at start; the frame controller has none.
// Something that does not exist is answered with null (the protocol's error).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;

namespace Frame
{
    public sealed partial class CcspFrame
    {
        private static readonly string[] Devices = { "1.0.0", "1.0.1", "1.0.2" };

        private sealed class Preset
        {
            public string Set;
            public int Id;
            public string Name;
            public string Created;
            public Dictionary<string, KeyValuePair<PropType, object>> Values;
        }

        private readonly Dictionary<string, KeyValuePair<PropType, object>> _defaults;
        private readonly List<Preset> _presets = new List<Preset>();
        private int _lastPresetId;

        /// <summary>
        /// The answer of an invoke with its arguments, or null for the protocol's error; the
        /// objects whose value it changed are added to changed.
        /// </summary>
        public byte[][] Call(string oid, PropType property, byte[][] arguments, List<string> changed)
        {
            string[] a = (arguments ?? new byte[0][]).Select(b => Encoding.UTF8.GetString(b)).ToArray();
            lock (_objects)
            {
                Preset preset = a.Length > 1 ? _presets.FirstOrDefault(p => p.Set == a[0] && p.Id.ToString() == a[1]) : null;
                switch (property)
                {
                    case PropType.SERVER_PRESET_LIST:
                        return a.Length > 0 ? _presets.Where(p => p.Set == a[0] || a[0] == "Slot" && p.Set.StartsWith("Slot")).Select(Record).ToArray() : null;
                    case PropType.SERVER_PRESET_SAVE:
                        if (a.Length < 3 || Members(a[0]) == null)
                        {
                            return null;
                        }
                        preset = new Preset { Set = a[0], Id = ++_lastPresetId, Name = a[2], Created = DateTime.Now.ToString("s"), Values = Values(Members(a[0])) };
                        _presets.Add(preset);
                        return new[] { Record(preset) };
                    case PropType.SERVER_PRESET_LOAD:
                        if (preset != null)
                        {
                            changed.AddRange(Restore(preset.Values));
                        }
                        return preset == null ? null : new[] { Record(preset) };
                    case PropType.SERVER_PRESET_RENAME:
                        if (preset == null || a.Length < 3)
                        {
                            return null;
                        }
                        preset.Name = a[2];
                        return new[] { Record(preset) };
                    case PropType.SERVER_PRESET_DELETE:
                        return _presets.Remove(preset) ? new[] { Record(preset) } : null;
                    case PropType.SERVER_PRESET_METADATA:
                        return preset == null ? null : new[] { preset.Created, preset.Id.ToString(), preset.Name, "1.0" }.Select(Encoding.UTF8.GetBytes).ToArray();
                    case PropType.PRESET_READ:
                        return Devices.Contains(oid) ? new[] { Encoding.UTF8.GetBytes(String.Join("\n",
                            Values(new[] { oid }).Select(v => v.Key + "\t" + (v.Value.Key == PropType.INTVALUE ? "I" : "S") + "\t" + v.Value.Value))) } : null;
                    case PropType.PRESET_WRITE:
                        Dictionary<string, KeyValuePair<PropType, object>> values = Devices.Contains(oid) && a.Length == 1 ? Parse(oid, a[0]) : null;
                        if (values != null)
                        {
                            changed.AddRange(Restore(values));
                        }
                        return values == null ? null : new byte[0][];
                    case PropType.ALARM_TOPOLOGY:
                        return Devices.Contains(oid) ? _objects.Where(o => o.Key.StartsWith(oid + ".1.")).Select(o => Concat(Int32(int.Parse(o.Key.Substring(oid.Length + 3))),
                            Int32((int)o.Value[PropType.ALARMFLAGS]), Encoding.UTF8.GetBytes((string)o.Value[PropType.NAME]))).ToArray() : null;
                    case PropType.FACTORYRECALL_METHOD:
                        if (!Devices.Contains(oid) || oid == Devices[0])
                        {
                            return null;
                        }
                        changed.AddRange(Restore(_defaults.Where(v => v.Key.StartsWith(oid + ".")).ToDictionary(v => v.Key, v => v.Value)));
                        return new byte[0][];
                    default:
                        return Invoke(oid, property);
                }
            }
        }

        private static byte[] Record(Preset preset)
        {
            return Encoding.UTF8.GetBytes(preset.Set + "," + preset.Id + "," + preset.Name);
        }

        private static string[] Members(string set)
        {
            int slot;
            if (set == "Sys" || set == "Slot")
            {
                return Devices;
            }
            return set.StartsWith("Slot") && int.TryParse(set.Substring(4), out slot) && slot < Devices.Length ? new[] { Devices[slot] } : null;
        }

        /// <summary>
        /// The values (INTVALUE or STRVALUE) of the devices' parameters and cells.
        /// </summary>
        private Dictionary<string, KeyValuePair<PropType, object>> Values(IEnumerable<string> devices)
        {
            Dictionary<string, KeyValuePair<PropType, object>> values = new Dictionary<string, KeyValuePair<PropType, object>>();
            foreach (KeyValuePair<string, Dictionary<PropType, object>> o in _objects.Where(o => devices.Any(d => o.Key.StartsWith(d + ".0."))))
            {
                foreach (PropType p in new[] { PropType.INTVALUE, PropType.STRVALUE }.Where(o.Value.ContainsKey))
                {
                    values[o.Key] = new KeyValuePair<PropType, object>(p, o.Value[p]);
                }
            }
            return values;
        }

        /// <summary>
        /// Values read back from PRESET_READ bytes, or null when a line is not a value of the device.
        /// </summary>
        private Dictionary<string, KeyValuePair<PropType, object>> Parse(string device, string text)
        {
            Dictionary<string, KeyValuePair<PropType, object>> values = new Dictionary<string, KeyValuePair<PropType, object>>();
            int number;
            foreach (string[] line in text.Split('\n').Select(l => l.Split('\t')))
            {
                if (line.Length != 3 || !line[0].StartsWith(device + ".0.") || !_objects.ContainsKey(line[0]) || line[1] == "I" && !int.TryParse(line[2], out number))
                {
                    return null;
                }
                values[line[0]] = line[1] == "I" ? new KeyValuePair<PropType, object>(PropType.INTVALUE, int.Parse(line[2]))
                    : new KeyValuePair<PropType, object>(PropType.STRVALUE, line[2]);
            }
            return values;
        }

        /// <summary>
        /// Sets the values and gives the objects whose value changed.
        /// </summary>
        private List<string> Restore(Dictionary<string, KeyValuePair<PropType, object>> values)
        {
            List<string> changed = new List<string>();
            foreach (KeyValuePair<string, KeyValuePair<PropType, object>> v in values)
            {
                if (!Equals(_objects[v.Key][v.Value.Key], v.Value.Value))
                {
                    _objects[v.Key][v.Value.Key] = v.Value.Value;
                    changed.Add(v.Key);
                }
            }
            return changed;
        }
    }
}
