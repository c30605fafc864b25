/*
 * Keeps one selected device for a preset screen and lets the user load a preset file into it or
 * save its preset to a file. The device comes from a monitored context and is updated through a
 * weak listener on that context's SelectedDeviceChanged event. A device that becomes null,
 * Inactive or Unlicensed is dropped, both on a selection change and on its own State change. Load
 * reads the whole chosen .prst file and sends it as a Preset ClientWrite request. Save sends a
 * ClientRead request, and its callback writes the returned bytes through the kept save dialog. The
 * file name, the progress dialog and the save dialog live in fields shared between each command
 * handler and its request callbacks.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Microsoft.Win32;


namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public class PresetContainerViewModel : NotifyPropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// Backs SelectedDevice; null means no usable device, and both preset requests then fail
        /// with NoDeviceMessage.
        /// </summary>
        private IDevice _selectedDevice;

        /// <summary>
        /// Raises PropertyChanged only when the reference actually changes, so assigning the same
        /// device again notifies nobody.
        /// </summary>
        public IDevice SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    NotifyPropertyChanged("SelectedDevice");
                }
            }
        }

        private IMonitoredSelectedDeviceContext _context;

        public IMonitoredSelectedDeviceContext Context
        {
            get { return _context; }
            // Every assignment runs OnContextChanged, which reads value.Device, so the value must
            // not be null.
            set
            {
                _context = value;
                OnContextChanged(_context);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Captures the application status once; its Abort flag is checked after each file dialog
        /// so no preset operation starts once it is set.
        /// </summary>
        public PresetContainerViewModel()
        {
            var retriever = new ApplicationStatusRetriever();

            _applicationStatus = retriever.AppStatus;
        }
        #endregion

        #region Methods

        private void OnContextChanged(IMonitoredSelectedDeviceContext context)
        {
            // Seeds the selection straight from the context, without the Inactive/Unlicensed check
            // or the PropertyChanged subscription that OnSelectedDeviceChanged applies.
            SelectedDevice = context.Device;

            _selectedDeviceChangedWeakListener = new WeakEventListener<PresetContainerViewModel, object, SelectedDeviceChangedEventArgs>(this);
            _selectedDeviceChangedWeakListener.OnDetachAction = weakEventListener =>
            {
                context.SelectedDeviceChanged -= _selectedDeviceChangedWeakListener.OnEvent;
            };
            // The handler calls back through the instance the listener supplies, so this lambda
            // does not capture the view model itself.
            _selectedDeviceChangedWeakListener.OnEventAction = (instance, source, eventArgs) =>
            {
                instance.OnSelectedDeviceChanged(source, eventArgs);
            };

            context.SelectedDeviceChanged += _selectedDeviceChangedWeakListener.OnEvent;
        }
        /// <summary>
        /// Example: with device A selected, an event carrying an active device B unsubscribes A,
        /// selects B and subscribes to B; a later event carrying B as Unlicensed unsubscribes B and
        /// clears the selection.
        /// </summary>
        public void OnSelectedDeviceChanged(object sender, SelectedDeviceChangedEventArgs e)
        {
            if (e.SelectedDevice == null || e.SelectedDevice.State == DeviceState.Inactive || e.SelectedDevice.State == DeviceState.Unlicensed)
            {
                if (SelectedDevice != null)
                {
                    SelectedDevice.PropertyChanged -= OnDevicePropertyChanged;
                    SelectedDevice = null;
                }

                return;
            }

            // Unsubscribing the old device matters because OnDevicePropertyChanged clears
            // SelectedDevice whenever any subscribed sender turns Inactive, even one no longer
            // selected.
            if (SelectedDevice != null)
            {
                SelectedDevice.PropertyChanged -= OnDevicePropertyChanged;
            }

            SelectedDevice = e.SelectedDevice;
            SelectedDevice.PropertyChanged += OnDevicePropertyChanged;
        }

        /// <summary>
        /// Reacts only to the State property; all other property changes are ignored. The state
        /// tested is the sender's, not SelectedDevice's, so only the current device should stay
        /// subscribed.
        /// </summary>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var device = sender as IDevice;

            if (device == null || SelectedDevice == null)
            {
                return;
            }

            if (e.PropertyName == BindingDictionary.Device.State)
            {
                if (device.State == DeviceState.Inactive || device.State == DeviceState.Unlicensed)
                {
                    SelectedDevice.PropertyChanged -= OnDevicePropertyChanged;
                    SelectedDevice = null;
                }
            }
        }

        /// <summary>
        /// A dialog failure is logged and leaves fileInfo null, and a cancel returns early; either
        /// way no progress dialog opens and nothing is sent.
        /// </summary>
        private void OnLoadPreset(object parameter)
        {
            FileInfo fileInfo = null;
            try
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = "Preset Files (*.prst)|*.prst";
                dlg.FilterIndex = 1;
                dlg.Multiselect = false;

                // ShowDialog returns a nullable bool, so only an explicit false counts as cancel.
                if (dlg.ShowDialog() == false)
                {
                    return;
                }

                if (!String.IsNullOrEmpty(dlg.FileName))
                {
                    fileInfo = new FileInfo(dlg.FileName);
                    // SafeFileName has no path; it is used only in progress and log messages.
                    _importExportFileName = dlg.SafeFileName;
                }
            }
            catch (Exception ex)
            {
                if (Log.CanWrite(LogDictionary.Category.CatConfiguration))
                {
                    Log.Write(LogDictionary.Category.CatConfiguration, String.Format(
                        CultureInfo.CurrentCulture, "PresetContainerViewModel:OnLoadPReset() -> Error while showing open-file dialog. {0}", ex.Message));
                }
            }

            if (_applicationStatus.Abort)
            {
                return;
            }

            if (fileInfo == null)
            {
                return;
            }

            // A new progress dialog is built for each load. Its view model is taken by casting
            // LayoutRoot.DataContext, so the view must supply that type. Show, not ShowDialog,
            // lets the method go on to the import.
            _progressDialog = new ImportExportPresetDialogView();
            _progressDialogModel = (ImportExportPresetDialogViewModel)_progressDialog.LayoutRoot.DataContext;
            _progressDialogModel.ShowProgressBar = Visibility.Collapsed;
            _progressDialog.Title = ImportProgressTitle;
            _progressDialog.Show();

            ImportPreset(fileInfo);
        }
        /// <summary>
        /// Reads the whole file into one byte array sized from stream.Length: a 2,048-byte file
        /// gives a 2,048-byte array and a single Read. Read errors are shown in the dialog with
        /// Close enabled, and finally closes the stream on both paths.
        /// </summary>
        private void ImportPreset(FileInfo fileInfo)
        {
            Stream stream = null;
            byte[] content = null;

            _progressDialogModel.TextMessage = String.Format("Reading file {0} ...", _importExportFileName);
            try
            {
                stream = fileInfo.OpenRead();
                content = new byte[stream.Length];
                stream.Read(content, 0, (int)stream.Length);
            }
            catch (Exception ex)
            {
                if (Log.CanWrite(LogDictionary.Category.CatConfiguration))
                {
                    var str = String.Format(
                        CultureInfo.CurrentCulture,
                        "PresetListViewModel.ShowImportPresetDialog() -> Error while reading preset file {0}. {1}",
                        _importExportFileName,
                        ex.Message);
                    Log.Write(LogDictionary.Category.CatConfiguration, str);
                }
                _progressDialogModel.TextMessage = String.Format("Error occured while accessing the file: {0}\n{1}", _importExportFileName, ex.Message);
                _progressDialogModel.IsCloseEnabled = true;
                return;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                stream = null;
                fileInfo = null;
            }


            _progressDialogModel.TextMessage = String.Format("Loading preset {0} ...", _importExportFileName);
            // SelectedDevice is read at send time: a device dropped after the dialog opened ends
            // the load with an error the dialog shows.
            if (SelectedDevice == null)
            {
                OnClientWritePresetError(null, new InvalidOperationException(NoDeviceMessage));
                return;
            }
            // A request session is created per load. The ClientWrite request carries the file
            // bytes as its payload, and its outcome is reported through the two handlers below.
            var session = DeviceManager.Instance.CreateRequestSession(RequestType.Preset, OnClientWritePresetCallback, OnClientWritePresetError);
            var request = new RequestArguments(SelectedDevice.Uri, RequestType.Preset, PresetCommand.ClientWrite, content, null);
            session.Request(request);
        }

        /// <summary>
        /// Also called directly with a null request when no device is selected. It enables Close so
        /// the user can dismiss the dialog.
        /// </summary>
        private void OnClientWritePresetError(RequestArguments ra, Exception err)
        {
            _progressDialogModel.TextMessage = String.Format(
                "Failed to load preset {0}.\nError: {1}",
                _importExportFileName,
                err.Message);
            _progressDialogModel.IsCloseEnabled = true;
        }
        /// <summary>
        /// Returns without touching the dialog when no progress dialog exists or the response is
        /// null.
        /// </summary>
        private void OnClientWritePresetCallback(RequestArguments ra, Response res)
        {
            if (_progressDialog == null || res == null)
            {
                return;
            }

            _progressDialogModel.TextMessage = String.Format("Finished loading preset {0}.", _importExportFileName);
            _progressDialogModel.IsCloseEnabled = true;
        }

        /// <summary>
        /// The save dialog is kept in a field because the read callback later writes through it. It
        /// is discarded only on cancel or in that callback's finally block.
        /// </summary>
        private void OnSavereset(object parameter)
        {
            _importExportFileName = null;
            try
            {
                // A dialog left over from an earlier run, such as one ended by the Abort check, is
                // reused here rather than rebuilt.
                if (_saveDialog == null)
                {
                    _saveDialog = new SaveFileDialog();
                    _saveDialog.Filter = "Preset Files (*.prst)|*.prst";
                    _saveDialog.FilterIndex = 1;
                }

                if (_saveDialog.ShowDialog() == false)
                {
                    // Dropping a cancelled dialog forces a fresh one on the next save.
                    _saveDialog = null;
                    return;
                }

                _importExportFileName = _saveDialog.SafeFileName;
            }
            catch (Exception ex)
            {
                if (Log.CanWrite(LogDictionary.Category.CatConfiguration))
                {
                    var str = String.Format("PresetListViewModel.ShowExportPresetDialog() -> Error while showing save-file dialog. {0}", ex.Message);
                    Log.Write(LogDictionary.Category.CatConfiguration, str);
                }
                return;
            }

            if (_applicationStatus.Abort)
            {
                return;
            }

            _progressDialog = new ImportExportPresetDialogView();
            _progressDialogModel = (ImportExportPresetDialogViewModel)_progressDialog.LayoutRoot.DataContext;
            _progressDialogModel.ShowProgressBar = Visibility.Collapsed;
            _progressDialog.Title = ExportProgressTitle;
            _progressDialog.Show();

            ExportPreset();
        }

        /// <summary>
        /// Sends a ClientRead request with no payload; the device's preset is expected back as a
        /// byte array in the response.
        /// </summary>
        private void ExportPreset()
        {
            if (_progressDialogModel != null)
            {
                _progressDialogModel.TextMessage = String.Format("Saving preset to {0} ...", _importExportFileName);
            }

            if (SelectedDevice == null)
            {
                OnClientReadPresetError(null, new InvalidOperationException(NoDeviceMessage));
                return;
            }
            var session = DeviceManager.Instance.CreateRequestSession(RequestType.Preset, OnClientReadPresetCallback, OnClientReadPresetError);
            var request = new RequestArguments(SelectedDevice.Uri, RequestType.Preset, PresetCommand.ClientRead, null, null);
            session.Request(request);
        }

        /// <summary>
        /// Also used for the no-device case with a null request; it enables Close so the dialog can
        /// be dismissed.
        /// </summary>
        private void OnClientReadPresetError(RequestArguments ra, Exception err)
        {
            _progressDialogModel.TextMessage = String.Format(
                "Failed to download preset {0}.\nError: {1}.",
                _importExportFileName,
                err.Message);
            _progressDialogModel.IsCloseEnabled = true;
        }

		private void OnClientReadPresetCallback(RequestArguments ra, Response res)
        {
            // A result that is not a byte array becomes null and is ignored, like a missing
            // dialog.
            var content = res.Result as byte[];
            if (_progressDialog == null || _saveDialog == null || content == null)
            {
                return;
            }

            _progressDialogModel.TextMessage = String.Format("Finished downloading preset.");

            Stream stream = null;

            try
            {
                // OpenFile opens the file chosen in the save dialog for writing.
                stream = _saveDialog.OpenFile();
                stream.Write(content, 0, content.Length);
                stream.Flush();
                // Closing and nulling here means the Dispose in finally only runs when the write
                // fails partway.
                stream.Close();
                stream = null;
            }
            catch (Exception ex)
            {
                if (Log.CanWrite(LogDictionary.Category.CatConfiguration))
                {
                    var str = String.Format("PresetListViewModel.OnExportPresetCallback() -> Error while opening file to write. {0}", ex.Message);
                    Log.Write(LogDictionary.Category.CatConfiguration, str);
                }
                _progressDialogModel.TextMessage = String.Format("Error occured while writing to the file: {0}", _importExportFileName);
                _progressDialogModel.IsCloseEnabled = true;
                return;
            }
            finally
            {
                if (stream != null) { stream.Dispose(); }
                // Cleared on success and on failure, so every save needs a new trip through the
                // save dialog.
                _saveDialog = null;
            }

            _progressDialogModel.TextMessage = String.Format("Finished saving preset to {0}.", _importExportFileName);
            _progressDialogModel.IsCloseEnabled = true;
        }

        #endregion

        #region Variables
        /// <summary>
        /// Replaced on every context change; its detach action unsubscribes from the context
        /// captured at that time.
        /// </summary>
        private WeakEventListener<PresetContainerViewModel, object, SelectedDeviceChangedEventArgs> _selectedDeviceChangedWeakListener;
        private const string ImportProgressTitle = "Load Preset";
        private const string ExportProgressTitle = "Save Preset";
        /// <summary>
        /// Passed as an exception message, so the error handlers show it in the progress dialog.
        /// </summary>
        private const string NoDeviceMessage = "No device is selected.";
        #endregion

        #region Commands

        private DelegateCommand<object> _loadPresetCommand;
        public ICommand LoadPresetCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                return _loadPresetCommand ?? (_loadPresetCommand = new DelegateCommand<object>(OnLoadPreset));
            }
        }

        private SaveFileDialog _saveDialog;
        private IApplicationStatus _applicationStatus;
        /// <summary>
        /// Set per operation and read by the later callbacks; a new load or save replaces it.
        /// </summary>
        private string _importExportFileName;
        /// <summary>
        /// Only one progress dialog is tracked, so a callback from an earlier operation updates
        /// whichever dialog was opened last.
        /// </summary>
        private ImportExportPresetDialogView _progressDialog;
        private ImportExportPresetDialogViewModel _progressDialogModel;
        private DelegateCommand<object> _savePresetCommand;
        public ICommand SavePresetCommand
        {
            get
            {
                return _savePresetCommand ?? (_savePresetCommand = new DelegateCommand<object>(OnSavereset));
            }
        }
        #endregion
    }

}
