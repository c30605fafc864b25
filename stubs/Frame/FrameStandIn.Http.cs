// The frame stand-in's HTTP part: the frame's web server, of which the client reads /version.xml
// (the UI version check). It serves version.xml from the file folder when one is put there, else
// the frame's own.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Frame
{
    public sealed partial class FrameStandIn
    {
        public const string VersionXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><UiVersion><Version>1.0.0</Version></UiVersion>";

        private HttpListener _http;

        partial void StartHttp()
        {
            _http = new HttpListener();
            _http.Prefixes.Add(String.Format("http://{0}:{1}/", Address, HttpPort));
            _http.Start();
            new Thread(ServeHttp) { IsBackground = true, Name = "Frame.Http" }.Start();
        }

        partial void StopHttp()
        {
            if (_http != null)
            {
                _http.Close();
                _http = null;
            }
        }

        private void ServeHttp()
        {
            HttpListener http = _http;
            while (http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    if (context.Request.Url.AbsolutePath != "/version.xml")
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    string file = Path.Combine(FileFolder, "version.xml");
                    byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes(VersionXml);
                    response.ContentType = "text/xml";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }
    }
}
