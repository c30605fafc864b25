/*
 * Code-behind for the root view App puts in its main window; construction only loads the XAML
 * markup through InitializeComponent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
