namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// Keeps the tab and view type last chosen in a module view, so the next module shown opens
    /// on them. Null until a module view saves one.
    /// </summary>
    public class DeviceViewStateService
    {
        private static readonly DeviceViewStateService _instance = new DeviceViewStateService();
        private ModuleDeviceViewState _moduleDeviceViewState;

        public static DeviceViewStateService Instance
        {
            get { return _instance; }
        }

        public ModuleDeviceViewState GetModuleDeviceViewState()
        {
            return _moduleDeviceViewState;
        }

        public void SaveModuleDeviceViewState(string selectedTabId, string selectedViewType)
        {
            _moduleDeviceViewState = new ModuleDeviceViewState { SelectedTabId = selectedTabId, SelectedViewType = selectedViewType };
        }

        public class ModuleDeviceViewState
        {
            public string SelectedTabId { get; set; }
            public string SelectedViewType { get; set; }
        }
    }
}
