using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// The connection state of the adapter, answered to every Connect request. The adapter sets it
    /// from its client's status changes; listeners see the changes through PropertyChanged.
    /// </summary>
    public class CcspConnection : NotifyPropertyChangedBase, IConnection
    {
        private bool _isConnected;
        private string _message;

        public CcspConnection()
        {
        }

        public bool IsConnected { get { return _isConnected; } }

        public string Message { get { return _message; } }

        internal void SetConnection(bool isConnected)
        {
            if (_isConnected != isConnected)
            {
                _isConnected = isConnected;
                NotifyPropertyChanged(BindingDictionary.Connection.IsConnected);
            }
        }

        internal void SetMessage(string message)
        {
            if (_message != message)
            {
                _message = message;
                NotifyPropertyChanged(BindingDictionary.Connection.Message);
            }
        }
    }
}
