/*
 * Discovers a device's properties over CCSP in several request rounds and publishes the result
 * into the app data model. Execute registers a per-URI query context and sends an initial Query.
 * ResponseHandler is passed as the callback to every Send; it matches each reply to its
 * transaction, validates object type and state, then issues a device-info request and, when
 * features are advertised, a feature-info request. Each request id is held both in the transaction
 * map and in its query's pending list, and the device is rebuilt and the completion callback fired
 * only once that list empties. Update patches properties of a query still in flight, while
 * HandleDeviceInactive and the object-type and state rejections drop the query context and report
 * through the error callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.AppModel;

using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
  /// <summary>
  /// One instance serves many device URIs at once: per-URI state lives in QueryContext and
  /// per-request state in TransactionContext, both nested below.
  /// </summary>
  internal class CcspDeviceDiscoveryHelper
  {
    /// <summary>
    /// Holds at most one in-flight query per device URI, which is how Execute rejects duplicates;
    /// the dictionary object is also the lock that guards it.
    /// </summary>
    private Dictionary<string, QueryContext> _deviceUriToQueryContextMap;
    private Dictionary<int, QueryContext> _txnIdToQueryContextMap;
    /// <summary>
    /// Maps each outstanding transaction id to its context so ResponseHandler can tell which
    /// request a reply answers; guarded by locking on itself.
    /// </summary>
    private Dictionary<int, TransactionContext> _txnContextMap;
    private CcspClient _ccspClient;

    /// <summary>
    /// Either callback may be null; every place that invokes one checks first.
    /// </summary>
    private OnDeviceQueryComplete OnDeviceQueryCompleted;
    private OnError OnDeviceQueryError;
    Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.AppModel.Model _dataModel;

    public CcspDeviceDiscoveryHelper(Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.AppModel.Model dataModel, CcspClient ccspClient, OnDeviceQueryComplete callback, OnError error)
    {
      _ccspClient = ccspClient;
      OnDeviceQueryCompleted = callback;
      OnDeviceQueryError = error;
      _dataModel = dataModel;
      _deviceUriToQueryContextMap = new Dictionary<string, QueryContext>();
      _txnIdToQueryContextMap = new Dictionary<int, QueryContext>();
      _txnContextMap = new Dictionary<int, TransactionContext>();
    }

    /// <summary>
    /// Drops the URI's query context without touching its transaction entries, then reports
    /// DeviceInactive, so a later Execute on the same URI is accepted again.
    /// </summary>
    public void HandleDeviceInactive(string deviceUri)
    {
      lock (_deviceUriToQueryContextMap)
      {
        _deviceUriToQueryContextMap.Remove(deviceUri);
      }
      NotifyError(deviceUri, new CcspError(ErrorMessage.DeviceInactive));
    }

    public void Dump()
    {
      StringBuilder sb = new StringBuilder(1024);

      sb.Append("Dumping CcspDeviceDiscoveryHelper");
      lock (_deviceUriToQueryContextMap)
      {
        foreach (KeyValuePair<string, QueryContext> item in _deviceUriToQueryContextMap)
        {
          sb.AppendFormat("\n\tDevice-Uri: {0}", item.Key);
        }
      }

      Log.Write(LogDictionary.Category.Ccsp, sb.ToString());
    }

    /// <summary>
    /// Ends a query: removes its context by URI, then drops its pending ids from the id-to-query
    /// map, taking the URI-map lock before the inner one. An unknown URI does nothing.
    /// </summary>
    private void RemoveQueryContext(string uri)
    {
      lock (_deviceUriToQueryContextMap)
      {
        QueryContext qc = null;        
        _deviceUriToQueryContextMap.TryGetValue(uri, out qc);
        
        if (qc != null)
        {
          _deviceUriToQueryContextMap.Remove(uri);
          lock (_txnIdToQueryContextMap)
          {
            foreach (int id in qc.PendingTransactionsIds)
            {
              _txnIdToQueryContextMap.Remove(id);
            }            
          }
        }
      }
    }

    private int NewTransactionId()
    {
      return _ccspClient.NewTransactionId();
    }

    /// <summary>
    /// Registers a request in two places, the global transaction map and the owning query's pending
    /// list. Callers do this before Send so that the reply can find its context. Dictionary.Add
    /// throws if the id is already present.
    /// </summary>
    private void AddTransaction(TransactionContext tc)
    {
      lock (_txnContextMap)
      {
        _txnContextMap.Add(tc.TransactionId, tc);        
      }

      QueryContext qc = tc.QueryCtx;
      lock (qc.PendingTransactionsIds)
      {
        qc.PendingTransactionsIds.Add(tc.TransactionId);
      }
    }

    /// <summary>
    /// Inverse of AddTransaction: returns and forgets the context for an id and removes the id from
    /// its query's pending list. It returns null for an id never added or already removed, which is
    /// how an unmatched or repeated reply is detected.
    /// </summary>
    private TransactionContext RemoveTransaction(int txnId)
    {
      TransactionContext tc = null;

      lock (_txnContextMap)
      {
        _txnContextMap.TryGetValue(txnId, out tc);        
        _txnContextMap.Remove(txnId);
      }

      if (tc != null)
      {

     
      QueryContext qc = tc.QueryCtx;
      lock (qc.PendingTransactionsIds)
      {
        qc.PendingTransactionsIds.Remove(txnId);
      }
      }

      return tc;
    }


    /// <summary>
    /// Calls error callback with error object.
    /// </summary>
    /// <param name="uri">CCSP URI</param>
    /// <param name="error">Exception that will be passed back to the callback.</param>
    private void NotifyError(string uri, Exception error)
    {
      // Errors are reported with RequestType.Device and a null third argument.
      if (OnDeviceQueryError != null)
        OnDeviceQueryError(uri, RequestType.Device, null, error);
    }

    /// <summary>
    /// Starts discovery for a URI. It returns false if a query for that URI is already running or
    /// the first send fails. True means only that the request went out; the outcome arrives later
    /// through one of the callbacks.
    /// </summary>
    public bool Execute(string uri)
    {
      QueryContext qc = null;
      lock (_deviceUriToQueryContextMap)
      {
        //Check if a query is already ongoing.
        if (_deviceUriToQueryContextMap.ContainsKey(uri))
        {
          if (Log.CanWrite(LogDictionary.Category.Ccsp))
          {
            Log.Write(LogDictionary.Category.Ccsp, string.Format("CcspDeviceDiscoveryHelper:Execute()-> Duplicate execute on Uri = [{0}]", uri));
          }
          return false;
        }

        // The context is registered inside the lock so that a concurrent Execute on the same URI
        // sees it and backs off.
        qc = new QueryContext(uri);
        _deviceUriToQueryContextMap.Add(uri, qc);
      }

      //Ccsp Uri -> CCSP Uri String
      string[] nodes = uri.Split(':');
      
      // The URI split on ':' gives the node path that Send takes, e.g. "a:b:c" gives three nodes.
      // The first request is a plain Query with no property, and ResponseHandler recognises its
      // reply by that Command/Property pair.
      TransactionContext tc = new TransactionContext(
                                          qc: qc,
                                          txnId: NewTransactionId(),
                                          cmd: CmdType.Query,
                                          prop: PropType.NULL
                                );

      AddTransaction(tc);

     bool ret = _ccspClient.Send(tc.TransactionId, nodes, tc.Command, tc.Property, null, ResponseHandler);

      // On send failure only the query context is removed here, which frees the URI for a new
      // Execute.
      if (!ret)
      {
        //Failed to send the query, remove the context now.
        RemoveQueryContext(uri);
        if (Log.CanWrite(LogDictionary.Category.Ccsp))
        {
          Log.Write(LogDictionary.Category.Ccsp, string.Format("CcspDeviceDiscoveryHelper:ResponseHandler()-> Fail to send device properties query [{0}]", uri));
        }
        return false;
      }

      return true;
    }

    /// <summary>
    /// Query device properties and feature-info.
    /// This callback response handler.
    /// </summary>
    /// <param name="uri">Uri of the device for which reply is recieved</param>
    /// <param name="properties">Response for the Query/Invoke</param>
    /// <param name="transactionId">Transaction-id to determine the response for feature-info or query</param>
    private void ResponseHandler(string uri, PropertyDictionary properties, int transactionId)
    {
      // Guard for the follow-up Invoke replies, which append to DeviceProperties; that dictionary
      // exists only after the initial Query reply has passed validation. When it is null the error
      // is reported and the query context is left in place.
      Func<QueryContext, bool> NotifyOnFailure =
           (ctx) =>
           {
             if (ctx.DeviceProperties == null)
             {
               NotifyError(uri, new CcspError(ErrorMessage.QueryNoProperties));
               return false;
             }

             return true;
           };

      // Removing the transaction first takes it off the query's pending list, so the completion
      // check at the end counts only requests still outstanding.
      TransactionContext tc = RemoveTransaction(transactionId);
      //Unable to find trasaction for the response.
      if (tc == null)
      {
        //Notify on-error and return
        if (Log.CanWrite(LogDictionary.Category.Ccsp))
        {
          Log.Write(LogDictionary.Category.Ccsp, string.Format("Error, transaction context not found. TxnId: {0}, Uri:{1}",
                    transactionId, uri));
        }

        NotifyError(uri, new CcspError(ErrorMessage.NullQueryContext));
        return;
      }

      // A reply must carry the URI the query was started with. On a mismatch, as with an unknown
      // id, the error is reported but the query context is kept.
      QueryContext qCtx = tc.QueryCtx;
      //Sanity check of received uri and transaction query-uri.
      if (qCtx.Uri != uri)
      {
        if (Log.CanWrite(LogDictionary.Category.Ccsp))
        {
          Log.Write(LogDictionary.Category.Ccsp, string.Format("Error, query transaction and uri mismatch. TxnId: {0}, Received Uri:{1}, Expected Uri: {2}", 
                    transactionId, uri, qCtx.Uri));
        }

        NotifyError(uri, new CcspError(ErrorMessage.QueryUriMismatch));
        return;
      }

      // Initial Query reply. The device is accepted only if OBJTYPE is present and equals
      // ObjType.Device, and the State binding is present and not Unknown. A missing State leaves
      // the default Unknown, so it counts as inactive. Each rejection removes the query context
      // before notifying.
      if (tc.Command == CmdType.Query && tc.Property == PropType.NULL)
      {
        //1. Retrieve and check the object-type property.
        int objType = 0;
        if (properties.TryGetValue(PropType.OBJTYPE.ToString(), out objType))
        {
          if (objType != (int)ObjType.Device)
          {
            RemoveQueryContext(uri);
            NotifyError(uri, new CcspError(ErrorMessage.QueryWrongObjectType));
            return;
          }

          DeviceState state = DeviceState.Unknown;
          properties.TryGetValue(BindingDictionary.Device.State, out state);
          if (state == DeviceState.Unknown)
          {
            RemoveQueryContext(uri);
            NotifyError(uri, new CcspError(ErrorMessage.DeviceInactive));
            return;
          }

          // Stored before any follow-up request is sent, so their replies pass NotifyOnFailure and
          // have a dictionary to append to.
          qCtx.DeviceProperties = properties;

          //2. Query for the feature-info and device-info
          string[] nodes = uri.Split(':');

          // Feature-info is requested only when DEVFEATURES is present and nonzero, while
          // device-info below is requested in every case. A failed send just withdraws that
          // transaction and logs, so discovery goes on with what it has.
          int queryFeatures = 0;          
          if (properties.TryGetValue(PropType.DEVFEATURES.ToString(), out queryFeatures) && queryFeatures != 0)
          {
            //3.1. Query for the Feature-Info
            TransactionContext ftc = new TransactionContext(
                                                    qc:qCtx,
                                                    txnId: NewTransactionId(),
                                                    cmd: CmdType.Invoke,
                                                    prop: PropType.DEVFEATURE_INFO
                                        );

              
            AddTransaction(ftc);

            bool ret = _ccspClient.Send(ftc.TransactionId, nodes, ftc.Command, ftc.Property, null, ResponseHandler);

            if(!ret)
            {
              RemoveTransaction(ftc.TransactionId);
              if (Log.CanWrite(LogDictionary.Category.Ccsp))
              {
                  Log.Write(LogDictionary.Category.Ccsp, string.Format("CcspDeviceDiscoveryHelper:ResponseHandler()-> Fail to send query device feature [{0}]", uri));
              }
            }
          }

          //3.2. Query for the Device-Info
          TransactionContext dtc = new TransactionContext(
                                                  qc:qCtx,
                                                  txnId: NewTransactionId(),
                                                  cmd: CmdType.Invoke,
                                                  prop: PropType.DEVICE_INFO
                                      );

          // Worked case: if both follow-up sends fail, both transactions are withdrawn and the
          // pending list is empty. The device is then completed at once from the Query properties
          // alone.
          AddTransaction(dtc);
          bool ret1 = _ccspClient.Send(dtc.TransactionId, nodes, dtc.Command, dtc.Property, null, ResponseHandler);

          if (!ret1)
          { 
              RemoveTransaction(dtc.TransactionId);
              if (Log.CanWrite(LogDictionary.Category.Ccsp))
              {
                  Log.Write(LogDictionary.Category.Ccsp, string.Format("CcspDeviceDiscoveryHelper:ResponseHandler()-> Fail to send query device info [{0}]", uri));
              }
          }
        }
        else
        {
          RemoveQueryContext(uri);
          NotifyError(uri, new CcspError(ErrorMessage.QueryNoObjectType));
          return;
        }
      }
      else if (tc.Command == CmdType.Invoke && tc.Property == PropType.DEVFEATURE_INFO)
      {
        //2.2 Query the Feature-Info configuration.
        if (NotifyOnFailure(qCtx) == false)
          return;

        // Each feature entry is a UTF-8 string of ':'-separated tokens. The first two tokens,
        // compared case-insensitively, choose the property, and the remaining tokens are rebuilt
        // into a URL. Entries with fewer than three tokens, or with no matching pattern, are
        // skipped.
        byte[][] finfo;
        if (properties.TryGetValue(PropType.DEVFEATURE_INFO.ToString(), out finfo))
        {
          if (finfo != null)
          {
            for (int ii = 0; ii < finfo.Length; ii++)
            {
              string finfoSingle = System.Text.ASCIIEncoding.UTF8.GetString(finfo[ii], 0, finfo[ii].Length);
              string[] tokens = finfoSingle.Split(':');
              if (tokens.Count() >= 3)
              {
                if ("LESTREAM" == tokens[0].ToUpperInvariant() &&
                    "HTTP" == tokens[1].ToUpperInvariant() && tokens.Count()>3)
                {
                  qCtx.DeviceProperties.Add(BindingDictionary.Device.ThumbnailPath, "http://" + tokens[2] + ":" + tokens[3]);
                }
                else if ("HESTREAM" == tokens[0].ToUpperInvariant() &&
                         "RTSP" == tokens[1].ToUpperInvariant() && tokens.Count() > 4)
                {
                  qCtx.DeviceProperties.Add(BindingDictionary.Device.HighEndStreamPath, "rtsp://" + tokens[2] + ":" + tokens[3] + tokens[4]);
                }
                else if ("BKMOD" == tokens[0].ToUpperInvariant() &&
                         "HTTP" == tokens[1].ToUpperInvariant())
                {
                  // Only tokens[2] is used, so anything after a further colon, such as a port, is
                  // dropped.
                  qCtx.DeviceProperties.Add(BindingDictionary.Device.BackModulePath, "http://" + tokens[2]);
                }
                else if ("HELP" == tokens[0].ToUpperInvariant() &&
                         "HTTP" == tokens[1].ToUpperInvariant())
                {
                  qCtx.DeviceProperties.Add(BindingDictionary.Device.HelpPath, "http://" + tokens[2]);
                }
                else if ("BLOCKGUI" == tokens[0].ToUpperInvariant() &&
                         "HTTP" == tokens[1].ToUpperInvariant())
                {
                  qCtx.DeviceProperties.Add(BindingDictionary.Device.BlockDiagramPath, "http://" + tokens[2]);
                }
                else if ("FAV" == tokens[0].ToUpperInvariant() &&
                         "HTTP" == tokens[1].ToUpperInvariant())
                {
                  qCtx.DeviceProperties.Add(BindingDictionary.Device.FavariteDownloadPath, "http://" + tokens[2]);
                }
                else if ("FAV" == tokens[0].ToUpperInvariant() &&
                         "UP" == tokens[1].ToUpperInvariant() && "HTTP" ==tokens[2].ToUpperInvariant()
                         && tokens.Count() > 3)
                {
                  qCtx.DeviceProperties.Add(BindingDictionary.Device.FavariteUploadPath, "http://" + tokens[3]);
                }
              }
            }
          }
        }
      }
      else if (tc.Command == CmdType.Invoke && tc.Property == PropType.DEVICE_INFO)
      {
        
        //2.3 Query the Device-Info.
        if (NotifyOnFailure(qCtx) == false)
          return;

        byte[][] finfo;
        // The device-info blob is copied over under the same key; a null or missing value is
        // ignored.
        if (properties.TryGetValue(BindingDictionary.Device.DeviceInfo, out finfo))
        {
          if (finfo != null)
            qCtx.DeviceProperties.Add(BindingDictionary.Device.DeviceInfo, finfo);
        }

      }

      //Check if there is atleast one request pending for this device.
      if (qCtx.IsTransactionsPending())
        return;

      // This point is reached only when the reply was the last outstanding request, so the device
      // is built once per query from every reply merged into DeviceProperties.
      Device device;

      //Recreate the device object.
      device = _dataModel.Retrieve<Device>(uri);

      // An existing model entry is cleared and reused rather than replaced, so holders of that
      // Device object see the refreshed data. Otherwise a new Device is added under the URI.
      if (device != null)
        device.Clear();
      else
      {
        device = new Device();
        _dataModel.Add(uri, device);
      }

      _dataModel.Update<Device>(uri, qCtx.DeviceProperties);
      // QueryCompleted is set after the model update. The context is removed before the callback,
      // so the callback may call Execute again for the same URI.
      device.QueryCompleted = true;

      //Query Finished
      RemoveQueryContext(uri);

      //Notify Device Object
      if (OnDeviceQueryCompleted != null)
      {
        OnDeviceQueryCompleted(uri, device);
      }
    }

    /// <summary>
    /// Process Ccsp Request for property Update
    /// </summary>
    public void Update(string uri, PropertyDictionary properties)
    {
      // Applies property changes to a query still being gathered. It returns at once if no query
      // exists for the URI or its initial reply has not arrived yet. Only keys already present are
      // overwritten; new keys are ignored.
      QueryContext qCtx = null;

      lock (_deviceUriToQueryContextMap)
      {
        if (!_deviceUriToQueryContextMap.TryGetValue(uri, out qCtx) || qCtx == null)
          return;
      }

      if (qCtx.DeviceProperties == null)
        return;

      object val = null;
      for (int i = 0; i < properties.Get().Count; i++)
      {
        val = null;
        if (qCtx.DeviceProperties.TryGetValue(properties.Get().ElementAt(i).Key, out val))
          qCtx.DeviceProperties.Update(properties.Get().ElementAt(i).Key, properties.Get().ElementAt(i).Value);
      }

    }

    /// <summary>
    /// Per-URI state of one discovery: the URI, the ids still awaiting replies (the list is also
    /// their lock) and the accumulated properties.
    /// </summary>
    class QueryContext
    {

      public QueryContext(string uri)
      {
        this.Uri = uri;
        PendingTransactionsIds = new List<int>(2);
      }

      public string Uri { get; private set; }

      public List<int> PendingTransactionsIds { get; private set; }
      
      public PropertyDictionary DeviceProperties  {get; set;}

      /// <summary>
      /// Check if all request are than the query operation
      /// are finished.
      /// </summary>
      public bool IsTransactionsPending()
      {
        bool ret;
        lock (PendingTransactionsIds)
        {
          // True while any id remains. The count is read under the list lock, the same lock
          // AddTransaction and RemoveTransaction take.
          ret = (PendingTransactionsIds.Count() == 0)?false:true;
        }
        return ret;
      }
    }
    
    /// <summary>
    /// Read-only record of one request: its query, its id, and the Command/Property pair that
    /// ResponseHandler uses to decide how to read the reply.
    /// </summary>
    class TransactionContext
    {
      public TransactionContext(QueryContext qc, int txnId, CmdType cmd, PropType prop)
      {
        QueryCtx = qc;
        TransactionId = txnId;
        Command = cmd;
        Property = prop;
      }

      public QueryContext QueryCtx { get; private set; }
      public int TransactionId { get; private set; }

      public CmdType Command {get; private set;}

      public PropType Property { get; private set; }
    }
  }
}
