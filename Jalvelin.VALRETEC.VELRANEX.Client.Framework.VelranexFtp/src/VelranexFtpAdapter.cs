/*
 * Queues file get, put, upgrade and command requests and runs them one at a time, passing each
 * update back to its caller on the UI dispatcher. Request adds an entry to a map keyed by a rising
 * id, then calls ExecuteNextRequest, which starts one entry when the busy flag is clear. Each
 * update from a transfer goes through OnVelranexFtpUpdate. It posts a snapshot to the caller, and
 * on a terminal state it removes the entry, clears the flag and starts the next one. The map and
 * the flag change only under the lock on the map.
 */
using System;
using System.Threading;
using System.Windows;
using System.Collections.Generic;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.VelranexFtp
{
    public class VelranexFtpAdapter : IProtocalAdapter
    {
        /// <summary>
        /// Pairs the caller's context with the transfer object built for its URI, so updates keyed
        /// by id can be routed back.
        /// </summary>
        class VelranexFtpRequestContext
        {
            public VelranexFtpRequestContext(RequestContext rc, VelranexFtpRequest ftpReq)
            {
                this.RequestContext = rc;
                this.FtpRequest = ftpReq;
            }
            public RequestContext RequestContext { get; set; }

            public VelranexFtpRequest FtpRequest { get; set; }
        }

        /// <summary>
        /// Upgrades use this port; gets, puts and commands use FILE_FTP_PORT.
        /// </summary>
        static private int UPGRADE_FTP_PORT = 4519;
        static private int FILE_FTP_PORT = 4518;
        static private int _sessionIdCounter = 1;
        /// <summary>
        /// Holds pending and running requests by id, and is also the lock that guards
        /// _executingRequest.
        /// </summary>
        private Dictionary<int, VelranexFtpRequestContext> _requestMap;
        /// <summary>
        /// Static, so ids are unique across adapter instances, though each instance has its own
        /// map.
        /// </summary>
        static int _requestCounter = 0;
        /// <summary>
        /// Stays true from starting a transfer until its terminal update, so only one transfer runs
        /// at a time.
        /// </summary>
        private bool _executingRequest = false;

        #region Constructor
        public VelranexFtpAdapter()
        {
            this._requestMap = new Dictionary<int, VelranexFtpRequestContext>();
        }
        #endregion

        #region IProtocalAdapter
        public DeviceManagement.IRequestSession CreateRequestSession(DeviceManagement.ResponseCallback2 callback, DeviceManagement.ResponseErrorCallback onError)
        {
            Interlocked.Increment(ref _sessionIdCounter);
            // A zero counter is replaced by 1, so the id read below isn't 0.
            if (_sessionIdCounter == 0) _sessionIdCounter = 1;
            return new RequestSession(_sessionIdCounter, callback, onError);
        }

        public void Request(List<RequestContext> rcList)
        {
            foreach (RequestContext rc in rcList)
            {
                this.Request(rc);
            }
        }

        public void Request(DeviceManagement.RequestContext rc)
        {
            // Null contexts or arguments, and below an empty URI, are dropped with no callback.
            if (rc == null || rc.Argument == null) return;

            if (Log.CanWrite(LogDictionary.Category.ClientFramework))
            {
                Log.Write(
                    LogDictionary.Category.ClientFramework,
                    string.Format("VelranexFtpAdapter:Request()-> Type [{0}] Uri [{1}]",
                    rc.Argument.RequestType.ToString(),
                    rc.Argument.Uri));
            }


            string uri = rc.Argument.Uri;
            if (String.IsNullOrEmpty(uri)) return;
            int reqId; VelranexFtpRequest ftpReq;
            lock (_requestMap)
            {
                // Taken inside the lock so an id and its map entry appear together.
                reqId = Interlocked.Increment(ref _requestCounter);
                ftpReq = new VelranexFtpRequest(rc.Argument.Uri);
                this._requestMap.Add(reqId, new VelranexFtpRequestContext(rc, ftpReq));
            }
            // Starts this request only if nothing else is running; otherwise it waits for a
            // terminal update.
            this.ExecuteNextRequest();
        }

        public void ExecuteNextRequest()
        {
            lock (_requestMap)
            {
                // Clearing the flag here also recovers when the running entry was cancelled and
                // the map has emptied.
                if (_requestMap.Count == 0) { _executingRequest = false; return; }
                if (_executingRequest) return;
                // Set before the transfer starts: its first updates may come back here at once.
                _executingRequest = true;
                // Starts only the first entry the dictionary enumerates; the break ends the loop
                // after it. For the three transfer types, Arg1 must be a FileTransferObject.
                foreach (KeyValuePair<int, VelranexFtpRequestContext> pair in _requestMap)
                {
                    RequestContext rc = pair.Value.RequestContext;
                    VelranexFtpRequest ftpReq = pair.Value.FtpRequest;
                    switch (rc.Argument.RequestType)
                    {
                        case RequestType.VelranexFtpGet:
                            ftpReq.BeginGetFile(pair.Key, FILE_FTP_PORT, (FileTransferObject)rc.Argument.Arg1, new OnVelranexFtpUpdate(this.OnVelranexFtpUpdate));
                            break;
                        case RequestType.VelranexFtpPut:
                            ftpReq.BeginPutFile(pair.Key, FILE_FTP_PORT, (FileTransferObject)rc.Argument.Arg1, new OnVelranexFtpUpdate(this.OnVelranexFtpUpdate));
                            break;
                        case RequestType.VelranexFtpUpgrade:
                            ftpReq.BeginPutFile(pair.Key, UPGRADE_FTP_PORT, (FileTransferObject)rc.Argument.Arg1, new OnVelranexFtpUpdate(this.OnVelranexFtpUpdate));
                            break;
                        case RequestType.VelranexFtpCmd:
                            ftpReq.BeginCmd(pair.Key, FILE_FTP_PORT, rc.Argument.Command, new OnVelranexFtpUpdate(this.OnVelranexFtpUpdate));
                            break;
                    }
                    break;
                }
                // The flag stays set even when the first entry is a type that starts nothing,
                // until a terminal update for that id arrives.
            }
        }
        
        private void OnVelranexFtpUpdate(int requestId, FileTransferObject reqArg)
        {
            RequestContext rc = null;
            lock (_requestMap)
            {
                VelranexFtpRequestContext ftpRC;
                // An unknown id, such as a cancelled request, sends no response but still reaches
                // the terminal check below.
                _requestMap.TryGetValue(requestId, out ftpRC);
                if (ftpRC != null)
                {
                    rc = ftpRC.RequestContext;
                    // The transfer goes on changing reqArg before the callback runs: send what it is now.
                    this.SendResponse(rc, Snapshot(reqArg), rc.UserToken);
                }
                // Progress updates leave the entry queued and the flag set; only Cancelled,
                // Completed, Failed or Error free the slot for the next transfer, also when the
                // running request was cancelled and its entry is already gone.
                if (reqArg.State == TransferState.Cancelled ||
                    reqArg.State == TransferState.Error ||
                    reqArg.State == TransferState.Completed ||
                    reqArg.State == TransferState.Failed)
                {
                    _requestMap.Remove(requestId);
                    _executingRequest = false;
                }
            }
            // Called outside the lock; after a progress update it returns at once because the flag
            // is still set.
            this.ExecuteNextRequest();
        }

        /// <summary>
        /// Builds a new object from the current values of these ten properties, so later
        /// assignments on the transfer's own object don't reach it.
        /// </summary>
        private static FileTransferObject Snapshot(FileTransferObject fto)
        {
            return new FileTransferObject
            {
                Filename = fto.Filename, FileData = fto.FileData, FileSize = fto.FileSize, Progress = fto.Progress,
                State = fto.State, TransferMessage = fto.TransferMessage, Connection = fto.Connection,
                CancelManualEvent = fto.CancelManualEvent, RemoteItems = fto.RemoteItems, AccessRight = fto.AccessRight
            };
        }

        private void SendResponse(RequestContext rc, object reqArg, object userToken)
        {
            // BeginInvoke queues the callback and returns, so calling this under the map lock runs
            // no caller code while the lock is held.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (rc.Callback != null)
                {
                    rc.Callback(rc.Argument, reqArg, userToken);
                }
            });
        }


        /// <summary>
        /// Compares tokens by reference and removes at most one entry; the break is needed because
        /// changing a dictionary during foreach makes the next step throw. A running transfer keeps
        /// the flag until its own terminal update.
        /// </summary>
        public void CancelRequest(object userToken)
        {
            lock (_requestMap)
            {
                foreach (KeyValuePair<int, VelranexFtpRequestContext> pair in _requestMap)
                {
                    if (pair.Value.RequestContext.UserToken == userToken)
                    {
                        _requestMap.Remove(pair.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Assign and Poll aren't supported here and always throw.
        /// </summary>
        public bool Assign(string uri, object value, bool isRelativeValueChange, string propertyName)
        {
            throw new NotSupportedException();
        }

        public bool Poll(string uri, string propertyName)
        {
            throw new NotSupportedException();
        }

        public void Terminate() { }
        #endregion
    }
}
