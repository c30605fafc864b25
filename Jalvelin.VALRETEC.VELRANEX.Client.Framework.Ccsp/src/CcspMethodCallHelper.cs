/*
 * Runs device method calls through a CcspClient and reports each outcome through a callback.
 * Execute checks its arguments, finds the device in the data model, maps the command name to a
 * PropType, sends an Invoke request under a fresh transaction id and records the device and
 * command in a map keyed by that id. MethodCallResponseHandler, which is passed to Send, takes the
 * entry out of the map and calls the callback with an error message or null. The map is the only
 * shared state, and every access to it is locked.
 */
using System;
using System.Collections.Generic;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;


namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    internal class CcspMethodCallHelper
    {
        private CcspClient _ccspClient;
        private OnMethodCallComplete _OnMethodCallComplete;
        private AppModel.Model _dataModel;

        public CcspMethodCallHelper(AppModel.Model dataModel, CcspClient ccspClient, OnMethodCallComplete callback)
        {
            _ccspClient = ccspClient;
            _OnMethodCallComplete = callback;
            _dataModel = dataModel;
        }

        /// <summary>
        /// Pending calls by transaction id; an entry lives from a successful Send until the first
        /// response carrying that id.
        /// </summary>
        private Dictionary<int, QueryContext> _queryContextMap = new Dictionary<int, QueryContext>();

        /// <summary>
        /// Returns false for empty arguments, an unknown device, an unsupported command or a failed
        /// Send; true only means the request went out, and the result arrives later through the
        /// callback.
        /// </summary>
        public bool Execute(string deviceUri, string command, object commandArgs)
        {
            if (string.IsNullOrEmpty(deviceUri) || string.IsNullOrEmpty(command))
            {
                if (Log.CanWrite(LogDictionary.Category.General))
                {
                    Log.Write(LogDictionary.Category.General, string.Format("CcspMethodCallHelper:Execute()-> Bad arguments Device Uri = [{0}], Method name = [{1}]", deviceUri, command));
                }
                return false;
            }

            Devices.Device device = _dataModel.Retrieve<Devices.Device>(deviceUri);

            if (device == null)
                return false;

            // Only MethodCommand.FactoryRecall maps to a property; any other command leaves
            // propType at NULL and is refused.
            PropType propType = PropType.NULL;
            if (command == MethodCommand.FactoryRecall)
            {
                propType = PropType.FACTORYRECALL_METHOD;
            }

            if (propType == PropType.NULL)
                return false;

            // The context is added while the lock is still held, so a response handled on another
            // thread waits for it instead of finding no entry.
            lock (_queryContextMap)
            {
                int transaction = _ccspClient.NewTransactionId();
                // The URI is split on ':' into the segments passed to Send; "a:b" becomes
                // ["a","b"].
                if(_ccspClient.Send(transaction, deviceUri.Split(':'), CmdType.Invoke, propType, commandArgs, MethodCallResponseHandler))
                {
                    QueryContext queryContext = new QueryContext(device, command);
                    _queryContextMap.Add(transaction, queryContext);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private void MethodCallResponseHandler(string deviceUri, PropertyDictionary properties, int transactionId)
        {
            if (properties.ContainsKey(PropType.SERVER_PRESET_LIST.ToString()))
            {
                //this is properties of a device changed and should not be processed by this method
                return;
            }
            QueryContext queryContext;
            Devices.Device device = null;
            lock (_queryContextMap)
            {
                // Unknown ids, including repeats of one already handled, are dropped, and removing
                // the entry lets the callback run at most once per transaction.
                if (!_queryContextMap.TryGetValue(transactionId, out queryContext))
                    return;
                device = queryContext.ModelDevice;
                _queryContextMap.Remove(transactionId);
            }

            if (device == null)
                return;

            byte error;
            // An ERROR property (the error fragment's code) counts as failure. The callback gets a
            // message in that case, and null on success.
            if (properties.TryGetValue<byte>(PropType.ERROR.ToString(), out error))
            {
                _OnMethodCallComplete(device.Uri, queryContext.Command, ErrorMethodCall.Format(queryContext.Command));
            }
            else
            {
                _OnMethodCallComplete(device.Uri, queryContext.Command, null);
            }
        }

        /// <summary>
        /// Logs every pending call's device URI and command, holding the lock so the map cannot
        /// change during the loop.
        /// </summary>
        public void Dump()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder(1024);
            buf.Append("Dumping CcspMethodCallHelper");
            {
                lock (_queryContextMap)
                    foreach (KeyValuePair<int, QueryContext> item in _queryContextMap)
                        buf.AppendFormat("\n\tDevice-Uri: {0} Command{1}", item.Value.ModelDevice.Uri, item.Value.Command);
            }
            Log.Write(LogDictionary.Category.General, buf.ToString());
        }
        private class ErrorMethodCall
        {
            public static string Format(string command)
            {
                return string.Format("Method call failed: {0}.", command);
            }
        }

        private class QueryContext
        {
            public QueryContext(Devices.Device device, string command)
            {
                ModelDevice = device;
                Command = command;
            }

            public Devices.Device ModelDevice
            {
                get;
                set;
            }

            public string Command
            {
                get;
                set;
            }
        }
    }
}
