namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// The address of the frame this client manages, set once at start from the start arguments.
    /// </summary>
    public class HostFrameInfo
    {
        private static HostFrameInfo _instance = new HostFrameInfo();
        public static HostFrameInfo Instance
        {
            get { return _instance; }
        }

        public string FrameUri { get; set; }
    }
}
