/*
 * Runs one property query per alarm through a CcspClient and reports when each one finishes.
 * Execute finds the device and alarm in the model, registers a QueryContext under the alarm uri,
 * maps a new transaction id to that uri and sends a Query whose reply goes to
 * AlarmQueryResponseHandler. The handler checks the reply's transaction id against the uri, writes
 * the returned properties into the model, drops the context and calls the completion callback.
 * HandleDeviceInactive ends the pending queries of one device by reporting them complete with a
 * null alarm. Each of the two maps is guarded by a lock on that dictionary itself.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using System.Text;

using My = Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Alarms;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// CcspAlarmDiscoveryHelper implements logic for discovery of properties for alarms.
    /// </summary>
    class CcspAlarmDiscoveryHelper
    {
        private CcspClient _ccspClient;
        /// <summary>
        /// May be null; then HandleDeviceInactive does nothing and completed queries are not
        /// reported.
        /// </summary>
        private OnAlarmQueryComplete _OnAlarmQueryCompleted;
        private OnError _OnAlarmQueryError;

        private Ccsp.AppModel.Model _dataModel;

        /// <summary>
        /// Alarm uri as query context key
        /// </summary>
        private Dictionary<string, QueryContext> _queryContextMap;

        /// <summary>
        ///  txnId as index
        /// </summary>
        private Dictionary<int, string> _txnIdUriMap;

        /// <summary>
        /// Keeps the device with the alarm so the reply handler can refresh that device's active
        /// alarm state; both values are set only by the constructor.
        /// </summary>
        private class QueryContext
        {
            public IDevice Device
            {
                get;
                private set;
            }
            public IAlarm Alarm
            {
                get;
                private set;
            }

            public QueryContext(IDevice device, IAlarm alarm)
            {
                Device = device;
                Alarm = alarm;
            }
        }

        public CcspAlarmDiscoveryHelper(Ccsp.AppModel.Model model, CcspClient ccspClient, OnAlarmQueryComplete callback, OnError error)
        {
            _dataModel = model;
            _ccspClient = ccspClient;
            _OnAlarmQueryCompleted = callback;
            _OnAlarmQueryError = error;
            _queryContextMap = new Dictionary<string, QueryContext>();
            _txnIdUriMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// this helper only cares about on error events originate from specific device uri.
        /// </summary>
        public void HandleDeviceInactive(string deviceUri)
        {
            // Without a completion callback the device's pending contexts stay in the map.
            if (_OnAlarmQueryCompleted == null)
                return;

            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            List<string> removals = new List<string>();

            lock (_queryContextMap)
            {
                // find cross query context by alarm uri, regardless of txnid
                // need to notify alarms of the same device because their _queryContext get abandoned by us
                foreach (var pair in _queryContextMap)
                {
                    if (pair.Value.Device.Uri == deviceUri)
                    {
                        // The null third argument reports the alarm as finished with no result.
                        _OnAlarmQueryCompleted.Invoke(pair.Value.Alarm.Uri, RequestType.Alarm, null);
                        removals.Add(pair.Key);
                    }
                }

                foreach (string key in removals)
                {
                    _queryContextMap.Remove(key);
                }
            }
        }

        /// <summary>
        /// Writes every key of the context map in one log entry; those keys are alarm uris.
        /// </summary>
        public void Dump()
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append("Dumping CcspAlarmDiscoveryHelper");
            sb.AppendFormat("\n\tQueryContextMap");
            lock (_queryContextMap)
            {
                foreach (var pair in _queryContextMap)
                {
                    sb.AppendFormat("\n\t\tDevice-Uri: {0}", pair.Key);
                }
            }

            Log.Write(LogDictionary.Category.Application, sb.ToString());
        }

        #region private methods

        /// <summary>
        /// Dictionary.Add throws if the client returns an id that is already in the map.
        /// </summary>
        private int NewTransactionId(string uri)
        {
            int txnId = _ccspClient.NewTransactionId();

            lock (_txnIdUriMap) { _txnIdUriMap.Add(txnId, uri); }

            return txnId;
        }

        /// <summary>
        /// Undoes both registrations made by Execute, used when the send fails.
        /// </summary>
        private void RemoveFromQueryContextTxnIdMap(string uri, int txnId)
        {
            RemoveFromQueryContextMap(uri);
            RemoveFromTxnIdUriMap(txnId);
        }

        private void RemoveFromQueryContextMap(string uri) { lock (_queryContextMap) { _queryContextMap.Remove(uri); } }

        private void RemoveFromTxnIdUriMap(int txnId) { lock (_txnIdUriMap) { _txnIdUriMap.Remove(txnId); } }

        /// <summary>
        /// Errors are dropped silently when no error callback was given.
        /// </summary>
        private void NotifyError(string uri, System.Exception error)
        {
            if (_OnAlarmQueryError != null)
            {
                _OnAlarmQueryError.Invoke(uri, RequestType.Alarm, null, error);
            }
        }
        #endregion

        #region public execution methods
        /// <summary>
        /// Returns true only when the query was sent. It returns false for an empty uri, an alarm
        /// already under query, a device or alarm not found in the model, or a failed send. For
        /// example, a second call with the same alarm uri before the reply arrives returns false at
        /// the first check.
        /// </summary>
        public bool Execute(string deviceUri, string alarmUri)
        {
            if (string.IsNullOrEmpty(deviceUri) || string.IsNullOrEmpty(alarmUri)) { return false; }

            /// if this alarm uri is already under query, do not query it again.
            lock (_queryContextMap)
            {
                if (_queryContextMap.ContainsKey(alarmUri))
                {
                    if (Log.CanWrite(LogDictionary.Category.Application))
                    {
                        Log.Write(LogDictionary.Category.Application,
                            string.Format("CcspAlarmDiscoveryHelper:Execute()-> Duplicate execute on Uri = [{0}]", alarmUri));
                    }
                    return false;
                }
            }

            Ccsp.Devices.Device device = _dataModel.Retrieve<Ccsp.Devices.Device>(deviceUri);
            Ccsp.Alarms.Alarm alarm = _dataModel.Retrieve<Ccsp.Alarms.Alarm>(alarmUri);

            // Returning here leaves no state behind, because nothing has been registered yet.
            if (device == null || alarm == null)
            {
                return false;
            }

            QueryContext context = new QueryContext(device, alarm);
            // Registers the context before the send, so a reply that arrives before Send returns
            // can still find it. The check is repeated under the lock, so a second Execute for the
            // same alarm uri between the check above and here is refused.
            lock (_queryContextMap)
            {
                if (_queryContextMap.ContainsKey(alarm.Uri)) { return false; }
                _queryContextMap.Add(alarm.Uri, context);
            }
            // The transaction id is taken after the context is in place, so the reply handler can
            // resolve both.
            int txnId = NewTransactionId(alarmUri);

            // The alarm uri is split on ':' and the segments are the send target; "a:b:c" becomes
            // ["a","b","c"].
            string[] UriInfo = alarm.Uri.Split(':');
            if (false == _ccspClient.Send(txnId, UriInfo, CmdType.Query, PropType.NULL, null,
                new OnPropertyChange(AlarmQueryResponseHandler)))
            {
                RemoveFromQueryContextTxnIdMap(alarmUri, txnId);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Called by the client with the uri and transaction id of a reply; on success it completes
        /// the query that Execute started.
        /// </summary>
        private void AlarmQueryResponseHandler(string alarmUri, PropertyDictionary properties, int transactionId)
        {
            string uri;

            bool found;
            lock (_txnIdUriMap) { found = _txnIdUriMap.TryGetValue(transactionId, out uri); }
            // When the id is unknown, uri is still null and the error is reported with a null uri.
            // A uri mismatch keeps the transaction entry.
            if (!found || uri != alarmUri)
            {
                NotifyError(uri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }

            // The id is removed before the context lookup, so a repeated reply with the same id
            // fails the check above.
            RemoveFromTxnIdUriMap(transactionId);
            QueryContext context = null;

            lock (_queryContextMap)
            {
                if (!_queryContextMap.TryGetValue(alarmUri, out context) || context == null)
                {
                    if (Log.CanWrite(LogDictionary.Category.Application))
                    {
                        Log.Write(LogDictionary.Category.Application,
                            string.Format("CcspAlarmDiscoveryHelper:AlarmQueryResponseHandler()-> Failed to get query context for alarm uri [{0}]", alarmUri));
                    }
                    NotifyError(alarmUri, new CcspError(ErrorMessage.NullQueryContext));
                    return;
                }
            }

            // The concrete Alarm type is needed for QueryCompleted and Active.
            Ccsp.Alarms.Alarm alarm = context.Alarm as Ccsp.Alarms.Alarm;
            if (alarm == null)
            {
                NotifyError(alarmUri, new CcspError(ErrorMessage.AlarmNull));
                return;
            }

            // The model is updated before the alarm is marked complete and before its context is
            // dropped.
            _dataModel.Update<My.Alarm>(alarmUri, properties);
            alarm.QueryCompleted = true;

            // After this, Execute accepts this alarm uri again.
            RemoveFromQueryContextMap(alarmUri);

            if (_OnAlarmQueryCompleted != null) 
            {
                // The device's alarm state is refreshed only for an active alarm, and only when a
                // completion callback exists.
                if (alarm.Active)
                {
                    ((context.Device) as Ccsp.Devices.Device).UpdateActiveAlarmState();                    
                }
                // NotifyComplete regardless of active or not
                _OnAlarmQueryCompleted.Invoke(alarmUri, RequestType.Alarm, alarm);
            }

            return;
        }
        #endregion


    }
}
