/*
 * Extends the device manager with calls that need the extended adapter interface: assigning a
 * string for a request type and adding or removing connect and result handlers. Each method finds
 * the adapter by request type through the inherited routing and casts it to IProtocalAdapterEx.
 * When the adapter is missing or lacks that interface, the call does nothing and Assign returns
 * false.
 */
using System.Windows;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class DeviceManagerEx : DeviceManager
    {
        private static DeviceManagerEx _instance;
        /// <summary>
        /// Hides the base Instance with a separate, lazily created object. Use this property, not
        /// DeviceManager.Instance, to reach the extended methods and the adapters registered on it.
        /// </summary>
        public static new DeviceManagerEx Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DeviceManagerEx();

                return _instance;
            }
        }

        public bool Assign(RequestType rt, string rst)
        {
            bool ret = false;

            IProtocalAdapterEx adp = GetAdapter(rt) as IProtocalAdapterEx;
            if (adp != null)
            {
                ret = adp.Assign(rt, rst);
            }
         
            return ret;
        }

        public bool Assign(RequestType rt, string rst, InputArgs args)
        {
            bool ret = false;

            IProtocalAdapterEx adp = GetAdapter(rt) as IProtocalAdapterEx;
            if (adp != null)
            {
                ret = adp.Assign(rt, rst, args);
            }

            return ret;
        }

        public void AddConnectCallback(ConnectHandler connectHandler)
        {
            // HdmpConnect only selects the Hdmp adapter, so all four callback methods act on that
            // adapter.
            IProtocalAdapterEx adp = GetAdapter(RequestType.HdmpConnect) as IProtocalAdapterEx;
            if (adp != null)
            {
                adp.AddConnectCallback(connectHandler);
            }
        }

        public void AddResultCallback(ResultHandler resultHandler)
        {
            IProtocalAdapterEx adp = GetAdapter(RequestType.HdmpConnect) as IProtocalAdapterEx;
            if (adp != null)
            {
                adp.AddResultCallback(resultHandler);
            }
        }

        public void RemoveResultCallback(ResultHandler resultHandler)
        {
            IProtocalAdapterEx adp = GetAdapter(RequestType.HdmpConnect) as IProtocalAdapterEx;
            if (adp != null)
            {
                adp.RemoveResultCallback(resultHandler);
            }
        }

        public void RemoveConnnectCallback(ConnectHandler connectHandler)
        {
            IProtocalAdapterEx adp = GetAdapter(RequestType.HdmpConnect) as IProtocalAdapterEx;
            if (adp != null)
            {
                adp.RemoveConnectCallback(connectHandler);
            }
        }
    }
}
