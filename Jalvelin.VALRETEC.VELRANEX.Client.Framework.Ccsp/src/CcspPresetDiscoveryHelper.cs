/*
 * Sends preset commands for a device in the data model (server-side list, save, load, delete,
 * rename and metadata, plus client-side read and write) through a CcspClient, and routes each
 * reply back to the caller. Execute records every request the client accepts in _queryContextMap,
 * keyed by transaction id. The matching response handler removes that entry, parses the reply and
 * reports through the completion callback. Client read and write failures go through the error
 * callback instead. All access to the map is done under a lock on the map itself, because requests
 * and replies can arrive from different threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// This helper class will provide methods to query and manage presets.
    /// </summary>
    class CcspPresetDiscoveryHelper
    {
        /// <summary>
        /// Client used both to draw transaction ids and to send requests; replies come back on the
        /// handler passed with each Send.
        /// </summary>
        private CcspClient _ccspClient;
        /// <summary>
        /// Receives every server-side result and client-side success as (uri, command, payload),
        /// where the payload is a PresetList, a byte array, null or an error message string.
        /// </summary>
        private OnPresetQueryComplete _OnPresetQueryCompleted;
        /// <summary>
        /// Holds one entry per request that has been sent and not yet answered. The first handler
        /// that sees an id removes its entry, so later replies with the same id, or replies with
        /// ids never sent here, are ignored.
        /// </summary>
        private Dictionary<int , QueryContext> _queryContextMap = new Dictionary<int , QueryContext>();
        /// <summary>
        /// Model that supplies the Device for a URI and stores the PresetList built from a list
        /// reply.
        /// </summary>
        private AppModel.Model _dataModel;
        /// <summary>
        /// Optional callback used only by the client read and write path; NotifyError skips it when
        /// it is null.
        /// </summary>
        private OnError _OnPresetQueryError;

        /// <summary>
        /// constructor.
        /// </summary>
        public CcspPresetDiscoveryHelper(AppModel.Model dataModel,CcspClient ccspClient, OnPresetQueryComplete callback, OnError error)
        {
            _ccspClient = ccspClient;
            _OnPresetQueryCompleted = callback;
            _dataModel = dataModel;
            _OnPresetQueryError = error;
        }

        /// <summary>
        /// To get transaction id.
        /// </summary>
        /// <returns></returns>
        private int NewTransactionId()
        {
            // Ids come from the shared client rather than a local counter, so they line up with
            // the ids the client passes back to the handlers.
            return _ccspClient.NewTransactionId();
        }

        /// <summary>
        /// Returns false for empty arguments, a device the model does not know, or a failed send;
        /// true only means the request went out, and the result arrives later through a callback.
        /// </summary>
        public bool Execute(string deviceUri, string presetUri, string command, object presetData)
        {  
            
            if (string.IsNullOrEmpty(deviceUri) || string.IsNullOrEmpty(presetUri) || string.IsNullOrEmpty(command))
            {
                // Checking CanWrite first avoids formatting the message when Ccsp logging is off.
                if (LogService.Log.CanWrite(LogService.LogDictionary.Category.Ccsp))
                {
                    LogService.Log.Write(LogService.LogDictionary.Category.Ccsp, string.Format("CcspPresetDiscoveryHelper:Execute()-> Bad arguments Preset Uri = [{0}] Query Type = [{1}]",
                         presetUri, command));
                }
                return false;
            }
            // Check model and return if no device.
            Device modelDevice = _dataModel.Retrieve<Device>(deviceUri);
            // The device has to exist in the model, because its Uri is used for the slot name here
            // and for the result URIs in the handlers.
            if (modelDevice == null)
            {
                return false;
            }

            string device = "";
            string id = "-1";
            OnPropertyChange handler;
            // Client commands keep the caller's deviceUri and need no parsing of presetUri.
            if (command == PresetCommand.ClientRead || command == PresetCommand.ClientWrite)
            {
                handler = ClientPresetResponseHandler;
            }
            else
            {
                // Get preset file name
                string[] pnames = presetUri.Substring(deviceUri.Length + 1).Split('.');
                if (pnames.Count() < 1)
                {
                    return false;
                }
                string fileName = pnames[0];
                if (pnames.Count() > 1)
                {
                    id = pnames[1];
                }
                if (fileName == "AllDevice")
                {
                    device = "Slot";
                    handler = AllPresetResponseHandler;
                }
                else if (fileName == "System")
                {
                    device = "Sys";
                    handler = SystemPresetResponseHandler;
                }
                else
                {
                    // Get device index
                    pnames = modelDevice.Uri.Split('.');
                    string slotName = pnames[pnames.Count() - 1];
                    device = "Slot" + slotName;
                    handler = DevicePresetResponseHandler;
                }

                // Server preset commands are sent to instance 1 of the same base name, so "name:3"
                // becomes "name:1" whatever instance the caller gave.
                string[] names = deviceUri.Split(':');
                deviceUri = names[0] + ":1";
            }
            int transactionId = -1;
            bool status = true;
            // Now send the query.
            lock (_queryContextMap)
            {
                if (command == PresetCommand.List)
                {
                    string[] arguments = { device };
                    transactionId = NewTransactionId();
                    // The target is passed as the parts of deviceUri split on ':'.
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.SERVER_PRESET_LIST, arguments, handler);
                }
                else if (command == PresetCommand.Save)
                {
                    // For Save and Rename, presetData is cast to string and sent as the third
                    // argument after the slot label and id; a non-string value throws here.
                    string[] arguments = { device, id, (string)presetData };
                    transactionId = NewTransactionId();
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.SERVER_PRESET_SAVE, arguments, handler);
                }
                else if (command == PresetCommand.Load)
                {
                    string[] arguments = { device, id };
                    transactionId = NewTransactionId();
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.SERVER_PRESET_LOAD, arguments, handler);
                }
                else if (command == PresetCommand.Delete)
                {
                    string[] arguments = { device, id };
                    transactionId = NewTransactionId();
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.SERVER_PRESET_DELETE, arguments, handler);
                }
                else if (command == PresetCommand.Rename)
                {
                    string[] arguments = { device, id, (string)presetData };
                    transactionId = NewTransactionId();
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.SERVER_PRESET_RENAME, arguments, handler);
                }
                else if (command == PresetCommand.Metadata)
                {
                    string[] arguments = { device, id };
                    transactionId = NewTransactionId();
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.SERVER_PRESET_METADATA, arguments, handler);
                }
                else if (command == PresetCommand.ClientRead)
                {
                    transactionId = NewTransactionId();
                    // Client read sends no arguments; the handler picks the preset bytes out of
                    // the reply.
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.PRESET_READ, null, handler);
                }
                else if (command == PresetCommand.ClientWrite)
                {
                    // For client write, presetData has to be a byte array; it is sent as the only
                    // argument.
                    byte[][] arguments = { (byte[])presetData };
                    transactionId = NewTransactionId();
                    status = _ccspClient.Send(transactionId, deviceUri.Split(':'), CmdType.Invoke, PropType.PRESET_WRITE, arguments, handler);
                }
                // A context is stored only when the client accepted the send, so a failed send
                // leaves no entry behind.
                if (status)
                {
                    QueryContext queryContext = new QueryContext(modelDevice, presetUri, command);
                    _queryContextMap.Add(transactionId, queryContext);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// These three handlers differ only in the label they pass on, which becomes the last
        /// segment of the parent URI, such as device Uri + ".System".
        /// </summary>
        private void SystemPresetResponseHandler(string deviceUri, PropertyDictionary properties, int transactionId)
        {
            PresetResponseHandler("System", properties, transactionId);
        }

        private void DevicePresetResponseHandler(string deviceUri, PropertyDictionary properties, int transactionId)
        {
            PresetResponseHandler("Device", properties, transactionId);
        }

        private void AllPresetResponseHandler(string deviceUri, PropertyDictionary properties, int transactionId)
        {
            PresetResponseHandler("AllDevice", properties, transactionId);
        }

        /// <summary>
        /// The reply type is chosen by which property key is present. After a list reply, the
        /// operation handler still runs, but the list handler has already removed the context, so
        /// that call finds no entry and returns without reporting.
        /// </summary>
        private void PresetResponseHandler(string presetType, PropertyDictionary properties, int transactionId)
        {
            if (properties.ContainsKey(PropType.SERVER_PRESET_LIST.ToString()))
            {
                PresetListResponseHandler(presetType, properties, transactionId);
            }
            if (properties.ContainsKey(PropType.SERVER_PRESET_METADATA.ToString()))
            {
                PresetMetadataResponseHandler(presetType, properties, transactionId);
                return;
            }
            PresetOperationResponseHandler(presetType, properties, transactionId);
        }

        /// <summary>
        /// Each list entry is UTF-8 text with comma-separated fields, where field 1 is the numeric
        /// id and field 2 the name. Entries with fewer than three fields are skipped, so "x,3,Main"
        /// gives Id 3, Name "Main" and Uri parentUri + ".3".
        /// </summary>
        private bool PresetListResponseHandler(string presetType, PropertyDictionary properties, int transactionId)
        {
            QueryContext queryContext;
            Device modelDevice = null;
            lock (_queryContextMap)
            {
                if (!_queryContextMap.TryGetValue(transactionId, out queryContext))
                {
                    // Unrecognized request Id.
                    return false;
                }
                modelDevice = queryContext.ModelDevice;
                // The context is removed before parsing, so each request is reported at most once
                // even if the parsing below throws.
                _queryContextMap.Remove(transactionId);
            }
            if (modelDevice == null)
            {
                return false;
            }
           
            // For a device Uri "D.2" and label "AllDevice", this gives "D.2.AllDevice", the key
            // under which the list is stored in the model.
            string parentUri = modelDevice.Uri + "." + presetType;
            // Get the preset list
            PresetList presetlist = new PresetList();
            string error = "";
            string command = PresetCommand.List;
            byte[][] arguments;
            // SERVER ACK
            if (properties.TryGetValue(PropType.SERVER_PRESET_LIST.ToString(), out arguments) && arguments != null)
            {
                for (int i = 0; i < arguments.Count(); i++)
                {
                    string presetString = Encoding.UTF8.GetString(arguments[i], 0, arguments[i].Length);
                    if (!String.IsNullOrEmpty(presetString))
                    {
                        string[] names = presetString.Split(',');
                        if (names.Count() >= 3)
                        {
                            Preset preset = new Preset();
                            preset.Id = Convert.ToInt32(names[1]);
                            preset.Name = names[2];
                            preset.Uri = parentUri + "." + names[1];
                            presetlist.Add(preset);
                        }
                    }
                }
                
                // Sort the presets from Ids 0,1,... Strings
                presetlist.Sort();

                // remove the existing value.
                _dataModel.Remove<PresetList>(parentUri);

                // add new list to model.
                _dataModel.Add<PresetList>(parentUri, presetlist);
                // The list has already replaced any earlier one in the model under parentUri, and
                // the callback is keyed by parentUri rather than the caller's presetUri.
                _OnPresetQueryCompleted(parentUri, command, presetlist);
                return true;
            }
            else
            {
                // Send the reason.
                object reason;
                // Whether or not the device reported ERROR, the handler returns true and reports a
                // message string through the completion callback, keyed by the original presetUri
                // and command.
                if (properties.TryGetValue(PropType.ERROR.ToString(), out reason))
                {
                    error = ErrorMsgListPreset.Format();

                    _OnPresetQueryCompleted(queryContext.PresetUri, queryContext.Command, error);
                    return true;
                }
                else
                {
                    error = ErrorMsgInvalidRsp.Format(queryContext.Command);
                    _OnPresetQueryCompleted(queryContext.PresetUri, queryContext.Command, error);
                    return true;
                }
            }
        }

        /// <summary>
        /// Expects at least four byte arrays in the fixed order created, id, name, version. It
        /// reports a one-item PresetList keyed by that preset's own URI.
        /// </summary>
        private bool PresetMetadataResponseHandler(string presetType, PropertyDictionary properties, int transactionId)
        {
            QueryContext queryContext;
            Device modelDevice = null;
            lock (_queryContextMap)
            {
                if (!_queryContextMap.TryGetValue(transactionId, out queryContext))
                {
                    // Unrecognized request Id.
                    return false;
                }
                modelDevice = queryContext.ModelDevice;
                _queryContextMap.Remove(transactionId);
            }
            if (modelDevice == null)
            {
                return false;
            }

            string parentUri = modelDevice.Uri + "." + presetType;
            // Get the preset list
            PresetList presetlist = new PresetList();
            string error = "";
            string command = PresetCommand.Metadata;
            byte[][] arguments;
            // SERVER ACK
            if (properties.TryGetValue(PropType.SERVER_PRESET_METADATA.ToString(), out arguments) && arguments != null)
            {
               
                // Fewer than four arguments makes this indexing throw, since only a non-null array
                // is checked above.
                string created = Encoding.UTF8.GetString(arguments[0], 0, arguments[0].Length);
                // id and name are strings.
                string id = Encoding.UTF8.GetString(arguments[1], 0, arguments[1].Length);
                string name = Encoding.UTF8.GetString(arguments[2], 0, arguments[2].Length);
                string version = Encoding.UTF8.GetString(arguments[3], 0, arguments[3].Length);
                Preset preset = new Preset();
                preset.Id = Convert.ToInt32(id);
                preset.Name = name;
                // Fields are joined with ",\n" in the order id, name, created, version, so id "4",
                // name "Mix", created "c" and version "v" give "4,\nMix,\nc,\nv".
                preset.Metadata = id + ",\n" + name + ",\n" + created + ",\n" + version;
                preset.Uri = parentUri + "." + id;
                presetlist.Add(preset);
                _OnPresetQueryCompleted(preset.Uri, command, presetlist);
                return true;
            }
            else
            {
                // Send the reason.
                object reason;
                if (properties.TryGetValue(PropType.ERROR.ToString(), out reason))
                {
                    error = ErrorMsgPresetMetadata.Format();
                    _OnPresetQueryCompleted(queryContext.PresetUri, queryContext.Command, error);
                    return true;
                }
                else
                {
                    error = ErrorMsgInvalidRsp.Format(queryContext.Command);
                    _OnPresetQueryCompleted(queryContext.PresetUri, queryContext.Command, error);
                    return true;
                }
            }
        }

        /// <summary>
        /// Handles save, load, rename and delete replies. The command is taken from the reply key
        /// that is present, not from the stored context, while error messages use the context's
        /// command.
        /// </summary>
        private bool PresetOperationResponseHandler(string presetType, PropertyDictionary properties, int transactionId)
        {
            QueryContext queryContext;
            Device modelDevice = null;
            lock (_queryContextMap)
            {
                if (!_queryContextMap.TryGetValue(transactionId, out queryContext))
                {
                    // Unrecognized request Id.
                    return false;
                }
                modelDevice = queryContext.ModelDevice;
                _queryContextMap.Remove(transactionId);
            }
            if (modelDevice == null)
            {
                return false;
            }

            string parentUri = modelDevice.Uri + "." + presetType;

            string error = "";
            string command = "";
            byte[][] arguments;
            // On a miss, TryGetValue sets arguments to null, so when no known key is present the
            // check below fails and control reaches the invalid-response message.
            if (properties.TryGetValue(PropType.SERVER_PRESET_SAVE.ToString(), out arguments))
            {
                command = PresetCommand.Save;
            }
            else if (properties.TryGetValue(PropType.SERVER_PRESET_LOAD.ToString(), out arguments))
            {
                command = PresetCommand.Load;
            }
            else if (properties.TryGetValue(PropType.SERVER_PRESET_RENAME.ToString(), out arguments))
            {
                command = PresetCommand.Rename;
            }
            else if (properties.TryGetValue(PropType.SERVER_PRESET_DELETE.ToString(), out arguments))
            {
                command = PresetCommand.Delete;
            }
            else
            {
                object reason;
                if (properties.TryGetValue(PropType.ERROR.ToString(), out reason))
                {
                    // A failed Save gets its own message about preset limits and duplicate names;
                    // any other command gets the generic message naming that command.
                    if (queryContext.Command == PresetCommand.Save)
                    {
                        error = ErrorMsgSavePreset.Format();
                    }
                    else
                    {
                        error = ErrorMsgOprnPreset.Format(queryContext.Command);
                    }
                    _OnPresetQueryCompleted(queryContext.PresetUri, queryContext.Command, error);
                    return true;
                }
            }

            // Success needs exactly one argument whose text has exactly three comma-separated
            // fields, with the id in field 1 and the name in field 2.
            if (arguments != null && arguments.Count() == 1)
            {
                string presetString = Encoding.UTF8.GetString(arguments[0], 0, arguments[0].Length);
                if (!String.IsNullOrEmpty(presetString))
                {
                    string[] names = presetString.Split(',');
                    if (names.Count() == 3)
                    {
                        PresetList presetlist = new PresetList();
                        Preset preset = new Preset();
                        preset.Id = Convert.ToInt32(names[1]);
                        preset.Name = names[2];
                        preset.Uri = parentUri + "." + names[1];
                        // After saving the preset, dont update the parentUri, so that file gets
                        // saved with correct Id and name.
                        // After renaming preset, since the preset id could change, then
                        // the preset state should be uploaded to new preset id.
                        // So update the uri.
                        if (command != PresetCommand.Save)
                        {
                            parentUri = preset.Uri;
                        }
                        presetlist.Add(preset);
                        // For Save the callback receives the type-level URI such as D.2.System;
                        // for the other commands it receives the preset's own URI such as
                        // D.2.System.5.
                        _OnPresetQueryCompleted(parentUri, command, presetlist);
                        return true;
                    }
                }
            }
            // Reached when a known reply key carries a malformed payload, or when the reply has
            // neither a known key nor ERROR.
            error = ErrorMsgInvalidRsp.Format(queryContext.Command);
            _OnPresetQueryCompleted(queryContext.PresetUri, queryContext.Command, error);
            return true;
        }

        /// <summary>
        /// Client read and write replies report failures through NotifyError rather than as message
        /// strings through the completion callback; a stored command that is neither read nor write
        /// produces no callback.
        /// </summary>
        private void ClientPresetResponseHandler(string deviceUri, PropertyDictionary properties, int transactionId)
        {
            QueryContext queryContext;
 
            lock (_queryContextMap)
            {
                if (!_queryContextMap.TryGetValue(transactionId, out queryContext))
                {
                    // Unrecognized request Id.
                    return;
                }
                _queryContextMap.Remove(transactionId);
            }
            // A nonzero code means the device reported an error; the code is placed in the error
            // message.
            int error = Utility.CheckForError(properties);
            if (queryContext.Command == PresetCommand.ClientRead)
            {
                if(error != 0)
                {
                    NotifyError(deviceUri, queryContext.Command, new CcspError(string.Format(ErrorMessage.FailToReadClientPreset, deviceUri, error)));
                }
                else
                {
                    byte[][] arguments;
                    if (properties.TryGetValue(PropType.PRESET_READ.ToString(), out arguments))
                    {
                        // On success, only the first byte array of the PRESET_READ reply is handed
                        // to the caller.
                        _OnPresetQueryCompleted(deviceUri, queryContext.Command, arguments[0]);
                    }
                    else
                    {
                        // A reply with no error code but no PRESET_READ data is reported with the
                        // same read-failure message, which then shows the code 0.
                        NotifyError(deviceUri, queryContext.Command, new CcspError(string.Format(ErrorMessage.FailToReadClientPreset, deviceUri, error)));
                    }
                }
            }
            else if (queryContext.Command == PresetCommand.ClientWrite)
            {
                if(error != 0)
                {
                    NotifyError(deviceUri, queryContext.Command, new CcspError(string.Format(ErrorMessage.FailToWriteClientPreset, deviceUri, error)));
                }
                else
                {
                    // A successful write carries no payload, so the callback receives null.
                    _OnPresetQueryCompleted(deviceUri, queryContext.Command, null);
                }
            }
        }

        /// <summary>
        /// Wraps the optional error callback and tags every error as a preset request.
        /// </summary>
        private void NotifyError(string uri, string command, Exception error)
        {
            if (_OnPresetQueryError != null)
            {
                _OnPresetQueryError(uri, RequestType.Preset, command, error);
            }
        }

        /// <summary>
        /// Debug dump function which writes the pending queries to the log.
        /// </summary>
        public void Dump()
        {
            // Lists the device Uri and command of each request still waiting for a reply, read
            // under the map lock so it cannot change while the log text is built.
            StringBuilder buffer = new StringBuilder(1024);
            buffer.Append("Dumping CcspPresetDiscoveryHelper");
            lock (_queryContextMap)
            {
                foreach (KeyValuePair<int, QueryContext> ele in _queryContextMap)
                {
                    buffer.AppendFormat("\n\tDevice-Uri: {0} Command{1}", ele.Value.ModelDevice.Uri, ele.Value.Command);
                }
            }
            Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService.Log.Write(
                Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService.LogDictionary.Category.Ccsp, buffer.ToString());
        }

        /// <summary>
        /// Holds what a handler needs once the reply arrives: the model device that gives the
        /// parent URI, the caller's presetUri used as the key for error results, and the command
        /// used to pick messages.
        /// </summary>
        private class QueryContext
        {
            public QueryContext(Device device, string presetUri, string command)
            {
                this.ModelDevice = device;
                this.PresetUri = presetUri;
                this.Command = command;
            }

            public PresetList PresetList
            {
                get;
                set;
            }
            public Device ModelDevice
            {
                get;
                set;
            }

            public string PresetUri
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

        /// <summary>
        /// Builds the message for a reply that could not be parsed. Metadata, List and Save have
        /// fixed texts, and any other command is lowercased into the text, for example "Failed to
        /// delete the preset." when the command string is "Delete".
        /// </summary>
        private class ErrorMsgInvalidRsp
        {
            public static string Format(string command)
            {
                if (command == PresetCommand.Metadata)
                {
                    return string.Format("Failed to retrieve the preset metadata.\nInvalid module response.");
                }
                else if (command == PresetCommand.List)
                {
                    return string.Format("Failed to retrieve the preset list.\nInvalid module response.");
                }
                else if (command == PresetCommand.Save)
                {
                    return string.Format("Failed to create new preset.\nInvalid module response.");
                }
                else
                {
                    string action = command.ToLowerInvariant();
                    return string.Format("Failed to {0} the preset.\nInvalid module response.", action);
                }
            }
        }

        private class ErrorMsgListPreset
        {
            public static string Format()
            {
                return string.Format("Failed to retrieve the preset list.");
            }
        }

        /// <summary>
        /// Used when the device reports ERROR for load, rename or delete; only Rename adds the
        /// possibility of a duplicate name.
        /// </summary>
        private class ErrorMsgOprnPreset
        {
            public static string Format(string command)
            {
                string action = command.ToLowerInvariant();
                string msg = string.Format("Failed to {0} the preset.\nThe preset might have been deleted", action);
                if (command == PresetCommand.Rename)
                {
                    msg += " or a preset with the same name already exists";
                }
                msg += ".\nPlease refresh the preset list before you try again.";
                return msg;
            }
        }

        /// <summary>
        /// Used only when a Save reply carries ERROR.
        /// </summary>
        private class ErrorMsgSavePreset
        {
            public static string Format()
            {
                return string.Format("Failed to create new preset.\nYou may have exceeded the maximum number of 20 system presets and/or 100 module presets or a preset with the same name already exists.\nPlease refresh the All Module Presets list before you try again.");
            }
        }

        /// <summary>
        /// Used when a metadata reply carries ERROR instead of metadata.
        /// </summary>
        private class ErrorMsgPresetMetadata
        {
            public static string Format()
            {
                return string.Format("Failed to retrieve the preset metadata.\nThe preset might have been deleted.\nPlease refresh the preset list before you try again.");
            }
        }
    }
}
