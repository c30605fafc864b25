/*
 * Collects the names of selected alarm items for display: the first name is shown alone, and from
 * the second name on, DisplayName switches to a fixed multi-selection text while Names lists the
 * names one per line. Clear resets the count and both texts, and each setter raises its change
 * notification.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public class AlarmTag : NotifyPropertyChangedBase
    {
        private String _displayName;
        private String _names;
        private int _count;

        public String DisplayName
        {
            get { return _displayName; }
            set 
            { 
                _displayName = value;
                NotifyPropertyChanged(BindingDictionary.AlarmPanel.DisplayName);
            }
        }

        public String Names
        {
            get { return _names; }
            set 
            { 
                _names = value;
                NotifyPropertyChanged(BindingDictionary.AlarmPanel.Names);
            }
        }

        public void Clear()
        {
            _count = 0;
            DisplayName = "";
            Names = "";
        }

        public void AddName(String name)
        {
            _count++;

            if (_count == 1)
            {
                DisplayName = name;
                Names = name;
            }
            else if (_count > 1)
            {
                DisplayName = "MultiSelection...";
                // Names holds at most 20 names; the 21st adds a "\n..." marker, and later names
                // only raise the count.
                if (_count <= 21)
                {
                    if (_count == 21)
                    {
                        Names += "\n...";
                    }
                    else
                    {
                        Names = Names + "\n" + name;
                    }
                }
            }
        }
    }
}
