using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
    /// <summary>
    /// The events (fault log) of the alarm service, by device or all (EventsViewModel).
    /// </summary>
    public partial class EventsView : UserControl
    {
        public EventsView()
        {
            InitializeComponent();
        }

        // A display option chosen regroups the events.
        private void OnDisplayOptionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((EventsViewModel)Resources["EventsViewModel"]).SelectDisplayOptionCommand.Execute(null);
        }
    }
}
