namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.AppModel;
    using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
    using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

	/// <summary>
	/// Class to handle system discovery requests.  We need to handle one at a time, hence the use of a request queue. 
	/// </summary>
    internal class CcspSystemDiscoveryHelper
    {
        // member variables
        private CcspClient _ccspClient;
        private OnSystemDiscoveryComplete OnSystemDiscoveryCompleted;
        private Model _dataModel;
        private Queue<QueryContext> _requestQueue = new Queue<QueryContext>();


        /// <summary>
        /// inner class used to represent items stored in the request queue
        /// </summary>
        private class QueryContext
        {
            public QueryContext()
            {
            }

            public string Uri { get; set; }
            public SystemDiscoveryTask Task { get; set; }
        }


        public CcspSystemDiscoveryHelper(Model dataModel, CcspClient ccspClient, OnSystemDiscoveryComplete callback)
        {
            _dataModel = dataModel;
            _ccspClient = ccspClient;
            OnSystemDiscoveryCompleted = callback;
        }


		/// <summary>
		/// Function called to perform a system discovery given a registered CCSP URI
		/// </summary>
		public bool Execute(string uri)
        {
            int numItems = 0;
            QueryContext query = null;

            // lock the request queue
			lock (_requestQueue)
			{
				// Each request gets a fresh task whose completion callback returns here, so the
				// next queued request can start.
				query = new QueryContext { Uri = uri, Task = new SystemDiscoveryTask(_dataModel, _ccspClient, OnSystemDiscoveryTaskCompleted) };
				_requestQueue.Enqueue(query);
                numItems = _requestQueue.Count;
			}

            Log.Write(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp, String.Format("CcspSystemDiscoveryHelper::Execute() -> Queue size {0}", numItems));

			// if this is the only request in the queue, run the task
            if ((numItems == 1) && (query != null)) 
            {
                query.Task.Run(query.Uri);
            }
            
            // Always returns true; the request is only queued, and its result arrives through the
            // completion callback.
            return true;
        }


        /// <summary>
        /// Callback when the System Discovery Task is complete.
        /// Handle the next request in the queue if one exists
        /// </summary>
        private void OnSystemDiscoveryTaskCompleted(string uri, TreeNode<IDevice> newSystemTree)
        {
            // The caller is notified before the finished request is dequeued, so Execute calls
            // made inside the callback are queued behind the next request.
            OnSystemDiscoveryCompleted(uri, newSystemTree);

            int numItems = 0;
            QueryContext query = null;

            // lock the queue, remove the completed request and get the next one if one exists
            lock (_requestQueue)
            {
                try
                {
                    // The head of the queue is the request that just finished; it stays queued
                    // while it runs, so the queue is never empty during a run. Errors from Dequeue
                    // are swallowed, such as when the queue is already empty.
                    _requestQueue.Dequeue();
                    if (_requestQueue.Count > 0)
                    {
                        query = _requestQueue.Peek();
                    }
                }
                catch { }
                
                numItems = _requestQueue.Count;

            }

			// if a request was next in my list, then process it
			if ( query != null )
			{
				// The next task starts outside the lock so that its sends and callbacks cannot
				// block new Execute calls.
				query.Task.Run( query.Uri ); 
			}

            Log.Write(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp, String.Format("CcspSystemDiscoveryHelper::OnSystemDiscoveryTaskCompleted() -> Queue size {0}", numItems));
        }

        public void Dump()
        {
            StringBuilder s = new StringBuilder(1024);
            
            s.Append("Dumping CcspSystemDiscoveryHelper");
            lock ( _requestQueue ) 
            {
				s.AppendFormat("\n\tQueue size {0}", _requestQueue.Count);
			}

            Log.Write(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp, s.ToString());
        }

        /// <summary>
        /// Inner class used to that encapsulates all the details for a single system discovery task
        /// Note that there can only be one active request at any given time.
        /// </summary>
        internal class SystemDiscoveryTask
        {
            // member variables
            private string _uri;
            private DiscoveryItem _rootItem;
            private int _queryCount;
            private CcspClient _ccspClient;
            private Model _dataModel;
            private OnSystemDiscoveryComplete OnSystemDiscoveryCompleted;
			private Object _locker = new Object();


            public SystemDiscoveryTask(Model dataModel, CcspClient ccspClient, OnSystemDiscoveryComplete callback)
            {
            	_dataModel = dataModel;
                _ccspClient = ccspClient;
                OnSystemDiscoveryCompleted = callback;
            }


            /// <summary>
            /// Begins the system discovery process.
            /// </summary>
            public bool Run(string uri)
            {
                _uri = uri;
                _rootItem = new DiscoveryItem(this);
                _rootItem.Query(_uri);
                return true;
            }



            /// <summary>
            /// This function processes a response that was received during the system discovery process.
            /// </summary>
            private static void ProcessResponse( 
				SystemDiscoveryTask discoveryTask, 
				string uri, 
				TreeNode<IDevice> node, 
				PropertyDictionary properties)                
            {
				byte[][] value;
				// A reply carrying both properties is treated as system topology only. A reply
				// with neither property, or an empty array (an error reply), still ends its query
				// as an empty system topology.
				if (properties.TryGetValue<byte[][]>(PropType.SYSTEM_TOPOLOGY.ToString() , out value) && value.Length > 0)
				{
					ProcessSystemTopology(discoveryTask, node, uri, value[0] );
					return;
				} 

				if (properties.TryGetValue<byte[][]>(PropType.FRAME_TOPOLOGY.ToString() , out value) && value.Length > 0)
				{
					ProcessFrameTopology(discoveryTask, node, uri, value[0] );					
					return;
				}                

				ProcessSystemTopology(discoveryTask, node, uri, new byte[0]);
            }



            private static void ProcessSystemTopology(SystemDiscoveryTask discoveryTask, TreeNode<IDevice> node, string uri, byte[] value ) 
            {
                 // Every reply counts down one outstanding query and every successful Send counts
                 // up one. The run is complete only when the count returns to zero, so the
                 // decrement must come before the new sends are counted.
                 Interlocked.Decrement( ref discoveryTask._queryCount );

                DiscoveryItem nextItem;
                int len, objectId;
                string name;

                // The status bytes of each record are skipped, not parsed.
                // The byte array is structured as follows:
                //      4 byte object id, 6 byte status ignore, 2 byte length of utf-8 object name (<= this length is the first part of the name, terminator and second part)
                //      4,       6,                                2
                int i=0;
                // Each record is a 4-byte big-endian object id, 6 skipped bytes and a 2-byte
                // big-endian name length, so 12 bytes is the smallest complete header. Trailing
                // bytes shorter than a header are ignored.
                while (i + 12 <= value.Length)
                {
                    objectId = (value[i] << 24) + (value[i + 1] << 16) + (value[i + 2] << 8) + value[i + 3];
                    i += 4;
                    i += 6; // skip over SPI_STATE 
                    len = (value[i] << 8) + value[i + 1];
                    i += 2;
                    // A declared name length that runs past the buffer ends parsing of the rest of
                    // the reply; records already read are kept.
                    if (len > value.Length - i)
                    {
                        break;
                    }
                    name = Encoding.UTF8.GetString(value, i, len);
                    i += len;

                    nextItem = new DiscoveryItem(discoveryTask);

                    // check to see if device is already in our map
                	
					string sUri = uri + "." + objectId.ToString();
					Devices.Device device = discoveryTask._dataModel.Retrieve<Devices.Device>( sUri ); 
					if ( device != null ) 
					{ 
						if( Log.CanWrite(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp))
						{
							Log.Write(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp, 
								String.Format("CcspSystemDiscoveryHelper:ProcessSystemTopology()-> Device [{0}] already exists in DeviceMap!", sUri) ); 
						}
						nextItem.TreeNode.Value = device;
					} 
					else 
					{ 
						nextItem.TreeNode.Value = new Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices.Device();
					}

                	Devices.Device d1 = nextItem.TreeNode.Value as Devices.Device;

                    d1.SetName( name );
                    
					d1.SetObjectId( objectId );                	
					d1.SetUri( sUri ); 
					
                    node.Children.Add(nextItem.TreeNode);


                    string[] s = sUri.Split(':');
                    // Every child gets both a system and a frame query. Only sends that succeed
                    // are counted, so a failed send cannot leave the run waiting forever.
                    if (discoveryTask._ccspClient.Send(discoveryTask._ccspClient.NewTransactionId(), s, CmdType.Invoke, PropType.SYSTEM_TOPOLOGY, null, nextItem.OnCallback))
                    {
                         Interlocked.Increment( ref discoveryTask._queryCount );
                    }

                    if (discoveryTask._ccspClient.Send(discoveryTask._ccspClient.NewTransactionId(), s, CmdType.Invoke, PropType.FRAME_TOPOLOGY, null, nextItem.OnCallback))
                    {
                        Interlocked.Increment( ref discoveryTask._queryCount );
                    } 
                }


                // This check runs after this reply's child queries have been counted, so zero
                // means no query from any item is still pending. Completion takes the first child
                // of the root as the system node, or null when the root has no children.
                if (discoveryTask._queryCount == 0)
                {
					// assumes one single device at the root
					TreeNode<IDevice> selection = discoveryTask._rootItem.TreeNode.Children.Count > 0 ? discoveryTask._rootItem.TreeNode.Children[0] : null;
				    if (discoveryTask.OnSystemDiscoveryCompleted != null) 
				    {
				        discoveryTask.OnSystemDiscoveryCompleted(discoveryTask._uri, selection);
				    }

                }

            }



            private static void ProcessFrameTopology(SystemDiscoveryTask discoveryTask, TreeNode<IDevice> node, string uri,  byte[] value)
            {

                DiscoveryItem nextItem = null;

                 Interlocked.Decrement( ref discoveryTask._queryCount );

                // Frame Topology response arrays are structured as follows:
                //      4 bytes frame index, 4 bytes unused VXI info, 4 byte product family, 4 byte product id, 2 bytes length of version string, variable length version string, 2 bytes length of name as an utf-8 array, variable length name
                //      4,                                           4,                    4,                    4,                    2,                                   variable (<length)      , 2                               , variable (<length)
                int len, frameIndex;
                Dictionary<string, object> frameInfo; 

                int i=0;
                // A frame record has 16 fixed bytes and a 2-byte version length before any
                // variable data, hence the 18-byte minimum.
                while (i + 18 <= value.Length)
                {
                    frameInfo = new Dictionary<string, object>();
                	
					// The frame index is the first 4 bytes of each record; the unused VXI info after it is skipped.
                    frameIndex = (value[i] << 24) + (value[i + 1] << 16) + (value[i + 2] << 8) + value[i + 3];
                    i += 4;
					i += 4;

                    frameInfo[PropType.PRODUCTFAMILY.ToString()] = (value[i] << 24) + (value[i + 1] << 16) + (value[i + 2] << 8) + value[i + 3];
                    i += 4;   
                    frameInfo[PropType.PRODUCTID.ToString()] = (value[i] << 24) + (value[i + 1] << 16) + (value[i + 2] << 8) + value[i + 3];
                    i += 4;                 	

                    len = (value[i] << 8) + value[i + 1];
                    // This check is made before the length bytes are skipped, so it allows two
                    // more bytes than the other length checks do.
                    if (len > value.Length - i)
                    {
                        break;
                    }
                    i += 2;
                    frameInfo[PropType.IFVERSION.ToString()] = Encoding.UTF8.GetString(value, i, len);
                    i += len;

                    // Reading the name length assumes at least 2 bytes remain after the version
                    // string; the 18-byte loop check does not cover this position.
                    len = (value[i] << 8) + value[i + 1];
                    i += 2;                    
                    if (len > value.Length - i)
                    {
                        break;
                    }
                	frameInfo[PropType.NAME.ToString()] =  Encoding.UTF8.GetString(value, i, len);
                	i += len;

					string sUri = uri +  "." + frameIndex.ToString();
                    nextItem = new DiscoveryItem(discoveryTask);

                    // check to see if device is already in our map
                	
					if ( frameIndex> 0 )
					{
						// not entirely robust, assumes all frames on single device
						Devices.Device device = discoveryTask._dataModel.Retrieve<Devices.Device>( sUri ); 
						if ( device != null ) 
						{ 
							if( Log.CanWrite(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp))
							{
								Log.Write(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp, 
									String.Format("CcspSystemDiscoveryHelper:ProcessFrameTopology()-> Device [{0}] already exists in DeviceMap!", sUri) ); 
							}
							nextItem.TreeNode.Value = device;
						} 
						else 
						{
							Devices.Device d1 = new Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices.Device();
							nextItem.TreeNode.Value = d1;
							// New frame devices are registered in the model under their dotted URI
							// so a later discovery run reuses them. The loop above does not
							// register system devices this way.
							discoveryTask._dataModel.Add( sUri, d1);
						}

						TreeNode<IDevice> child; 
						// Children are kept in ascending ObjectId order. The new frame goes before
						// the first child with a larger id, or at the end when there is none; len
						// equals Count only when no insert happened.
						for (len = 0; len < node.Children.Count; len++)
						{
							child = node.Children[len];
							if (child.Value.ObjectId > frameIndex)
							{
								node.Children.Insert(len, nextItem.TreeNode);
								break;
							}
						}

						if (len == node.Children.Count)
						{
							node.Children.Add(nextItem.TreeNode);
						}
					}
					else
					{
						// The frame record describes the queried device itself, so its values are
						// written onto the current node rather than a new child.
						nextItem.TreeNode = node;
						if (nextItem.TreeNode == null )
						{
							break;
						}
						Devices.Device storageFrame = discoveryTask._dataModel.Retrieve<Devices.Device>(sUri); 
						if ( storageFrame != null ) 
						{ 
							if( Log.CanWrite(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp))
							{
								Log.Write(LogDictionary.Category.Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp, 
									String.Format("CcspSystemDiscoveryHelper:ProcessFrameTopology()-> Device [{0}] already exists in DeviceMap!", sUri) ); 
							}
							nextItem.TreeNode.Value = storageFrame; 
						} 
						else 
						{ 
							// When no stored device exists, the device already on this node is
							// registered as is. That value comes from the system topology pass
							// that created the node.
							storageFrame = nextItem.TreeNode.Value as Devices.Device;
							discoveryTask._dataModel.Add( sUri, storageFrame );
						}
					}
					
					// Values from the reply always overwrite those on a reused device, so a device
					// already in the model gets the latest name, version and product data.
					Devices.Device d2 = nextItem.TreeNode.Value as Devices.Device;

                    d2.SetName( (string) frameInfo[ PropType.NAME.ToString() ] );
                    d2.SetUri( sUri ); 
					d2.SetObjectId( frameIndex );
					d2.SetVersion( (string) frameInfo[ PropType.IFVERSION.ToString() ] );
					d2.SetProductFamily( (int) frameInfo[ PropType.PRODUCTFAMILY.ToString() ] );
					d2.SetProductId( (int) frameInfo[ PropType.PRODUCTID.ToString() ] );
				
                }

                if (discoveryTask._queryCount == 0)
                {
					// assumes one single device at the root
					TreeNode<IDevice> selection = discoveryTask._rootItem.TreeNode.Children[0];
				    if (discoveryTask.OnSystemDiscoveryCompleted != null) 
				    {
				        discoveryTask.OnSystemDiscoveryCompleted(discoveryTask._uri, selection);
				    }

                }


            }



            /// <summary>
            /// class to encapsulate the discoverd information about a given DeviceProfile.  Right now,
            /// It's much heavier weight than it needs to be...
            /// </summary>
            private class DiscoveryItem
            {
                private SystemDiscoveryTask _discoveryTask;
                public TreeNode<IDevice> TreeNode = new TreeNode<IDevice>();

                public DiscoveryItem(SystemDiscoveryTask discoveryTask)
                {
                    _discoveryTask = discoveryTask;
                }

                public void Query(string uri)
                {
                     // The root query counts itself only when the send succeeds. If it fails, no
                     // reply arrives, so the run completes at once with no tree.
                     if (_discoveryTask._ccspClient.Send( _discoveryTask._ccspClient.NewTransactionId(), uri.Split(':'), CmdType.Invoke, PropType.SYSTEM_TOPOLOGY, null, OnCallback))
                     {
						 Interlocked.Increment( ref _discoveryTask._queryCount );
                     } 
                     else if (_discoveryTask.OnSystemDiscoveryCompleted != null)
                     {
                         _discoveryTask.OnSystemDiscoveryCompleted(_discoveryTask._uri, null);
                     }
                    
                }

				// Lock on the shared resource so only one response is handled at a time.
                public void OnCallback(string uri, PropertyDictionary properties, int transactionId)
                {
					// Replies may arrive on different threads. One lock per task serializes the
					// parsing, the tree edits and the completion check.
					lock (_discoveryTask._locker) 
					{
						CcspSystemDiscoveryHelper.SystemDiscoveryTask.ProcessResponse(this._discoveryTask, uri, this.TreeNode, properties );
					}                    
                }

            }   // end class DiscoveryItem


        }   // end class SystemDiscoveryTask




    }
}
