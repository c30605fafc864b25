namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// The place the start arguments ask the shell to open: a container (GoToCommand) and, for a
    /// module, its slot, family and product.
    /// </summary>
    public class FlexInfo
    {
        private static readonly FlexInfo _instance = new FlexInfo();

        public static FlexInfo Instance
        {
            get { return _instance; }
        }

        public Module ModuleInfo { get; set; }

        public string Container { get; set; }

        public class Module
        {
            public string Slot { get; set; }
            public int Family { get; set; }
            public int Product { get; set; }
        }

        /// <summary>
        /// Shell message commands; receivers match the configuration ones with Contains.
        /// </summary>
        public static class GoToCommand
        {
            public const string Configuration = "Configuration";
            public const string ConfigurationFaults = "ConfigurationFaults";
            public const string ConfigurationParameters = "ConfigurationParameters";
            public const string FaultLog = "FaultLog";
            public const string ActiveFaults = "ActiveFaults";
        }
    }
}
