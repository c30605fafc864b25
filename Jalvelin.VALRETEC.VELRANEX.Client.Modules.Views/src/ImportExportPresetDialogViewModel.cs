/*
 * Holds the three values the preset progress dialog binds to; each setter stores its value and
 * raises a change notification named after the property, every time, even when the value is
 * unchanged.
 */
using System.Windows;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// The preset progress dialog's message, progress bar and Close button.
    /// </summary>
    public class ImportExportPresetDialogViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Starts as Visibility.Visible, the enum's default, so the bar shows until a value is set.
        /// </summary>
        private Visibility _showProgressBar;
        private string _textMessage;
        /// <summary>
        /// Starts false, so Close stays disabled until a value is set.
        /// </summary>
        private bool _isCloseEnabled;

        public Visibility ShowProgressBar
        {
            get { return _showProgressBar; }
            set
            {
                _showProgressBar = value;
                NotifyPropertyChanged("ShowProgressBar");
            }
        }

        public string TextMessage
        {
            get { return _textMessage; }
            set
            {
                _textMessage = value;
                NotifyPropertyChanged("TextMessage");
            }
        }

        public bool IsCloseEnabled
        {
            get { return _isCloseEnabled; }
            set
            {
                _isCloseEnabled = value;
                NotifyPropertyChanged("IsCloseEnabled");
            }
        }
    }
}
