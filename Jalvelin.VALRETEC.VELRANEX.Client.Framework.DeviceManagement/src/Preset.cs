using System;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Object holds device object preset attributes.
    /// </summary>
    public class Preset : NotifyPropertyChangedBase, IPreset
    {
        /// <summary>
        /// Preset ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Preset name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Preset Metadata
        /// </summary>
        public string Metadata { get; set; }

        /// <summary>
        /// HCS URI of preset.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Id -1 marks a preset that has not been assigned an ID.
        /// </summary>
        public Preset()
        {
            Id = -1;
            Name = "";
            Metadata = "";
            Uri = "";
        }
    }

    /// <summary>
    /// Collects preset objects and sort them.
    /// </summary>
    public class PresetList : List<IPreset>
    {


        /// <summary>
        /// Hides List.Sort(). Calls made through a List&lt;IPreset&gt; reference still use the
        /// default comparer, not this one.
        /// </summary>
        public void Sort()
        {
            this.Sort(ComparePreset);
        }

        /// <summary>
        /// Null entries sort first. Two non-null presets compare by Name, and a null Name throws.
        /// </summary>
        private static int ComparePreset(IPreset x, IPreset y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (y == null)
                {
                    return 1;
                }
                else
                {
                    return x.Name.CompareTo(y.Name);
                }
            }
        }
    }
}
