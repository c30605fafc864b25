/*
 * Wraps a parameter model for the views. The favourite flag is read once from FavoritesService at
 * construction, and each change to it is written back. Value reads come from the model, and writes
 * go through the model's ChangeValueCommand. The model's Value change is raised again as this
 * class's own. The constructor subscribes to the model's PropertyChanged, and Dispose removes that
 * subscription.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// What the views add to a parameter model: its favourite flag (kept in FavoritesService), its
    /// shown path, a custom change command and a Value that editors bind two-way.
    /// </summary>
    public class ParameterAppExtension<T> : NotifyPropertyChangedBase, IDisposable where T : class, IParameter
    {
        /// <summary>
        /// Cached at construction and changed afterwards only through the IsFavorite setter.
        /// </summary>
        private bool _isFavorite;
        private string _path;

        public T ParameterModel { get; private set; }

        public ICommand CustomChangeValueCommand { get; private set; }

        public bool SingleParameterTable { get; set; }

        /// <summary>
        /// Setting it changes the favourite in FavoritesService.
        /// </summary>
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                if (_isFavorite != value)
                {
                    _isFavorite = value;
                    // The service is updated before the notification, so anything reacting to
                    // either one sees the new state.
                    FavoritesService.Instance.UpdateFavorite(ParameterModel.Uri, value);
                    NotifyPropertyChanged(BindingDictionary.ParameterAppExtension.IsFavorite);
                }
            }
        }

        public string Path
        {
            get { return _path; }
            private set
            {
                _path = value;
                NotifyPropertyChanged(BindingDictionary.ParameterAppExtension.Path);
            }
        }

        /// <summary>
        /// The model's value; setting it runs the model's ChangeValueCommand.
        /// </summary>
        public object Value
        {
            get { return ParameterModel.Value; }
            set
            {
                // With no command, or a value the command refuses, the write is dropped without
                // error, and Value keeps returning the model's current value.
                if (ParameterModel.ChangeValueCommand != null && ParameterModel.ChangeValueCommand.CanExecute(value))
                {
                    ParameterModel.ChangeValueCommand.Execute(value);
                }
            }
        }

        public ParameterAppExtension(T parameter, ICommand customCommand = null)
        {
            ParameterModel = parameter;
            CustomChangeValueCommand = customCommand;
            _isFavorite = FavoritesService.Instance.IsFavorite(parameter.Uri);
            // The model's event holds a reference to this wrapper until Dispose removes the
            // handler.
            parameter.PropertyChanged += OnParameterModelPropertyChanged;
        }

        public void SetPath()
        {
            // The shown path is the model's Name at the time of the call; it is not refreshed when
            // the name changes.
            Path = ParameterModel.Name;
        }

        public void Dispose()
        {
            ParameterModel.PropertyChanged -= OnParameterModelPropertyChanged;
        }

        private void OnParameterModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the model's Value change is passed on, under this class's own Value property
            // name.
            if (e.PropertyName == BindingDictionary.Parameter.Value)
            {
                NotifyPropertyChanged(BindingDictionary.ParameterAppExtension.Value);
            }
        }
    }
}
