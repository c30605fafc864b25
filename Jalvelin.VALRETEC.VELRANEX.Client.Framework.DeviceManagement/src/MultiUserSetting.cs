/*
 * Maps a string key to each IUserSetting and adds no members to Dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class MultiUserSetting : Dictionary<string, IUserSetting>
    {

    }
}
