using System;
using System.Collections.Generic;
using System.Text;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// Asks a device for its alarm topology (ALARM_TOPOLOGY), fills the device's alarm map with
    /// one alarm per entry and answers with the list of its alarms. One query per device at a time.
    /// </summary>
    internal class CcspAlarmTopologyDiscoveryHelper
    {
        private CcspClient _ccspClient;
        private OnAlarmTopologyQueryComplete _OnAlarmTopologyQueryCompleted;
        private OnError _OnAlarmTopologyQueryError;
        private AppModel.Model _dataModel;
        /// <summary>
        /// Transaction id to the device uri it was sent for; a device uri present here is being
        /// queried.
        /// </summary>
        private Dictionary<int, string> _txnIdUriMap = new Dictionary<int, string>();

        public CcspAlarmTopologyDiscoveryHelper(AppModel.Model dataModel, CcspClient ccspClient, OnAlarmTopologyQueryComplete callback, OnError error)
        {
            _dataModel = dataModel;
            _ccspClient = ccspClient;
            _OnAlarmTopologyQueryCompleted = callback;
            _OnAlarmTopologyQueryError = error;
        }

        /// <summary>
        /// Returns false for an empty uri, a device not in the model, a query already running for
        /// it, or a failed send.
        /// </summary>
        public bool Execute(string deviceUri)
        {
            if (string.IsNullOrEmpty(deviceUri) || _dataModel.Retrieve<Devices.Device>(deviceUri) == null)
            {
                return false;
            }

            int txnId;
            lock (_txnIdUriMap)
            {
                if (_txnIdUriMap.ContainsValue(deviceUri))
                {
                    return false;
                }
                txnId = _ccspClient.NewTransactionId();
                _txnIdUriMap.Add(txnId, deviceUri);
            }

            if (!_ccspClient.Send(txnId, deviceUri.Split(':'), CmdType.Invoke, PropType.ALARM_TOPOLOGY, null, ResponseHandler))
            {
                lock (_txnIdUriMap)
                {
                    _txnIdUriMap.Remove(txnId);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each entry of the reply is one alarm: a 4-byte big-endian alarm id, its 4-byte flags
        /// (ALARMFLAGS: the alarm tasks leave hidden alarms out before they query any alarm) and
        /// its UTF-8 name. The alarm's uri is "&lt;device uri&gt;.1.&lt;id&gt;".
        /// </summary>
        private void ResponseHandler(string deviceUri, PropertyDictionary properties, int transactionId)
        {
            string queryUri;
            lock (_txnIdUriMap)
            {
                _txnIdUriMap.TryGetValue(transactionId, out queryUri);
                _txnIdUriMap.Remove(transactionId);
            }
            if (queryUri != deviceUri)
            {
                NotifyError(deviceUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }

            Devices.Device device = _dataModel.Retrieve<Devices.Device>(deviceUri);
            byte[][] topology;
            if (device == null || !properties.TryGetValue(PropType.ALARM_TOPOLOGY.ToString(), out topology))
            {
                NotifyError(deviceUri, new CcspError(ErrorMessage.QueryNoProperties));
                return;
            }

            List<IAlarm> alarmList = new List<IAlarm>();
            foreach (byte[] entry in topology)
            {
                if (entry.Length < 8)
                {
                    continue;
                }
                int id = (entry[0] << 24) + (entry[1] << 16) + (entry[2] << 8) + entry[3];
                string alarmUri = deviceUri + ".1." + id;
                Alarms.Alarm alarm = _dataModel.Retrieve<Alarms.Alarm>(alarmUri);
                if (alarm == null)
                {
                    alarm = new Alarms.Alarm();
                    _dataModel.Add(alarmUri, alarm);
                }
                PropertyDictionary alarmProperties = new PropertyDictionary();
                alarmProperties.Add(BindingDictionary.Alarm.Id, id);
                alarmProperties.Add(BindingDictionary.Alarm.Name, Encoding.UTF8.GetString(entry, 8, entry.Length - 8));
                alarmProperties.Add(BindingDictionary.Alarm.Hidden, (entry[7] & (int)AlarmMask.HIDDEN) != 0);
                alarmProperties.Add(BindingDictionary.Alarm.Device, device);
                alarm.Notify(alarmUri, alarmProperties);
                alarmList.Add(alarm);
            }

            device.QueryAlarmTopologyCompleted = true;
            if (_OnAlarmTopologyQueryCompleted != null)
            {
                _OnAlarmTopologyQueryCompleted(deviceUri, RequestType.AlarmTopology, alarmList);
            }
        }

        private void NotifyError(string uri, Exception error)
        {
            if (_OnAlarmTopologyQueryError != null)
            {
                _OnAlarmTopologyQueryError(uri, RequestType.AlarmTopology, null, error);
            }
        }
    }
}
