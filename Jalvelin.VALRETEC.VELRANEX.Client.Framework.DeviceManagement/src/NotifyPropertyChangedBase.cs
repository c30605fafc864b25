/*
 * Base for objects that report property changes through INotifyPropertyChanged, raising
 * PropertyChanged with itself as sender.
 */
using System.ComponentModel;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        #region Query
        /// <summary>
        /// True when at least one handler is subscribed to PropertyChanged.
        /// </summary>
        public bool HasBinding()
        {
            return PropertyChanged != null;
        }
        #endregion

        #region INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
