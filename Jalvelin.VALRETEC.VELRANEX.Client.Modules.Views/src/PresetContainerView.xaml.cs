/*
 * Code-behind for a WPF user control whose visual content is declared in its XAML; the constructor
 * only loads that markup into the control.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
    {
    public partial class PresetContainerView : UserControl
        {
        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PresetContainerView()
            {
            // Builds the element tree declared in the paired XAML, so named elements are only
            // usable after this call.
            InitializeComponent();
            }
        #region Private Methods

        /// <summary>
        /// Event handler for Size Change event
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
            {
            }
        #endregion
        #endregion
        }
    }
