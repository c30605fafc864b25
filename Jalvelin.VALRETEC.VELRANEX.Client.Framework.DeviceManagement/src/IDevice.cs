using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Unknown is 0, the default of a state that was never reported; the other members take 1, 2,
    /// 3 ... in declaration order. The frame reports its state (DEVSTATE) as one of these numbers.
    /// </summary>
    public enum DeviceState
    {
        Unknown = 0,

        Inactive,

        // local user is connected to the device
        Active,

        LocalActive,

        FailSafe,

        Discovered,

        Managed,

        Unmanaged,

        NotConnected,

        // states the views test for, as the frame reports them
        Unlicensed,
        postInProgress,
        postFailed,
        written
    }

    public enum DeviceType
    {
        None = 0,
        Frame = 1,
        Module = 2
    }

    /// <summary>
    /// The order here differs from AlarmLevel. Critical is 1 and Warning is 2, so do not cast one
    /// enum to the other.
    /// </summary>
    public enum DeviceActiveAlarmState
    {
        None = 0,
        Critical,
        Warning
    }

    /// <summary>
    /// A node of the device tree; it raises PropertyChanged when its properties change.
    /// </summary>
    public interface IDevice : INotifyPropertyChanged
    {
        int ObjectId { get; }

        int ProductFamily { get; }

        int ProductId { get; }

        string Version { get; }

        string Uri { get; }

        /// <summary>
        /// proper display name of this device: used for platform to show device name inside tree node
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Only for Gse.Application to use
        /// </summary>
        string CustomName { get; }

        /// <summary>
        /// Only for Gse.Application to use: this one should be displayed in device tree and all
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// one of DeviceState, as the device last reported it
        /// </summary>
        DeviceState State { get; }

        /// <summary>
        /// Generic all properties sent from manager. These properties are sent when device is constructed
        /// examples: ProductFamily, ProductType, ParamID, AdvancedParamID, ProgramID, etc
        /// </summary>
        IDictionary<string, object> PropertyMap { get; }

        /// <summary>
        /// Helper function
        /// </summary>
        /// <returns></returns>
        DeviceType Type();

        /// <summary>
        /// Sets the name the client shows for this device (DisplayName follows it).
        /// </summary>
        void UpdateCustomName(string customName);

        /// <summary>
        /// Active alarm state of the device
        /// </summary>
        DeviceActiveAlarmState ActiveAlarmState { get; }
    }
}
