/*
 * Code-behind for an alarm configuration view exported through MEF, one instance per import;
 * disposing the view passes disposal on to the data context of the AlarmConfiguration element.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// Interaction logic for ConfigureAlarmView.xaml
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ConfigureAlarmView : UserControl, IDisposable
    {
        #region Construction

        public ConfigureAlarmView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The as cast yields null when the data context is unset or not disposable, and
            // nothing is disposed then.
            IDisposable disposable = AlarmConfiguration.DataContext as IDisposable;

            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        #endregion
    }
}
