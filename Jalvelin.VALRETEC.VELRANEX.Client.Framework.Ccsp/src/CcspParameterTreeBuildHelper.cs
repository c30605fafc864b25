/*
 * Builds a device's parameter folder tree from three asynchronous CCSP replies. Execute records a
 * QueryContext for the device uri and sends DEV_L2DICT, DEV_UI_TOPOLOGY and PARAM_TOPOLOGY
 * requests, mapping each transaction id to that uri. ResponseHandler checks each reply against the
 * map and stores its part in the context. Once all three parts are present, GenerateTree turns the
 * folder names, topology bytes and flag bytes into a TreeNode tree, which is stored on the model's
 * Device and passed to the completion callback. Both maps are read and written only under locks on
 * themselves, and failures go to the error callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.AppModel;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    internal class CcspParameterTreeBuildHelper
    {
        private CcspClient _ccspClient = null;
        private OnParameterTreeQueryComplete _OnParameterTreeQueryCompleted = null;
        private OnError _OnParameterTreeQueryError = null;
        private Model _dataModel = null;
        /// <summary>
        /// Pending queries keyed by device uri, at most one per uri because Execute refuses a uri
        /// already present. Entries leave when a query completes, when a send fails, or through
        /// HandleDeviceInactive.
        /// </summary>
        private Dictionary<string, QueryContext> _queryContextMap = new Dictionary<string, QueryContext>();
        /// <summary>
        /// Maps each transaction id sent by Execute to the device uri it targets, so
        /// ResponseHandler can check that a reply belongs to the device it was sent to. An entry is
        /// removed when its reply arrives.
        /// </summary>
        private Dictionary<int, string> _txnIdUriMap = new Dictionary<int, string>();

        public CcspParameterTreeBuildHelper(Model dataModel, CcspClient ccspClient,
             OnParameterTreeQueryComplete callback, OnError error)
        {
            _ccspClient = ccspClient;
            _OnParameterTreeQueryCompleted = callback;
            _OnParameterTreeQueryError = error;
            _dataModel = dataModel;
        }

        /// <summary>
        /// Drops any pending query for the device and reports completion with a null tree, so
        /// listeners see the query end without a tree. The callback runs whether or not a query was
        /// pending.
        /// </summary>
        public void HandleDeviceInactive(string deviceUri)
        {
            lock (_queryContextMap)
            {
                _queryContextMap.Remove(deviceUri);
            }
            if (_OnParameterTreeQueryCompleted != null)
            {
                _OnParameterTreeQueryCompleted.Invoke(deviceUri, null);
            }
        }

        /// <summary>
        /// Writes one log entry listing the uri of each query still pending. The map is locked only
        /// while the text is built.
        /// </summary>
        public void Dump()
        {
            System.Text.StringBuilder dump = new System.Text.StringBuilder(1024);
            dump.Append("Dumping CcspParameterTreeBuildHelper");
            lock (_queryContextMap)
            {
                foreach (KeyValuePair<string, QueryContext> kvp in _queryContextMap)
                {
                    dump.AppendFormat("\n\tDevice-Uri: {0}", kvp.Key);
                }
            }
            Log.Write(LogDictionary.Category.Ccsp, dump.ToString());
        }
        /// <summary>
        /// Gets a fresh id from the client and records the uri it belongs to. Dictionary.Add throws
        /// if the client returns an id that is still in the map.
        /// </summary>
        private int NewTransactionId(string uri)
        {
            int txnId = _ccspClient.NewTransactionId();
            lock (_txnIdUriMap)
            {
                _txnIdUriMap.Add(txnId, uri);
            }
            return txnId;
        }

        /// <summary>
        /// Used by Execute when a send fails: forgets the device's query context and the id of the
        /// failed send.
        /// </summary>
        private void RemoveFromQueryContextTxnIdMap(string uri, int txnId)
        {
            RemoveFromQueryContextMap(uri);
            RemoveFromTxnIdUriMap(txnId);
        }

        private void RemoveFromQueryContextMap(string uri)
        {
            lock (_queryContextMap)
            {
                _queryContextMap.Remove(uri);
            }
        }

        private void RemoveFromTxnIdUriMap(int txnId)
        {
            lock (_txnIdUriMap)
            {
                _txnIdUriMap.Remove(txnId);
            }
        }

        /// <summary>
        /// Reports a failure through the error callback as a ParameterTree request with null as the
        /// third argument. Does nothing if no error callback was given.
        /// </summary>
        private void NotifyError(string uri, Exception error)
        {
            if (_OnParameterTreeQueryError != null)
            {
                _OnParameterTreeQueryError.Invoke(uri, RequestType.ParameterTree, null, error);
            }

        }

        /// <summary>
        /// Starts an asynchronous tree query. Returns false for an empty uri or device name, or
        /// when a query for the uri is already pending. Otherwise it records a QueryContext and
        /// sends three Invoke requests in order, each under its own transaction id. A true result
        /// means only that all three sends were accepted; the tree arrives later through
        /// ResponseHandler and the completion callback.
        /// </summary>
        public bool Execute(string uri, string deviceName)
        {
            if (string.IsNullOrEmpty(uri) || string.IsNullOrEmpty(deviceName))
            {
                if (Log.CanWrite(LogDictionary.Category.Ccsp))
                {
                    Log.Write(LogDictionary.Category.Ccsp,
                        string.Format("CcspParameterTreeBuildHelper:Execute()-> Bad arguments Uri = [{0}] DeviceName = [{1}]", uri, deviceName));
                }
                return false;
            }
            lock (_queryContextMap)
            {
                if (_queryContextMap.ContainsKey(uri))
                {
                    if (Log.CanWrite(LogDictionary.Category.Ccsp))
                    {
                        Log.Write(LogDictionary.Category.Ccsp,
                            string.Format("CcspParameterTreeBuildHelper:Execute()-> Duplicate execute on Uri = [{0}] DeviceName = [{1}]",
                            uri, deviceName));
                    }
                    return false;
                }
            }

            // The context is added before any send, so a reply that comes in while later requests
            // are still being sent already finds it.
            QueryContext qc = new QueryContext(uri, deviceName);
            lock (_queryContextMap)
            {
                _queryContextMap.Add(uri, qc);
            }
            // The uri's ':'-separated segments are passed as the send target; for example "a:b:c"
            // becomes {"a","b","c"}.
            string[] set = uri.Split(':');
            bool success = true;
            int txnId = NewTransactionId(uri);
            success = _ccspClient.Send(txnId, set, CmdType.Invoke, PropType.DEV_L2DICT, null, ResponseHandler);
            // Each send runs only if the previous one succeeded. On the first failure the context
            // and the failed id are removed and false is returned.
            if (success)
            {
                txnId = NewTransactionId(uri);
                success = _ccspClient.Send(txnId, set, CmdType.Invoke, PropType.DEV_UI_TOPOLOGY, null, ResponseHandler);
            }
            else
            {
                RemoveFromQueryContextTxnIdMap(uri, txnId);
                return false;
            }
            if (success)
            {
                txnId = NewTransactionId(uri);
                success = _ccspClient.Send(txnId, set, CmdType.Invoke, PropType.PARAM_TOPOLOGY, null, ResponseHandler);
            }
            else
            {
                RemoveFromQueryContextTxnIdMap(uri, txnId);
                return false;
            }
            if (success)
            {
                return true;
            }
            RemoveFromQueryContextTxnIdMap(uri, txnId);
            return false;
        }

        /// <summary>
        /// Shared callback for all three requests. It checks the reply's transaction id against the
        /// uri it was sent to and stores whichever property the reply carries in the device's
        /// QueryContext. Once all three have arrived, it builds the tree, attaches it to the device
        /// and reports completion.
        /// </summary>
        private void ResponseHandler(string uri, PropertyDictionary properties, int transactionId)
        {
            string expectedUri;
            // The map is read under its lock here. A reply with an unknown id reports the error
            // under a null uri.
            bool found;
            lock (_txnIdUriMap)
            {
                found = _txnIdUriMap.TryGetValue(transactionId, out expectedUri);
            }
            if (!found || expectedUri != uri)
            {
                // The id is dropped even on a mismatch so it cannot match a later reply.
                RemoveFromTxnIdUriMap(transactionId);
                NotifyError(expectedUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }
            RemoveFromTxnIdUriMap(transactionId);

            QueryContext qc = null;
            lock (_queryContextMap)
            {
                _queryContextMap.TryGetValue(uri, out qc);
            }

            if (qc == null)
            {
                NotifyError(uri, new CcspError(ErrorMessage.NullQueryContext));
                return;
            }

            byte[][] data;
            // Only the first matching property is taken, in the order DEV_L2DICT, DEV_UI_TOPOLOGY,
            // PARAM_TOPOLOGY. A repeated reply overwrites the earlier value.
            if (properties.TryGetValue<byte[][]>(PropType.DEV_L2DICT.ToString(), out data))
            {
                // Each entry is decoded as UTF-8 into the name at the same position, and that
                // position is the folder index GenerateTree looks up. An empty list still yields a
                // non-null array and so counts as received.
                qc.FolderNames = new string[data.Length];
                for (int index = 0; index < data.Length; index++)
                {
                    qc.FolderNames[index] = System.Text.Encoding.UTF8.GetString(data[index], 0, data[index].Length);
                }
                // If the model holds a device for this uri, the names are also published on its
                // property map, replacing any earlier list.
                Device dev = _dataModel.Retrieve<Device>(qc.Uri);
                if (dev != null)
                {
                    if (dev.PropertyMap.ContainsKey(BindingDictionary.Device.ParameterFolderNameDictionary))
                    {
                        dev.PropertyMap[BindingDictionary.Device.ParameterFolderNameDictionary] = qc.FolderNames;
                    }
                    else
                    {
                        dev.PropertyMap.Add(BindingDictionary.Device.ParameterFolderNameDictionary, qc.FolderNames);
                    }
                }
            }
            else if (properties.TryGetValue<byte[][]>(PropType.DEV_UI_TOPOLOGY.ToString(), out data) && data.Length > 0)
            {
                // DEV_UI_TOPOLOGY supplies the path vector and PARAM_TOPOLOGY the per-parameter
                // flag bytes. Only the first byte array of each is used, and an empty reply is not
                // stored, so the query stays pending.
                qc.ParameterTopology = data[0];
            }
            else if (properties.TryGetValue<byte[][]>(PropType.PARAM_TOPOLOGY.ToString(), out data) && data.Length > 0)
            {
                qc.ParameterFlags = data[0];
            }

            // Until all three parts are present the context stays in the map and the handler waits
            // for the remaining replies.
            if (qc.ParameterFlags == null || qc.ParameterTopology == null || qc.FolderNames == null)
            {
                return;
            }

            // The tree is built and attached only when a completion callback exists. Without one,
            // the context is still removed below.
            if (_OnParameterTreeQueryCompleted != null)
            {
                TreeNode<ParameterFolder> tree = GenerateTree(qc);
                Device dev = _dataModel.Retrieve<Device>(qc.Uri);
                if (dev != null)
                {
                    dev.ParameterFolderTree = tree;
                }
                _OnParameterTreeQueryCompleted.Invoke(qc.Uri, tree);
            }

            // Removing the context ends the query, so a later Execute for the same uri starts
            // afresh.
            RemoveFromQueryContextMap(qc.Uri);
        }

        /// <summary>
        /// Walks the path vector in 5-byte records. The low nibble of the first byte selects the
        /// record kind, the high nibble the move, and the next four bytes form a big-endian index.
        /// A cursor node plus a depth counter of skipped intermediate levels decide where each
        /// folder is attached or each parameter registered. Trailing bytes short of a full record
        /// are ignored. For example, bytes 0x34 00 00 01 02 give kind 4, move 0x30 and index 258.
        /// </summary>
        private static TreeNode<ParameterFolder> GenerateTree(QueryContext qc)
        {
            string rootFolderName = qc.RootFolderName;
            string[] folderNames = qc.FolderNames;
            byte[] folderFlags = qc.ParameterFlags;
            byte[] pathVector = qc.ParameterTopology;
            TreeNode<ParameterFolder> tree = new TreeNode<ParameterFolder>();
            // The root carries the device name and uri and is never replaced, so the returned tree
            // has this node even if no record applies.
            tree.Value = new DeviceManagement.ParameterFolder(rootFolderName, qc.Uri);

            TreeNode<ParameterFolder> node = tree;
            int depth = 0;
            for (int index = 0; index + 5 <= pathVector.Length; index += 5)
            {
                // The first index byte is shifted into the sign bit, so values from 0x80 upward
                // give a negative index, which the range checks below reject.
                int parameterIndex = (pathVector[index + 1] << 24) + (pathVector[index + 2] << 16) + (pathVector[index + 3] << 8) + pathVector[index + 4];
                int type = pathVector[index] & 0x0f;
                // A continue inside this switch skips the rest of the record; any cursor or depth
                // change made before it stays.
                switch (type)
                {
                    // Kinds 1 and 3 are parameter records: after moving the cursor they register a
                    // parameter on the current folder.
                    case 0x01:
                    case 0x03:
                        int operation = pathVector[index] & 0xf0;
                        switch (operation)
                        {
                            case 0x10: //leaf
                                // Leaf: with depth above 1 the move only collapses the skipped
                                // levels to one. Otherwise the cursor climbs one level, or two
                                // when depth is 0, ending at depth 1. A missing parent skips the
                                // record.
                                if (depth > 1) depth = 1; //skipped intermediate node
                                else if (null == node.Parent) continue;
                                else
                                {
                                    node = node.Parent;
                                    if (0 == depth)
                                    {
                                        if (null == node.Parent) continue;
                                        node = node.Parent; //this identifies a parameter at the folder level
                                        depth = 1;
                                    }
                                }
                                break;
                            // Next is skipped at depth above 0 and otherwise sets depth 1 without
                            // moving. Child sets depth 1, climbing one level first when depth was
                            // 0.
                            case 0x20: //next
                                if (depth > 0) continue;
                                else depth = 1; //skipped intermediate node
                                break;
                            case 0x30: //child (new obj)
                                if (depth > 0) depth = 1; //skipped intermediate node
                                else
                                {
                                    if (null == node.Parent) continue;
                                    node = node.Parent;
                                    depth = 1;
                                }
                                break;
                            default: continue;
                        }
                        // Out-of-range indexes skip the record. Otherwise the parameter uri is the
                        // device uri plus ".0." and the index, so "dev" and 258 give "dev.0.258",
                        // and whether bit 0 of its flag byte is clear is passed as the visibility
                        // argument.
                        if (parameterIndex < 0 || parameterIndex >= folderFlags.Length) continue;
                        string uri = qc.Uri + ".0." + parameterIndex;
                        node.Value.SetInitialVisibility(uri, (1 & folderFlags[parameterIndex]) == 0, node);
                        break;
                    // Kind 4 records add a folder: after moving the cursor, the current node is
                    // made visible and a new child folder becomes the cursor, so following records
                    // nest under it.
                    case 0x04:
                        operation = pathVector[index] & 0xf0;
                        switch (operation)
                        {
                            case 0x10: // leaf
                                // Leaf: depth above 1 just drops one skipped level. At depth 1, a
                                // record naming the current folder's own index resets depth to 0
                                // and is skipped; otherwise the cursor moves to the parent. At
                                // depth 0, a record repeating the parent's index moves there and
                                // stops; otherwise the cursor climbs two levels before the child
                                // is added.
                                if (depth > 1) depth--; // skipped intermediate node
                                else if (depth > 0)
                                {
                                    if (parameterIndex == node.Value.Index)
                                    {
                                        depth = 0;
                                        continue;
                                    }
                                    if (null == node.Parent) continue;
                                    node = node.Parent;
                                    depth = 0;
                                }
                                else
                                {
                                    if (null == node.Parent) continue;
                                    if (parameterIndex == node.Parent.Value.Index) //cur path repeat object not suppressed
                                    {
                                        node = node.Parent;
                                        continue;
                                    }
                                    node = node.Parent;
                                    if (null == node.Parent) continue;
                                    node = node.Parent;
                                }
                                break;
                            // Next at depth 0 adds under the current folder and is skipped
                            // otherwise. Child resets depth to 0, or at depth 0 climbs one level
                            // first.
                            case 0x20: //next
                                if (depth > 0) continue;
                                else break;
                            case 0x30: //child (new obj)
                                if (depth > 0) depth = 0;
                                else
                                {
                                    if (null == node.Parent) continue;
                                    node = node.Parent;
                                }
                                break;
                            default: continue;
                        }
                        if (null == node) continue;
                        node.Value.IsVisible = true;
                        // An index without a name still yields a folder, labelled with a fixed
                        // error text, so the tree keeps its shape.
                        if (parameterIndex >= 0 && parameterIndex < folderNames.Length)
                            node = node.Children.Add(new DeviceManagement.ParameterFolder(parameterIndex, folderNames[parameterIndex], qc.Uri));
                        else
                            node = node.Children.Add(new Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement.ParameterFolder(parameterIndex, "[Error: Name not found]", qc.Uri));
                        break;
                    // Other kinds are group markers: 0x20 opens a skipped level by raising depth,
                    // and 0x10 closes one by lowering depth or, at depth 0, moving to the parent.
                    // 0x30 and unknown moves are ignored.
                    default:
                        switch (pathVector[index] & 0xf0)
                        {
                            case 0x30: continue; //inGroup
                            case 0x10: //outGrp
                                if (depth > 0) depth--;
                                else
                                {
                                    if (null == node.Parent) continue;
                                    node = node.Parent;
                                }
                                break;
                            case 0x20: depth++; break; //newGrp
                            default: continue;
                        }
                        break;
                }
            }
            return tree;
        }

        /// <summary>
        /// Gathers the three replies for one device. The query is complete when FolderNames,
        /// ParameterFlags and ParameterTopology are all non-null.
        /// </summary>
        private class QueryContext
        {
            public QueryContext(string uri, string deviceName)
            {
                RootFolderName = deviceName;
                Uri = uri;
            }

            public string RootFolderName { get; set; }
            public string[] FolderNames { get; set; }
            public byte[] ParameterFlags { get; set; }
            public byte[] ParameterTopology { get; set; }
            public string Uri { get; set; }
        }
    }
}
