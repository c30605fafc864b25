/*
 * Backs a theme-selection dialog. It offers a fixed map of theme numbers to display names and
 * preselects the number saved under "DefaultTheme" in isolated storage settings, or 0 if there is
 * none. When ConfirmChangeCommand runs, it saves CurrentTheme back under that key and moves State
 * to Confirmed or IsolatedStorageError. Either way, the buttons switch so that only the abort
 * button, relabelled "Ok", stays visible. Each setter raises PropertyChanged only when the value
 * changes, and a bound view follows State through that event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.IO.IsolatedStorage;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public class ShellConfigureThemeDialogViewModel : INotifyPropertyChanged
    {
        public ShellConfigureThemeDialogViewModel()
        {
            _state = ShellConfigureThemeDialogViewStates.Initialized;

            // The callback receives whatever parameter the binding passes, and
            // OnConfirmChangeTheme ignores it.
            _confirmChangeCommand = new RoutedCommand(this.OnConfirmChangeTheme);

            _showAbortButton = true;
            _showConfirmButton = true;
            _confirmButtonText = "Ok";
            _abortButtonText = "Cancel";

            // Runs last because it assigns CurrentTheme through the notifying setter, and the
            // button fields above are already set by then.
            PopulateThemesList();
        }

        #region business properties      
        public ShellConfigureThemeDialogViewStates State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    this.NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Keys are the numbers stored as CurrentTheme and persisted on confirm; values are the
        /// names to show.
        /// </summary>
        public IDictionary<int, string> Themes 
        {
            get { return _themes; }
        }

        public ICommand ConfirmChangeCommand
        {
            get { return _confirmChangeCommand; }
        }

        /// <summary>
        /// Typed as object so a bound selector can write its selected value; whatever was last
        /// assigned here, e.g. 1 for the white theme, is what confirm saves.
        /// </summary>
        public object CurrentTheme
        {
            get { return _currentTheme; }
            set
            {
                // Equals compares values, so assigning a boxed 1 over a boxed 1 raises no
                // notification.
                if (!Equals(_currentTheme, value))
                {
                    _currentTheme = value; 
                    NotifyPropertyChanged("CurrentTheme");
                }
            }
        }

        public bool ShowConfirmButton
        {
            get { return _showConfirmButton; ; }
            set
            {
                if (_showConfirmButton != value)
                {
                    _showConfirmButton = value;
                    this.NotifyPropertyChanged("ShowConfirmButton");
                }
            }
        }

        public bool ShowAbortButton
        {
            get { return _showAbortButton; }
            set
            {
                if (_showAbortButton != value)
                {
                    _showAbortButton = value;
                    this.NotifyPropertyChanged("ShowAbortButton");
                }
            }
        }

        public string AbortButtonText
        {
            get { return _abortButtonText; }
            set
            {
                if (_abortButtonText != value)
                {
                    _abortButtonText = value;
                    this.NotifyPropertyChanged("AbortButtonText");
                }
            }
        }

        public string ConfirmButtonText
        {
            get { return _confirmButtonText; }
            set
            {
                if (_confirmButtonText != value)
                {
                    _confirmButtonText = value;
                    this.NotifyPropertyChanged("ConfirmButtonText");
                }
            }
        }
        #endregion

        #region private worker methods
        /// <summary>
        /// Builds the fixed theme map and picks the starting theme: the stored number when the
        /// lookup succeeds, otherwise 0.
        /// </summary>
        private void PopulateThemesList()
        {
            _themes = new Dictionary<int, string> { { 0, "Default Dark Theme" }, 
                                                    { 1, "White Theme" } };

            ////get stored the settings, if any
            int themeIndex = -1;

            // Any exception from reaching isolated storage is swallowed, and the first theme is
            // used instead.
            try
            {
                if (IsolatedStorageSettings.ApplicationSettings is IsolatedStorageSettings && IsolatedStorageSettings.ApplicationSettings.TryGetValue("DefaultTheme", out themeIndex))
                {
                    // The stored number is used as is, without checking that it is a key of
                    // Themes.
                    CurrentTheme = themeIndex;
                }
                else
                {
                    CurrentTheme = 0;
                }
            }
            catch
            {
                CurrentTheme = 0;
            }

        }

        /// <summary>
        /// Persists the selection and turns the dialog into a result screen, whether or not the
        /// save succeeds.
        /// </summary>
        private void OnConfirmChangeTheme(object parameter)
        {
            this.ShowAbortButton = true;
            this.ShowConfirmButton = false;

            try
            {
                // Add throws for an existing key, so an existing entry is replaced through the
                // indexer instead.
                if (IsolatedStorageSettings.ApplicationSettings.Contains("DefaultTheme"))
                {
                    IsolatedStorageSettings.ApplicationSettings["DefaultTheme"] = this.CurrentTheme;
                }
                else
                {
                    IsolatedStorageSettings.ApplicationSettings.Add("DefaultTheme", this.CurrentTheme);
                }

                // Save writes the settings to storage; without it the change would stay in memory
                // for this run only.
                IsolatedStorageSettings.ApplicationSettings.Save();

                // Set only after Save returns, so Confirmed means the value was written.
                State = ShellConfigureThemeDialogViewStates.Confirmed;
            }
            catch
            {
                // Any failure in the add, replace or save ends here, and the view shows its
                // storage-disabled state.
                State = ShellConfigureThemeDialogViewStates.IsolatedStorageError;
            }

            this.AbortButtonText = "Ok";
        }
        #endregion

        #region Declarations
        private ShellConfigureThemeDialogViewStates _state;
        private Dictionary<int, string> _themes;
        private ShellConfigureThemeDialogViewModel.RoutedCommand _confirmChangeCommand;

        private object _currentTheme;
        private bool _showConfirmButton;
        private bool _showAbortButton;
        private string _abortButtonText;
        private string _confirmButtonText;
        #endregion 

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Private classes

        /// <summary>
        /// ICommand that can always execute and forwards Execute to the callback given at
        /// construction; a null callback makes Execute do nothing.
        /// </summary>
        private class RoutedCommand : ICommand
        {
            public RoutedCommand(Action<object> callback)
            {
                _executeCallback = callback;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                if (null != _executeCallback)
                {
                    _executeCallback(parameter);
                }
            }

            public event EventHandler CanExecuteChanged;

            private Action<object> _executeCallback;
        }

        #endregion

    }
}
