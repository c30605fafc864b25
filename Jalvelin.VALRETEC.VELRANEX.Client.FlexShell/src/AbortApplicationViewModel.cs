/*
 * Holds the text and visibility state bound by the abort popup and toggles an expandable details
 * section. Each setter raises a property-change notification. DetailMessage also shows the details
 * button only when the message is non-empty. The details command flips a private flag and switches
 * the section's visibility and the arrow label together, starting from collapsed.
 */
using System.Windows;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    public class AbortApplicationViewModel : NotifyPropertyChangedBase
    {

        private string _title;
        private string _detailMessage;
        private string _summary;
        private ICommand _detailButtonCommand;
        /// <summary>
        /// This starts collapsed, so the details button stays hidden until a non-empty
        /// DetailMessage is set.
        /// </summary>
        private Visibility _detailButtonVisibility = Visibility.Collapsed;
        /// <summary>
        /// Tracks whether the details are expanded; the command handler keeps it in step with
        /// DetailsVisibility and ShowDetailsLabel.
        /// </summary>
        private bool _isShowDetail = false;
        private Visibility _detailsVisibility = Visibility.Collapsed;
        private string _showDetailsLabel = "Details >>";

        public AbortApplicationViewModel()
        {
        }

        public string Title
        {
            get { return _title; }

            // Unlike the guarded setters, this raises the notification even when the value is
            // unchanged; Summary behaves the same way.
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public string DetailMessage
        {
            get { return _detailMessage; }

            set
            {
                // Setting the same text again skips both the notification and the visibility
                // update. For example, going from null to "" counts as a change, yet the button
                // stays Collapsed because IsNullOrEmpty is true for both.
                if (_detailMessage != value)
                {
                    _detailMessage = value;
                    NotifyPropertyChanged("DetailMessage");
                    DetailButtonVisibility = string.IsNullOrEmpty(_detailMessage) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        public string Summary
        {
            get { return _summary; }

            set
            {
                _summary = value;
                NotifyPropertyChanged("Summary");
            }
        }

        public Visibility DetailButtonVisibility
        {
            get { return _detailButtonVisibility; }
            set
            {
                if (_detailButtonVisibility != value)
                {
                    _detailButtonVisibility = value;
                    NotifyPropertyChanged("DetailButtonVisibility");
                }
            }
        }

        public Visibility DetailsVisibility
        {
            get { return _detailsVisibility; }
            set
            {
                if (_detailsVisibility != value)
                {
                    _detailsVisibility = value;
                    NotifyPropertyChanged("DetailsVisibility");
                }
            }
        }

        public string ShowDetailsLabel
        {
            get { return _showDetailsLabel; }
            set
            {
                if (_showDetailsLabel != value)
                {
                    _showDetailsLabel = value;
                    NotifyPropertyChanged("ShowDetailsLabel");
                }
            }
        }

        public ICommand DetailButtonCommand
        {
            get
            {
                // The command is created on the first get and cached, so every binding receives
                // the same instance.
                if (_detailButtonCommand == null)
                    _detailButtonCommand = new DelegateCommand<object>(ClickDetailButtonCommandHandler);

                return _detailButtonCommand;
            }
        }

        /// <param name="parameter"></param>
        public void ClickDetailButtonCommandHandler(object parameter)
        {
            // For example, the first click sets the flag to true, shows the section and changes
            // the label to "Details <<"; a second click collapses it and restores "Details >>".
            _isShowDetail = !_isShowDetail;
            if (_isShowDetail)
            {
                DetailsVisibility = Visibility.Visible;
                ShowDetailsLabel = "Details <<";
            }
            else
            {
                DetailsVisibility = Visibility.Collapsed;
                ShowDetailsLabel = "Details >>";
            }
        }

    }
}
