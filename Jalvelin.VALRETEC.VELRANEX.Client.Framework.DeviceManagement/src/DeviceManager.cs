/*
 * Routes device requests to protocol adapters kept in a dictionary keyed by device type. Callers
 * register adapters in Adapters and then use the singleton. Each call picks an adapter through
 * GetAdapter and forwards to it; when none is found it does nothing or returns null or false.
 * Cancel, Assign and Poll carry no request type and go to the Ccsp adapter, while Terminate shuts
 * down every registered adapter.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class DeviceManager
    {
        public enum DeviceType
        {
            Ccsp,
            VelranexFtp,
            Hdmp
        }
        
        /// <summary>
        /// Filled by callers. A missing key or a null value both count as no adapter in every
        /// method below.
        /// </summary>
        public Dictionary<DeviceType, IProtocalAdapter> Adapters;

        protected DeviceManager() 
        {

            Adapters = new Dictionary<DeviceType,IProtocalAdapter>();
        }

        private static DeviceManager _instance;
        /// <summary>
        /// Created lazily on first read. DeviceManagerEx.Instance uses its own static field, so it
        /// is a different object with its own Adapters, and adapters registered on one are not seen
        /// through the other.
        /// </summary>
        public static DeviceManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DeviceManager();

                return _instance;
            }
        }

        /// <summary>
        /// The file-transfer request types go to VelranexFtp and the three Hdmp types go to Hdmp.
        /// Everything else, including RequestType.None, goes to Ccsp. Returns null when that
        /// adapter is not registered.
        /// </summary>
        protected IProtocalAdapter GetAdapter(RequestType reqType)
        {
            IProtocalAdapter adp = null;

            if ((reqType == RequestType.VelranexFtpGet) || (reqType == RequestType.VelranexFtpPut) || (reqType == RequestType.VelranexFtpUpgrade) || (reqType == RequestType.VelranexFtpCmd) ||
                (reqType == RequestType.VelranexFtpConnect) || (reqType == RequestType.VelranexFtpDisconnect) || (reqType == RequestType.VelranexFtpDelete) || (reqType == RequestType.VelranexFtpMDir) ||
                (reqType == RequestType.velranexFtpList))           
            {
                Adapters.TryGetValue(DeviceType.VelranexFtp, out adp);
            }
            else if ((reqType == RequestType.HdmpGet) || (reqType == RequestType.HdmpSet)|| (reqType == RequestType.HdmpConnect))
            {
                Adapters.TryGetValue(DeviceType.Hdmp, out adp);
            }
            else
            {
                Adapters.TryGetValue(DeviceType.Ccsp, out adp);
            }


            return adp;
        }

        public IRequestSession CreateRequestSession(RequestType rt, ResponseCallback2 callback, ResponseErrorCallback onError)
        {
            var adp = GetAdapter(rt);
            if (adp != null)
            {
                return adp.CreateRequestSession(callback, onError);
            }
            else
            {
                return null;
            }
            
        }


        public void Request(RequestContext rc)
        {
            // For example, an argument of RequestType.HdmpSet selects the Hdmp adapter. If only
            // Ccsp is registered, the request is dropped without error.
            var adp = GetAdapter(rc.Argument.RequestType);
            if (adp != null)
            {
                adp.Request(rc);
            }
        }

        public void Request(IEnumerable<RequestContext> rcList)
        {
            // Each context is routed on its own, so one list can reach several adapters. A null
            // list throws when enumerated.
            foreach (RequestContext rc in rcList)
            {
                Request(rc);
            }
        }

        public void CancelRequest(Object userToken)
        {
            // RequestType.None falls through to the Ccsp adapter, which also serves Assign and
            // Poll.
            var adp = GetAdapter(RequestType.None);
            if (adp != null)
            {
                adp.CancelRequest(userToken);
            }
        }

        public bool Assign(string uri, object value, bool isRelativeValueChange = false, string propertyName = null)
        {
            var adp = GetAdapter(RequestType.None);
            if (adp != null)
            {
                return adp.Assign(uri, value, isRelativeValueChange, propertyName);
            }
            else
            {
                return false;
            }
        }


        public bool Poll(string uri, string propertyName)
        {
            var adp = GetAdapter(RequestType.None);

            if (adp != null)
            {
                return adp.Poll(uri, propertyName);
            }
            else
            {
                return false;
            }
        }

        public void Terminate()
        {
            // The adapters stay in the dictionary after Terminate.
            foreach (var kvp in Adapters)
            {
                if (kvp.Value != null)
                {
                    kvp.Value.Terminate();
                }
            }
        }
    }
}
