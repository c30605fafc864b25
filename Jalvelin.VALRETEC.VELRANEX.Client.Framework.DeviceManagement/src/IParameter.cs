using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The view can use this to pick an input control. None is 0 and means no preference.
    /// </summary>
    public enum ControlType
    {
        None = 0,
        EditBox = 1,
        Button = 2,
        PushButton = 3,
        IpEditBox = 4,
        LedDisplay = 5,
        RadioButton = 6,
        CheckBox = 7,
        ListBox = 8,
        ComboBox = 9,
		PasswordBox = 10,
		HyperlinkButton = 11,
		EditableListNoButton = 12
    }

    /// <summary>
    /// Base class of any parameter type
    /// </summary>
    public interface IParameter : INotifyPropertyChanged
    {
        string Uri { get; }
        string Name { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsReadOnly { get; }
        ControlType PreferControlType { get; }

        // this is the value set by user from User interface,
        // will be displayed to user, and send to device
        object Value { get; }

        // This is the value sent from device as is
        // object as this could be integer or string
		object DisplayValue { get; }
		/// <summary>
		/// The command that applies a value change from the view.
		/// </summary>
		ICommand ChangeValueCommand { get; }
		/// <summary>
		/// A noisy parameter is polled while shown; the CCSP model marks none, so the default is false.
		/// </summary>
		bool IsNoisy { get { return false; } }
		/// <summary>
		/// True while a synchronous set of this parameter runs; the CCSP model runs none, so the default is false.
		/// </summary>
		bool IsSyncSetInProgress { get { return false; } }
    }
}
