// Stand-in for the Silverlight SDK's ChildWindow (System.Windows.Controls), which WPF lacks: a
// dialog over the application's main window. Show returns at once; setting DialogResult closes it
// and raises Closed.
namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        private Window _window;
        private bool? _dialogResult;

        public event EventHandler Closed;

        public string Title { get; set; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        /// <summary>
        /// Opens a separate owned top-level window, unlike Silverlight, which draws the dialog
        /// inside the plug-in over the page.
        /// </summary>
        public void Show()
        {
            _window = new Window
            {
                Title = Title,
                Content = this,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (Application.Current != null && Application.Current.MainWindow != _window)
            {
                _window.Owner = Application.Current.MainWindow;
            }
            _window.Closed += OnWindowClosed;
            _window.Show();
        }

        public void Close()
        {
            if (_window != null)
            {
                _window.Close();
            }
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            _window.Content = null;
            _window = null;
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }
}
