using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// The UI version as the frame's version.xml gives it; a new one holds the defaults.
    /// </summary>
    public class UiVersion
    {
        public UiVersion()
        {
            Version = "0.0.0";
        }

        public string Version { get; set; }
    }

    /// <summary>
    /// The UI version of this session, updated from the frame's version.xml.
    /// </summary>
    public class CurrentUiVersion : NotifyPropertyChangedBase
    {
        private UiVersion _remoteVersion = new UiVersion();

        public UiVersion RemoteVersion
        {
            get { return _remoteVersion; }
        }

        public void UpdateRemoteVersion(UiVersion version)
        {
            _remoteVersion = version;
            NotifyPropertyChanged("RemoteVersion");
        }
    }

    public class UiVersionRetriever
    {
        private static readonly CurrentUiVersion _version = new CurrentUiVersion();

        public CurrentUiVersion Version
        {
            get { return _version; }
        }
    }
}
