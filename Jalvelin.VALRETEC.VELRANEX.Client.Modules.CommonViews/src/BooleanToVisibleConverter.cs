using Jalvelin.VALRETEC.Toolkit.Silverlight.Core.Converters;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// True to Visible, else Collapsed; the name the views and the table cell template use.
    /// </summary>
    public class BooleanToVisibleConverter : ConverterBoolToVisible
    {
    }
}
