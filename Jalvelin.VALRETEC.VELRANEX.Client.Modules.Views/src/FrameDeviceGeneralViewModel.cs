/*
 * Builds the parameter views for a frame device. Assigning Context records the device, replaces
 * the DeviceAppExtension (disposing any previous one) and appends an "All" parameter tree option,
 * which becomes the selected one. That tree is built from a FavoritesViewContext that relays the
 * shared favorites service's change notifications. SaveFavoritesCommand asks the favorites service
 * to save this device's favorites under the current user's profile name, so Context must be set
 * first. Dispose releases the current extension.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public class FrameDeviceGeneralViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private IDeviceContext _context;
        private DeviceAppExtension _deviceAppExt;
        private IDevice _frameDevice;
        private ObservableCollection<ISwitchableParameterControlView> _parameterControlViews;
        private ISwitchableParameterControlView _selectedParameterControlView;
        private FavoritesViewContext _favoritesViewContext;
        private ICommand _saveFavoritesCommand;

        public IDeviceContext Context
        {
            get { return _context; }
            set
            {
                _context = value;
                // No equality check; each assignment reruns the whole context setup.
                OnContextChanged(_context);
            }
        }

        public DeviceAppExtension DeviceAppExt
        {
            get { return _deviceAppExt; }
            set
            {
                if (_deviceAppExt != value)
                {
                    _deviceAppExt = value;
                    NotifyPropertyChanged("DeviceAppExt");
                }
            }
        }
        /// <summary>
        /// Allows us to access our favorites service for this device.
        /// </summary>
        public IFavoritesService DeviceFavoritesService
        {
            get { return FavoritesService.Instance; }
        }

        public IDevice FrameDevice
        {
            get
            { return _frameDevice; }
            private set
            {
                if (_frameDevice != value)
                {
                    _frameDevice = value;
                    NotifyPropertyChanged("FrameDevice");
                }
            }
        }

        public IList<ISwitchableParameterControlView> ParameterControlViews
        { get { return _parameterControlViews; } }

        public ISwitchableParameterControlView SelectedParameterControlView
        {
            get { return _selectedParameterControlView; }
            set
            {
                if (_selectedParameterControlView != value)
                {
                    _selectedParameterControlView = value;
                    NotifyPropertyChanged("SelectedParameterControlView");
                }
            }
        }

        public ICommand SaveFavoritesCommand
        { get { return _saveFavoritesCommand; } }


        public FrameDeviceGeneralViewModel()
        {
            _parameterControlViews = new ObservableCollection<ISwitchableParameterControlView>();
            _selectedParameterControlView = null;
            _favoritesViewContext = null;
            _saveFavoritesCommand = new DelegateCommand<object>(OnSaveFavoritesRequested);
        }

        private void OnContextChanged(IDeviceContext context)
        {
            FrameDevice = context.Device;

            if (DeviceAppExt != null)
            {
                // The previous extension is disposed before it is replaced, so each replaced
                // extension is released.
                DeviceAppExt.Dispose();
            }

            DeviceAppExt = new DeviceAppExtension(_context.Device);
            
            // Runs after FrameDevice is set, because the favorites context it builds reads
            // FrameDevice.
            GenerateParameterControlViews();
        }

        /// <summary>
        /// Creates the parameter control view for the device.
        /// </summary>
        private void GenerateParameterControlViews()
        {
            // Replaced on each call; the save command uses whichever context was built last.
            _favoritesViewContext = new FavoritesViewContext(FrameDevice);

            ISwitchableParameterControlView view = new DeviceParameterControlViewOption("All", ParameterTreeViewFactory.Create(_favoritesViewContext, false, "", "ParameterPanelItemNoFavoritesStyle"));
            // Appended without clearing: after two context assignments the list holds two "All"
            // entries, with the newer one selected.
            ParameterControlViews.Add(view);

            //Always have All selected by default.
            SelectedParameterControlView = view;
        }

       

        private void OnSaveFavoritesRequested(object parameter)
        {
            ICurrentUser currentUser = CurrentUserRetriever.Instance.CurrentUser;
            // Needs Context set, so that _favoritesViewContext is non-null, and a current user
            // with a profile; the first argument is passed as null.
            FavoritesService.Instance.SaveDeviceFavorites(null, _favoritesViewContext.Device.ObjectId,currentUser.Profile.Name);
        }

        #region Private classes
        internal class FavoritesViewContext : IFavoriteViewContext
        {
            public FavoritesViewContext(IDevice device)
            {
                Device = device;
                // Forwards each service notification with this context as the sender; with no
                // subscribers the ?. skips the call.
                FavoritesService.Instance.OnFavoritesChanged += () => FavoritesChanged?.Invoke(this, EventArgs.Empty);
            }

            public IDevice Device { get; private set; }

            public event EventHandler FavoritesChanged;
        }
        #endregion

        public void Dispose()
        {
            // Disposes only the extension; the parameter views and favorites context are left as
            // they are.
            if (DeviceAppExt != null)
            {
                DeviceAppExt.Dispose();
            }
        }
    }
}
