using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public partial class ShellConfigureThemeView : UserControl
    {
        /// <summary>
        /// Creates the named elements that the visual state storyboards target.
        /// </summary>
        public ShellConfigureThemeView()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
