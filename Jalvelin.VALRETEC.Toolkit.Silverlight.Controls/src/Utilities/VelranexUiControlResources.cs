/*
 * Lazily builds one ResourceDictionary from the assembly's Generic.xaml and hands the same
 * instance to every later caller.
 */
using System;
using System.Windows;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities
{
    /// <summary>
    /// The controls' shared resources (Themes/Generic.xaml of this assembly), loaded on first use.
    /// </summary>
    public static class VelranexUiControlResources
    {
        private static ResourceDictionary m_Resources;

        public static ResourceDictionary Resources
        {
            get
            {
                if (m_Resources == null)
                {
                    // Created only on first access; the relative "/assembly;component/path" URI
                    // points at the XAML resource compiled into this assembly.
                    m_Resources = new ResourceDictionary
                    {
                        Source = new Uri("/Jalvelin.VALRETEC.Toolkit.Silverlight.Controls;component/Themes/Generic.xaml", UriKind.Relative)
                    };
                }
                return m_Resources;
            }
        }
    }
}
