/*
 * Carries a slot number and that slot's custom name parameter to handlers of a custom name event;
 * both values are set only in the constructor.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public class DeviceCustomNameEventArgs : EventArgs
    {
        public int SlotId { get; private set; }
        public IParameterString DeviceCustomName { get; private set; }

        public DeviceCustomNameEventArgs(int slotId, IParameterString param)
        {
            SlotId = slotId;
            DeviceCustomName = param;
        }
    }
}
