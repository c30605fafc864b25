/*
 * Shows a connect task while the view connects to the host frame, then fills a tab control with
 * the content of every imported shell module factory. On load, the view subscribes to the
 * application status's connection change and starts the connect. The first change it receives
 * decides between a failed task and the tabs. The tabs are built on the dispatcher, and the place
 * named in FlexInfo's container is selected and sent once as a shell message.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
    using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;

    /// <summary>
    /// Interaction logic for FlexShellView.xaml
    /// </summary>
    public partial class FlexShellView : UserControl
    {
        public FlexShellView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception exp)
            {
                throw exp;
            }
            this.Loaded += OnLoaded;
        }

        [ImportMany(typeof(IShellModuleFactory))]
        public IEnumerable<IShellModuleFactory> ShellModuleFactories { get; set; }

        private IApplicationStatus _appStatus;
        private Task _connectTask;

        // On load: connect to the frame, showing the task in the initialization area.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing stops a later Loaded, for example after the view is re-added to the
            // visual tree, from starting a second connect.
            this.Loaded -= OnLoaded;
            _connectTask = new Task { Type = TaskType.Connect, Description = "Connecting to the frame " + HostFrameInfo.Instance.FrameUri, State = TaskState.Running, ShowProgress = Visibility.Visible };
            // The list holds only this task, and its property notifications keep the shown
            // description, state and progress current.
            Tasks.ItemsSource = new ObservableCollection<Task> { _connectTask };
            VisualStateManager.GoToElementState(LayoutRoot, "InitializeFlexApp", false);

            _appStatus = new ApplicationStatusRetriever().AppStatus;
            _appStatus.ConnectionStatusChanged += OnConnectionStatusChanged;
            // The handler is attached before ConnectTo so that a status change raised during the
            // call is not missed.
            _appStatus.ConnectTo(HostFrameInfo.Instance.FrameUri);
        }

        private void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // This view's connect has its answer; a later login's view follows its own.
            _appStatus.ConnectionStatusChanged -= OnConnectionStatusChanged;
            // BeginInvoke queues the work on the view's dispatcher thread, where the task's bound
            // properties and the tab control are changed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Once the task is Done, a repeat answer returns here, so the tabs are never added
                // twice.
                if (_connectTask.State == TaskState.Done)
                    return;
                _connectTask.ShowProgress = Visibility.Collapsed;
                // A null connection counts as a failure and leaves the message part empty, giving
                // "The frame could not be reached: ".
                if (e.Connection == null || !e.Connection.IsConnected)
                {
                    _connectTask.State = TaskState.Failed;
                    _connectTask.Description = "The frame could not be reached: " + (e.Connection == null ? "" : e.Connection.Message);
                    return;
                }
                _connectTask.State = TaskState.Done;
                ShowTabs();
            }));
        }

        // The tabs are the exported shell modules; then the place the start arguments name opens.
        private void ShowTabs()
        {
            // Imports are satisfied only after a successful connect, so ShellModuleFactories stays
            // unset until then.
            AttributedModelServices.SatisfyImportsOnce((ICompositionService)AppDomain.CurrentDomain.GetData("CompositionContainer"), this);
            foreach (IShellModuleFactory factory in ShellModuleFactories)
            {
                FlexTabs.Items.Add(new TabItem { Header = factory.GetName(), Content = factory.Create() });
            }
            // The first module tab is the default, and the start place below may replace it.
            FlexTabs.SelectedIndex = 0;
            VisualStateManager.GoToElementState(LayoutRoot, "ShowFlexTabs", false);

            string place = FlexInfo.Instance.Container;
            if (place == null)
                return;
            // The match is by substring, so a place of "Setup/Network" selects the first tab whose
            // header is contained in it, such as "Network".
            TabItem tab = FlexTabs.Items.OfType<TabItem>().FirstOrDefault(t => place.Contains((string)t.Header));
            if (tab != null)
                FlexTabs.SelectedItem = tab;
            FlexInfo.Module module = FlexInfo.Instance.ModuleInfo;
            // With no module the device is the frame URI plus ":1.0.0"; with a module in slot 3 it
            // is the frame URI plus ":1.0.3".
            string device = module == null
                ? HostFrameInfo.Instance.FrameUri + ":1.0.0"
                : String.Format("{0}:1.0.{1}", HostFrameInfo.Instance.FrameUri, module.Slot);
            // The message is sent even when no tab matched the place.
            new ShellMessengerRetriever().Messenger.Send<Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces.IShellMessage>(new ShellMessage(place, device));
            // The start arguments' place opens once, not again after a new login.
            FlexInfo.Instance.Container = null;
        }
    }
}
