/*
 * Wraps an IDevice with major and minor alarm counts, and implementers must support both generic
 * and non-generic comparison.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    public interface IMonitoredDevice : IComparable<IMonitoredDevice>, IComparable
    {
        IDevice Device { get; }
        int MajorAlarmCount { get; }
        int MinorAlarmCount { get; }
    }
}
