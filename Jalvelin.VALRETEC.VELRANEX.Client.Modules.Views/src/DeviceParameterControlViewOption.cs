/*
 * Pairs a display name with the user control it shows, as one selectable parameter view; only code
 * in this assembly can construct one, and neither value changes afterwards.
 */
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public class DeviceParameterControlViewOption : ISwitchableParameterControlView
    {
        public string Name { get; private set; }

        public UserControl View { get; private set; }

        internal DeviceParameterControlViewOption(string name, UserControl view)
        {
            Name = name;
            View = view;
        }
    }
}
