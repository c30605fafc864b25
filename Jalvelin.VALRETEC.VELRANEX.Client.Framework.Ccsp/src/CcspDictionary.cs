using System;
using System.Collections.Generic;
using System.Linq;

using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
  /// <summary>
  /// Maps protocol property codes to display keys; only entries added through Add can also be
  /// mapped back.
  /// </summary>
  internal static class CcspDictionary
  {
    static Dictionary<PropType, string> propToStr;
    static Dictionary<string, PropType> strToProp;

    static CcspDictionary()
    { 
     // Ccsp To String
      propToStr = new Dictionary<PropType, string>();
      strToProp = new Dictionary<string, PropType>();
      // Device bindings
      Add(PropType.CUSTOMNAME, BindingDictionary.Device.CustomName);
      // These go one way only, because several codes share a key (INTVALUE and STRVALUE both give
      // Parameter.Value) and a reverse Add would throw on the duplicate.
      propToStr.Add(PropType.DEVSTATE, BindingDictionary.Device.State);
      propToStr.Add(PropType.VERSION, BindingDictionary.Device.Version);
      propToStr.Add(PropType.PRODUCTFAMILY, BindingDictionary.Device.ProductFamily);
      propToStr.Add(PropType.PRODUCTID, BindingDictionary.Device.ProductId);
      propToStr.Add(PropType.SERIALNUM, BindingDictionary.Device.SerialNumber);
      propToStr.Add(PropType.LICENSEKEY, BindingDictionary.Device.LicenseKey);
      propToStr.Add(PropType.OPTIONS, BindingDictionary.Device.Options);
      propToStr.Add(PropType.IFVERSION, BindingDictionary.Device.FirmwareVersion);
      propToStr.Add(PropType.DEVICE_INFO, BindingDictionary.Device.DeviceInfo);

      // Parameter bindings
      propToStr.Add(PropType.NAME, BindingDictionary.Parameter.Name);
     
      propToStr.Add(PropType.INTVALUE, BindingDictionary.Parameter.Value);
      propToStr.Add(PropType.STRVALUE, BindingDictionary.Parameter.Value);
      propToStr.Add(PropType.UNITS, BindingDictionary.ParameterRange.Units);
      propToStr.Add(PropType.RANGELOW, BindingDictionary.ParameterRange.Minimum);
      propToStr.Add(PropType.RANGEHIGH, BindingDictionary.ParameterRange.Maximum);
      propToStr.Add(PropType.PRECISION, BindingDictionary.ParameterRange.Decimal);
      propToStr.Add(PropType.ENUMENABLELIST, BindingDictionary.ParameterEnum.EnumEnable);
      propToStr.Add(PropType.ENUMLABELS, BindingDictionary.ParameterEnum.EnumLabels);
      propToStr.Add(PropType.KEY_NAMES, BindingDictionary.ParameterTable.KeyNames);
      propToStr.Add(PropType.KEY_VALUES, BindingDictionary.ParameterTable.KeyValues);
      propToStr.Add(PropType.MAX_TABLE_ENTRIES, BindingDictionary.ParameterTable.MaxTableEntries);
      propToStr.Add(PropType.CHILD_TABLE_IDS, BindingDictionary.ParameterTable.ChildTableIds);
      propToStr.Add(PropType.PARENT_TABLE_ID, BindingDictionary.ParameterTable.ParentTableId);
      
      // Alarm bindings
      Add(PropType.HYSTRIGGER, BindingDictionary.Alarm.Trigger);
      Add(PropType.HYSCLEAR, BindingDictionary.Alarm.Clear);
      Add(PropType.EVENTPRIORITY, BindingDictionary.Alarm.Priority);
      Add(PropType.ALARMACK, BindingDictionary.Alarm.Acknowledge);
      Add(PropType.DISABLEALARM, BindingDictionary.Alarm.Disable);
      propToStr.Add(PropType.ALARMDATA, BindingDictionary.Alarm.Data);
      // Alarm
      Add(PropType.MUTEOBJECT, BindingDictionary.Alarm.Mute);
      propToStr.Add(PropType.ALARMACTIVE, BindingDictionary.Alarm.Active);
      propToStr.Add(PropType.ALARMCOUNT, BindingDictionary.Alarm.Count);

    }

    // Ccsp To String
    private static void Add(PropType property, string key)
    {
      // Both maps are filled together so the pair stays a one-to-one mapping; a repeated code or
      // key throws in the static constructor.
      propToStr.Add(property, key);
      strToProp.Add(key, property);
    }

    /// <summary>
    /// Convert CCSP Property Type to Framework keyotype
    /// </summary>
    /// <param name="property">Ccsp property type</param>
    /// <returns>Framework Keytype</returns>
    public static string PropToStr(PropType property)
    {

      // Unmapped codes fall back to the enum name, so a key lookup still yields a stable string.
      if (propToStr.ContainsKey(property))
        return propToStr[property];

      else
        return property.ToString();
    }

    /// <summary>
    /// Convert Framework key to Ccsp Property Type
    /// </summary>
    /// <param name="property">Framework key type</param>
    /// <returns>Ccsp Property Type; if no match, the key is parsed as a property type name</returns>
    public static PropType StrToProp(string property)
    {
      // An unknown key is parsed as an enum name ignoring case; a key matching no name makes
      // Enum.Parse throw, and a null key throws too.
      if (strToProp.ContainsKey(property))
        return strToProp[property];
      else
        return (PropType)Enum.Parse(typeof(PropType), property, true);
    }
  }
}
