using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    /// <summary>
    /// An argument that accompanies the OpenTableEvent.
    /// </summary>
    public class ParameterPanelOpenTableEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the uri associated with the table to view;
        /// </summary>
        public string Uri
        { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tableUri">The uri of the table to view.</param>
        internal ParameterPanelOpenTableEventArgs(object tableUri)
        {
            // A null uri leaves Uri null and returns early; the cast below would give the same
            // result, so this branch changes nothing observable.
            if (tableUri == null)
            {
                this.Uri = null;
                return;
            }

            // Any non-string argument also yields a null Uri rather than throwing, so consumers
            // must treat Uri as possibly null.
            this.Uri = tableUri as string;            
        }
    }

    /// <summary>
    /// Describes a parameter by its uri.
    /// </summary>
    internal class ParameterUriDescription : IParameterUriDescription
    {
        #region Public Properties

        public string Uri
        { get; private set; }

        public System.Windows.Input.ICommand CustomChangeValueCommand
        { get; private set; }

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// The command is optional; a null CustomChangeValueCommand is passed through unchanged.
        /// </summary>
        public ParameterUriDescription(string uri, System.Windows.Input.ICommand command = null)
        {
            Uri = uri;

            CustomChangeValueCommand = command;
        }

        #endregion Constructor
    }

    /// <summary>
    /// Describes a parameter by its parameter object.
    /// </summary>
    public class ParameterObjectDescription : IParameterObjectDescription
    {
        #region Public Properties

        public IParameter Parameter
        { get; private set; }

        public System.Windows.Input.ICommand CustomChangeValueCommand
        { get; private set; }

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// The parameter object is stored as given, with no null check, so consumers must allow for
        /// a null Parameter.
        /// </summary>
        public ParameterObjectDescription(IParameter parameter, System.Windows.Input.ICommand command = null)
        {
            Parameter = parameter;

            CustomChangeValueCommand = command;
        }

        #endregion Constructor
    }

    /// <summary>
    /// Represents a ParameterPanelItem in which is a part of ParameterPanel
    /// </summary>
    public class ParameterPanelItem : ContentControl
    {
        #region Dependency properties

        /// <summary>
        /// These properties register with null metadata, so they have no default value and no
        /// change callbacks; PathOption and FavoriteOption default to Visible, the first Visibility
        /// value.
        /// </summary>
        public static readonly DependencyProperty ParameterNameProperty = DependencyProperty.Register("ParameterName", typeof(string), typeof(ParameterPanelItem), null);
        public static readonly DependencyProperty ParameterDescriptionProperty = DependencyProperty.Register("ParameterDescription", typeof(string), typeof(ParameterPanelItem), null);
        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register("Units", typeof(string), typeof(ParameterPanelItem), null);
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range", typeof(string), typeof(ParameterPanelItem), null);

        public static readonly DependencyProperty FavoriteOptionProperty = DependencyProperty.Register("FavoriteOption", typeof(Visibility), typeof(ParameterPanelItem), null);
        /// <summary>
        /// FavoriteCheck is a nullable bool, so a three-state check box can bind to it, with null
        /// as the indeterminate state.
        /// </summary>
        public static readonly DependencyProperty FavoriteCheckProperty = DependencyProperty.Register("FavoriteCheck", typeof(bool?), typeof(ParameterPanelItem), null);
        public static readonly DependencyProperty UriProperty = DependencyProperty.Register("Uri", typeof(string), typeof(ParameterPanelItem), null);
        public static readonly DependencyProperty PathOptionProperty = DependencyProperty.Register("PathOption", typeof(Visibility), typeof(ParameterPanelItem), null);
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(ParameterPanelItem), null);

        #endregion Dependency properties

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ParameterPanelItem()
        {
            // Setting DefaultStyleKey makes WPF look up the theme style keyed by this type;
            // without a matching style the item renders with no template.
            this.DefaultStyleKey = typeof(ParameterPanelItem);
        }

        /// <summary>
        /// Applies the control template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Specifies the path visibility option.
        /// </summary>
        public Visibility PathOption
        {
            get { return (Visibility)this.GetValue(PathOptionProperty); }
            set { this.SetValue(PathOptionProperty, value); }
        }

        /// <summary>
        /// Specifies the path.
        /// </summary>
        public string Path
        {
            get { return (string)this.GetValue(PathProperty); }
            set { this.SetValue(PathProperty, value); }
        }

        /// <summary>
        /// Specifies the favorite visibility option.
        /// </summary>
        public Visibility FavoriteOption
        {
            get { return (Visibility)this.GetValue(FavoriteOptionProperty); }
            set { this.SetValue(FavoriteOptionProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        /// <value>The name of the parameter.</value>
        public string ParameterName
        {
            get { return (string)this.GetValue(ParameterNameProperty); }
            set { this.SetValue(ParameterNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter description.
        /// </summary>
        public string ParameterDescription
        {
            get { return (string)this.GetValue(ParameterDescriptionProperty); }
            set { this.SetValue(ParameterDescriptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter range.
        /// </summary>
        public string Range
        {
            get { return (string)this.GetValue(RangeProperty); }
            set { this.SetValue(RangeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter units.
        /// </summary>
        public string Units
        {
            get { return (string)this.GetValue(UnitsProperty); }
            set { this.SetValue(UnitsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter favorite check.
        /// </summary>
        public bool? FavoriteCheck
        {
            get { return (bool?)this.GetValue(FavoriteCheckProperty); }
            set { this.SetValue(FavoriteCheckProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter uri.
        /// </summary>
        public string Uri
        {
            get { return (string)this.GetValue(UriProperty); }
            set { this.SetValue(UriProperty, value); }
        }

        #endregion Public Properties
    }

    /// <summary>
    /// Units string converter.
    /// </summary>
    public class UnitsStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Convert the specified units string.
        /// </summary>
        /// <param name="value">Intrinsic Format of Units.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Visualized format of Units.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null, empty or non-string value returns null rather than "()", so the bound text
            // stays empty when there are no units.
            if (string.IsNullOrEmpty(value as string))
            {
                return null;
            }
            // For example, a value of "dB" is shown as "(dB)".
            return "(" + value + ")";
        }

        /// <summary>
        /// ConvertBack is not applicable.
        /// </summary>
        /// <exception cref="NotImplementedException">Always thrown.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Range string converter.
    /// </summary>
    public class RangeStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Convert the specified range string.
        /// </summary>
        /// <param name="value">The bound value.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The parameter range to format.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Visualized format of Range.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The range comes from the converter parameter, not the bound value; the value only
            // decides when the binding re-evaluates.
            IParameterRange range = parameter as IParameterRange;

            if (range == null)
            {
                return null;
            }
            // Minimum and Maximum are scaled integers divided by 10 to the power Decimal. For
            // example, Minimum -1200, Maximum 600 and Decimal 2 display as "(-12 to 6)". The
            // numbers are formatted with the current thread culture, not the culture argument.
            return "(" + range.Minimum / Math.Pow(10, range.Decimal) + " to " + range.Maximum / Math.Pow(10, range.Decimal) + ")";
        }

        /// <summary>
        /// ConvertBack is not applicable.
        /// </summary>
        /// <exception cref="NotImplementedException">Always thrown.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
