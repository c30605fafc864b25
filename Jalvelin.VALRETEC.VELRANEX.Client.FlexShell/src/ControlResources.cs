namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    using System;
    using System.Windows;

    /// <summary>
    /// Class used to resolve any resource
    /// from the generic dictionary.
    /// </summary>
    internal class ControlResources
    {
        #region Constructor.

        public ControlResources()
        {
        }
        #endregion

        #region Static Declarations.

        /// <summary>
        /// The pack URI names this assembly, so renaming the assembly or moving Themes/Generic.xaml
        /// breaks every lookup through this dictionary.
        /// </summary>
        public static ResourceDictionary Resources = new ResourceDictionary { Source = new Uri("/Jalvelin.VALRETEC.VELRANEX.Client.FlexShell;component/Themes/Generic.xaml", UriKind.Relative) };
        #endregion
    }
}
