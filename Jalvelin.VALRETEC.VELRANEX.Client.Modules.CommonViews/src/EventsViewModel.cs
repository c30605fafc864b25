namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows.Data;
    using System.Windows.Input;

    using Framework.DeviceManagement;
    using Services;

    public class EventsViewModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Index into DisplayOptions; it must match the position of "By Device" in the array built
        /// in the constructor.
        /// </summary>
        private const int OptionByDevice = 0;
        private ICollectionView _eventList;
        private IList<string> _displayOptions;
        private object _selectedDisplayOption;
        private DelegateCommand<object> _selectDisplayOptionCommand;
        private DelegateCommand<object> _clearAllCommand;

        // The definition of what display options are available and the use of a list of GroupDescriptions in the collection view
        // is just to allow for easy future enhancements.  Additional display option choices can easily be added and a sequence of GroupDescriptions
        // can also easily be used for more complex hierarchies..
        public ICollectionView EventList
        {
            get
            {
                return this._eventList;
            }
        }

        public IList<string> DisplayOptions
        {
            get
            {
                return this._displayOptions;
            }
        }

        public object SelectedDisplayOption
        {
            get
            {
                return this._selectedDisplayOption;
            }

            set
            {
                if (this._selectedDisplayOption != value)
                {
                    this._selectedDisplayOption = value;
                    this.NotifyPropertyChanged("SelectedDisplayOption");
                }
            }
        }

        public ICommand SelectDisplayOptionCommand
        {
            get
            {
                return this._selectDisplayOptionCommand;
            }
        }

        public ICommand ClearAllCommand
        {
            get
            {
                return this._clearAllCommand;
            }
        }

        public EventsViewModel()
        {
            // The view is the default view of the shared event list, so grouping set here applies
            // to every binding that uses that list's default view.
            this._eventList = CollectionViewSource.GetDefaultView(AlarmServices.Instance.AllEventList);
            // This subscription keeps the service holding a reference to this instance until
            // Dispose removes the handler.
            AlarmServices.Instance.AllEventList.CollectionChanged += AllEventList_CollectionChanged;

            this._displayOptions = new[]
                                   {
                                       "By Device", // local OptionByDevice relies on this
                                       "All Events"
                                   };

            // The initial selection is stored directly, bypassing the setter, so no change
            // notification is raised during construction.
            this._selectedDisplayOption = this.DisplayOptions[OptionByDevice];

            this._selectDisplayOptionCommand = new DelegateCommand<object>(this.OnSelectedDisplayOption);
            this._clearAllCommand = new DelegateCommand<object>(this.OnClearAllCommand);

            // Applies the initial grouping; the parameter is ignored.
            this.OnSelectedDisplayOption(null);
        }

        /// <summary>
        /// The alarm event list has changed so the display by node must be redisplayed.
        /// The methods require a parameter but it is not used here.
        /// </summary>
        private void AllEventList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the shared list, including a clear, reapplies the current grouping.
            this.OnSelectedDisplayOption(null);
        }

        private void OnSelectedDisplayOption(object parameter)
        {
            // With no selection the existing grouping is left unchanged.
            if (this.SelectedDisplayOption != null)
            {
                // Comparison is by string value; a selection that is not a string or not "By
                // Device" falls through to the flat list.
                if (string.Equals(this.SelectedDisplayOption as string, this.DisplayOptions[EventsViewModel.OptionByDevice]))
                {
                    // This rebuilds the GroupDescriptions collection with a simple list containing a single GroupDescription.
                    this._eventList.GroupDescriptions.Clear();
                    // Groups rows by the TreeNode property of each event; the name must match that
                    // property exactly or grouping will not resolve it.
                    this._eventList.GroupDescriptions.Add(new PropertyGroupDescription("TreeNode"));
                }
                else
                {
                    this._eventList.GroupDescriptions.Clear();
                }
            }
        }

        /// <summary>
        /// To clear all the events
        /// </summary>
        private void OnClearAllCommand(object parameter)
        {
            // Clears the shared list itself, so every view of it is emptied and CollectionChanged
            // regroups this view.
            AlarmServices.Instance.AllEventList.Clear();
        }

        #region IDisposable Members

        /// <summary>
        /// Perform cleanup necessary when the object is no longer needed.
        /// </summary>
        public void Dispose()
        {
            // Must use the same handler instance that was added in the constructor so the service
            // stops referencing this object.
            AlarmServices.Instance.AllEventList.CollectionChanged -= AllEventList_CollectionChanged;
        }

        #endregion
    }
}
