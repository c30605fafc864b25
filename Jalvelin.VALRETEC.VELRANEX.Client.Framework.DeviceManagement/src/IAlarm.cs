using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The numbers rise with severity: Good 0, Warning 1, Critical 2.
    /// </summary>
    public enum AlarmLevel
    {
        Good = 0,
        Warning = 1,
        Critical = 2
    }

    /// <summary>
    /// Names which alarm property changed; each member matches an IAlarm property.
    /// </summary>
    public enum AlarmPropertyType
    {
        None = 0,
        Id = 1,
        Name = 2,
        ErrorLevel = 3,
        Disable = 4,
        Priority = 5,
        Acknowledge = 6,
        Active = 7
    }

    /// <summary>
    /// Raises PropertyChanged so views can update when alarm properties change.
    /// </summary>
    public interface IAlarm : INotifyPropertyChanged
    {
        string Uri { get; }
        string Name { get; }
        bool Active { get; }
        int Id { get; }
        IDevice Device { get; }
        // A SolidColorBrush, typed object so the model loads where WPF does not (the views bind it).
        object AlarmRowColor { get; }
        bool PriorityOrErrorLevelChanged { get; }

        AlarmLevel ErrorLevel { get; }

        /// <summary>
        /// how many times an alarm occurs
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Data and TimeIssued are plain strings; no format is imposed here.
        /// </summary>
        string Data { get; }
        string TimeIssued { get; }
        int Priority { get; }
        /// <summary>
        /// Trigger and Clear are thresholds held as doubles, unlike the integer Priority.
        /// </summary>
        double Trigger { get; }
        double Clear { get; }        
        bool Disable { get;}
        /// <summary>
        /// 0 if disable is false, 1 if true.
        /// </summary>
        int DisableInt { get; }
        bool Acknowledge { get; }
        bool Mute { get; }
        /// <summary>
        /// Hidden from the alarm views (the HIDDEN bit of the alarm's flags).
        /// </summary>
        bool Hidden { get; }
    }
}
