namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    using System;
    using System.Windows;
    using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
    /// <summary>
    /// Views bind to these properties, so every setter must raise PropertyChanged with the exact
    /// property name or bindings stop updating.
    /// </summary>
    public class Task : NotifyPropertyChangedBase
    {
        public TaskType Type { get; set; }

        /// <summary>
        /// the _description is the description of the task
        /// </summary>
        private string _description;

        /// <summary>
        /// the _state is the current state of the task
        /// </summary>
        private TaskState _state;

        /// <summary>
        /// _showProgress is used to decide if the progress bar should be shown
        /// </summary>
        private Visibility _showProgress;

        /// <summary>
        /// the _currentProgressStep is the current value of the progress bar
        /// </summary>
        private int _currentProgressStep;

        /// <summary>
        /// the _finishedProgressStep is the max value of the progress bar
        /// </summary>
        private int _finishedProgressStep;

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Description raises a change notification even when the value is unchanged,
                // unlike the progress properties.
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public TaskState State
        {
            get
            {
                return _state;
            }
            set
            {
                // State always notifies, so assigning the same state again still refreshes bound
                // views.
                _state = value;
                NotifyPropertyChanged("State");
            }
        }

        public Visibility ShowProgress
        {
            get
            {
                return _showProgress;
            }
            set
            {
                // Notifying only on real changes avoids redundant binding updates while progress
                // is reported often.
                if (_showProgress != value)
                {
                    _showProgress = value;
                    this.NotifyPropertyChanged("ShowProgress");
                }
            }
        }

        /// <summary>
        /// the CurrentProgressStep is the current value of the progress bar
        /// </summary>
        public int CurrentProgressStep
        {
            get
            {
                return _currentProgressStep;
            }
            set
            {
                // No check keeps this value between zero and FinishedProgressStep, so callers must
                // keep it in range.
                if (_currentProgressStep != value)
                {
                    _currentProgressStep = value;
                    this.NotifyPropertyChanged("CurrentProgressStep");
                }
            }
        }

        /// <summary>
        /// the FinishedProgressStep is the max value of the progress bar
        /// </summary>
        public int FinishedProgressStep
        {
            get
            {
                return _finishedProgressStep;
            }
            set
            {
                // Raising the maximum does not reset CurrentProgressStep, so a restarted task
                // should set both.
                if (_finishedProgressStep != value)
                {
                    _finishedProgressStep = value;
                    this.NotifyPropertyChanged("FinishedProgressStep");
                }
            }
        }
    }
}
