/*
 * Provides a user control that, when disposed, releases the view model held in its resources under
 * "ParameterControlViewModel" and the ParametersContainer element, only on the first call.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// Interaction logic for ParameterControlView.xaml
    /// </summary>
    public partial class ParameterControlView : UserControl, IDisposable
    {
        /// <summary>
        /// Set by the first Dispose call so that later calls return early.
        /// </summary>
        private bool _disposed;

        public ParameterControlView()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            if (_disposed) return;

            // The flag is set before disposing, so repeat calls stay no-ops; a missing or
            // differently typed view model resource gives null and is skipped.
            _disposed = true;

            ((IDisposable)(Resources["ParameterControlViewModel"] as ParameterControlViewModel))?.Dispose();
            ((IDisposable)ParametersContainer)?.Dispose();
        }
    }
}
