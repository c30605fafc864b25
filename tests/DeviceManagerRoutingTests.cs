/*
 * Registers three RecordingAdapter instances under the Ccsp, VelranexFtp and Hdmp device types and
 * checks how DeviceManager routes work to them. The constructor and Dispose clear the shared
 * adapter table, so each test starts and ends with it empty. The tests check that requests go by
 * request type, that Assign, Poll and Cancel reach only the Ccsp adapter while Terminate reaches
 * the FTP one as well, and that with no Ccsp adapter these calls answer null or false.
 */
using System;
using System.Collections.Generic;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    public class DeviceManagerRoutingTests : IDisposable
    {
        private sealed class RecordingAdapter : IProtocalAdapter
        {
            /// <summary>
            /// Filled only by the single-context Request; the list overload records "RequestList"
            /// in Calls instead, which shows whether DeviceManager split a batch.
            /// </summary>
            public readonly List<RequestType> Requests = new List<RequestType>();
            public readonly List<string> Calls = new List<string>();

            public IRequestSession CreateRequestSession(ResponseCallback2 callback, ResponseErrorCallback onError)
            {
                Calls.Add("CreateRequestSession");
                return null;
            }

            public void Request(RequestContext rc) { Requests.Add(rc.Argument.RequestType); }

            public void Request(List<RequestContext> rcList) { Calls.Add("RequestList"); }

            public void CancelRequest(object userToken) { Calls.Add("Cancel"); }

            public bool Assign(string uri, object value, bool isRelativeValueChange, string propertyName)
            {
                Calls.Add("Assign " + uri);
                // Returns true so the test can see DeviceManager pass the adapter's answer
                // through.
                return true;
            }

            public bool Poll(string uri, string propertyName)
            {
                Calls.Add("Poll " + uri);
                return true;
            }

            public void Terminate() { Calls.Add("Terminate"); }
        }

        private readonly RecordingAdapter _ccsp = new RecordingAdapter();
        private readonly RecordingAdapter _ftp = new RecordingAdapter();
        private readonly RecordingAdapter _hdmp = new RecordingAdapter();

        public DeviceManagerRoutingTests()
        {
            DeviceManager.Instance.Adapters.Clear();
        }

        public void Dispose()
        {
            DeviceManager.Instance.Adapters.Clear();
        }

        private void RegisterAll()
        {
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = _ccsp;
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.VelranexFtp] = _ftp;
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Hdmp] = _hdmp;
        }

        private static RequestContext Context(RequestType type)
        {
            // The uri and callback play no part here; only the request type decides the route.
            return new RequestContext(new RequestArguments("1.2", type), (ra, obj, token) => { });
        }

        [Fact]
        public void EachRequestReachesTheAdapterRegisteredForItsType()
        {
            RegisterAll();
            RequestType[] ftp = { RequestType.VelranexFtpGet, RequestType.VelranexFtpPut, RequestType.VelranexFtpUpgrade, RequestType.VelranexFtpCmd,
                RequestType.VelranexFtpConnect, RequestType.VelranexFtpDisconnect, RequestType.VelranexFtpDelete, RequestType.VelranexFtpMDir, RequestType.velranexFtpList };
            RequestType[] hdmp = { RequestType.HdmpConnect, RequestType.HdmpGet, RequestType.HdmpSet };
            RequestType[] ccsp = { RequestType.Connect, RequestType.Device, RequestType.Parameter, RequestType.Preset, RequestType.Method };

            var all = new List<RequestContext>();
            foreach (var t in ftp) all.Add(Context(t));
            foreach (var t in hdmp) all.Add(Context(t));
            foreach (var t in ccsp) all.Add(Context(t));
            // One batch mixes all three families; each adapter must receive its own types, in
            // order.
            DeviceManager.Instance.Request(all);

            Assert.Equal(ftp, _ftp.Requests);
            Assert.Equal(hdmp, _hdmp.Requests);
            Assert.Equal(ccsp, _ccsp.Requests);
            // The Ccsp adapter receives its requests one at a time, never through the list
            // overload.
            Assert.DoesNotContain("RequestList", _ccsp.Calls);
        }

        [Fact]
        public void AssignPollAndCancelGoToTheControlAdapter()
        {
            RegisterAll();
            Assert.True(DeviceManager.Instance.Assign("1.2.3", 5, false));
            Assert.True(DeviceManager.Instance.Poll("1.2.3", "VALUE"));
            DeviceManager.Instance.CancelRequest(this);
            DeviceManager.Instance.Terminate();

            // Calls reach the Ccsp adapter in the order they were made.
            Assert.Equal(new[] { "Assign 1.2.3", "Poll 1.2.3", "Cancel", "Terminate" }, _ccsp.Calls);
            // The FTP adapter sees only Terminate; Assign, Poll and Cancel never reach it.
            Assert.Equal(new[] { "Terminate" }, _ftp.Calls);
        }

        [Fact]
        public void WithNoAdapterRegisteredNothingIsAnswered()
        {
            // Only the FTP adapter is registered, so nothing is there to take Device requests,
            // Assign or Poll.
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.VelranexFtp] = _ftp;

            Assert.Null(DeviceManager.Instance.CreateRequestSession(RequestType.Device, (ra, res) => { }, (ra, e) => { }));
            Assert.False(DeviceManager.Instance.Assign("1.2.3", 5, false));
            Assert.False(DeviceManager.Instance.Poll("1.2.3", "VALUE"));
            DeviceManager.Instance.Request(Context(RequestType.Device));

            // The FTP adapter is never used as a fallback.
            Assert.Empty(_ftp.Requests);
            Assert.Empty(_ftp.Calls);
        }
    }
}
