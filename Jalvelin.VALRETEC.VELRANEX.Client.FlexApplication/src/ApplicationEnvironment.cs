/*
 * Sets up and tears down the client's link to a frame device. Initialize picks the device address,
 * starts logging with it, requests version.xml from that address, stores the address in
 * HostFrameInfo and registers a Ccsp and a VelranexFtp adapter in the shared DeviceManager. The
 * version result comes back later through OnVersionDownloadCompleted, which hands a parsed or
 * default UiVersion to the current UI version. Terminate stops and removes the adapters, resets
 * alarm services and asks the host page to close its popup, so calling Terminate and then
 * Initialize leaves a fresh pair of adapters.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Xml.Serialization;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;


namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public class ApplicationEnvironment
    {
        public ApplicationEnvironment()
        {
        }

        public void Initialize()
        {
            string uri = "localhost"; // no host page: the program runs on this machine
            string urlDevice = string.Empty;

            try
            {
                // A non-empty FrameIP init parameter wins; App.InitParams is null when no startup
                // arguments were parsed, and then the check falls through to the fallback.
                if (App.InitParams != null && App.InitParams.ContainsKey(App.FrameIPKey) && !string.IsNullOrEmpty(App.InitParams[App.FrameIPKey]))
                {
                    urlDevice = App.InitParams[App.FrameIPKey];
                }
                else if (uri.Contains("localhost"))
                {
                    // Because uri is fixed to localhost above, this fallback address is used
                    // whenever no usable FrameIP parameter was given.
                    urlDevice = "172.25.48.31";
                }
                else
                {
                    urlDevice = uri;
                }

                Log.Initialize(uri, urlDevice);

                if (Log.CanWrite(LogDictionary.Category.Always))
                {
                    Log.Write(LogDictionary.Category.Always, String.Format("Frame URI: [{0}]", urlDevice));
                }

                //  read the UI Version from here
                XmlDownload version = new XmlDownload();
                // The result is delivered to the OnVersionDownloadCompleted callback rather than
                // returned, so none of the steps below depend on it.
                version.Execute(String.Format("http://{0}/version.xml", urlDevice), OnVersionDownloadCompleted);

                HostFrameInfo.Instance.FrameUri = urlDevice;

                //The factory method replaced initiate object here:
                DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = DeviceFactory.CreateDevice(DeviceManager.DeviceType.Ccsp, 4517);
                DeviceManager.Instance.Adapters[DeviceManager.DeviceType.VelranexFtp] = DeviceFactory.CreateDevice(DeviceManager.DeviceType.VelranexFtp);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Terminate()
        {
            // Devices are told to stop before the adapter collection is cleared, and the popup
            // call comes last; an exception from any step is swallowed, which also skips the steps
            // after it.
            try
            {
                // Tell devices they are being turned off
                DeviceManager.Instance.Terminate();
                // Device Manager is static and needs manual cleared if shell changes
                DeviceManager.Instance.Adapters.Clear();
                AlarmServices.Reset();

                HtmlPage.Window.Invoke("closePopup");
            }
            catch // in case popup window is closed before Silverlight app takes down devices, quietly catch any errors
            {
            }
        }

        /// <summary>
        /// Logging here runs only when TraceError is enabled, and a download error is logged by its
        /// message alone. A null xml and a deserialization failure both leave retreivedVersion
        /// null, so it becomes a default UiVersion and UpdateRemoteVersion is called once per
        /// callback in every case.
        /// </summary>
        internal void OnVersionDownloadCompleted(XmlDownload sender, string xml, Exception e)
        {
            if (Log.CanWrite(LogDictionary.Category.TraceError))
            {
                Log.Write(LogDictionary.Category.TraceError, String.Format("version.xml contents: {0}", (xml == null) ? "Empty" : xml));
                if (e != null)
                {
                    Log.Write(LogDictionary.Category.TraceError, String.Format("version.xml download error: {0}", e.Message));
                }
            }

            UiVersion retreivedVersion = null;

            if (xml != null)
            {
                try
                {
                    // read xml to updated UiVersion
                    StringReader reader = new StringReader(xml);
                    XmlSerializer serializer = new XmlSerializer(typeof(UiVersion));
                    retreivedVersion = serializer.Deserialize(reader) as UiVersion;
                }
                catch (Exception ex)
                {
                    if (Log.CanWrite(LogDictionary.Category.TraceError))
                    {
                        Log.Write(LogDictionary.Category.TraceError, String.Format("version.xml processing error: {0}", ex.Message));
                    }
                }
            }

            // use defaults if not received
            if (retreivedVersion == null)
            {
                retreivedVersion = new UiVersion();
            }

            UiVersionRetriever getCurrentUiVersion = new UiVersionRetriever();
            CurrentUiVersion currentUiVersion = getCurrentUiVersion.Version;

            // update the local version
            currentUiVersion.UpdateRemoteVersion(retreivedVersion);
        }
    }
}
