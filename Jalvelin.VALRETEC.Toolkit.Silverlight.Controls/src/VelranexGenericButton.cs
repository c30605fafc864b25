/*
 * A Silverlight button that switches its template between a Normal and a Blinking visual state.
 * Setting IsBlinking goes through the registered change callback to OnIsBlinkingChange, which
 * raises PropertyChanged and then asks the visual state manager for the matching state.
 * OnApplyTemplate repeats that request, so a state set before the template loaded is shown once
 * the template exists. A change to BackgroundBlinkColor only raises PropertyChanged; the brush
 * itself is left to the template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.ComponentModel;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Blinking", GroupName = "CommonStates")]
	[ImplementsControlEvents]
	[InheiritedControlEventsEvent(typeof(ButtonBase), "Click")]
	public class VelranexGenericButton : Button, INotifyPropertyChanged
	{
		#region constants
		/// <summary>
		/// State name used when IsBlinking is true; it must match the Blinking state declared in
		/// the TemplateVisualState attribute on the class.
		/// </summary>
		private const string ElementUiStateBlinking = "Blinking";
		#endregion constants

		#region dependency properties

		#region IsBlinking

		/// <summary>
		/// The metadata gives only a callback, no default, so the value starts as false and the
		/// button starts in the Normal state.
		/// </summary>
		public static DependencyProperty IsBlinkingProperty =
			DependencyProperty.Register("IsBlinking", typeof(bool),
			typeof(VelranexGenericButton), new PropertyMetadata(OnIsBlinkingPropertyChanged));

		[ControlEventsActionAttribute]
		public bool IsBlinking {
			get { return (bool)GetValue(IsBlinkingProperty); }
			set { SetValue(IsBlinkingProperty, value); }
		}
		#endregion
		
		#region BackgroundBlinkColor

		public static DependencyProperty BackgroundBlinkColorProperty =
			DependencyProperty.Register("BackgroundBlinkColor",
			typeof(Brush), typeof(VelranexGenericButton), new PropertyMetadata(OnBackgroundBlinkColorPropertyChanged));

		[ControlEventsActionAttribute]
		public Brush BackgroundBlinkColor {
			get { return (Brush)GetValue(BackgroundBlinkColorProperty); }
			set { SetValue(BackgroundBlinkColorProperty, value); }
		}
		#endregion

		#endregion dependency properties

		#region constructors
		public VelranexGenericButton()
			: base()
		{
			// Points the default style lookup at this type, so the control takes its own theme
			// style rather than the one for a plain Button.
			this.DefaultStyleKey = typeof(VelranexGenericButton);
		}
		#endregion constructors

		#region control methods

		#region OnApplyTemplate

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			
			// Reapplies the current state once template parts exist, because an IsBlinking change
			// made earlier had no template to act on.
			UpdateVisualState();
		}
		#endregion OnApplyTemplate

		#region UpdateVisualState

		protected virtual void UpdateVisualState()
		{
			// Passing true asks for transitions, so the switch between Normal and Blinking
			// animates if the template defines any.
			VisualStateManager.GoToState(this, (IsBlinking == true) ? ElementUiStateBlinking : "Normal", true);
		}
		#endregion UpdateVisualState

		#endregion control methods

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		#region methods

		#region event handlers

		#region OnIsBlinkingChange

		/// <summary>
		/// Runs on every IsBlinking value change. The notification is raised first, then the visual
		/// state follows the new value.
		/// </summary>
		protected virtual void OnIsBlinkingChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged("IsBlinking");

			UpdateVisualState();
		}
		#endregion OnIsBlinkingChange

		#region OnBackgroundBlinkColorChange
		private void OnBackgroundBlinkColorChange(DependencyPropertyChangedEventArgs e)
		{
			NotifyPropertyChanged("BackgroundBlinkColor");
		}
		#endregion OnBackgroundBlinkColorChange

		#endregion event handlers

		#region static methods

		#region OnBackgroundBlinkColorPropertyChanged

		static private void OnBackgroundBlinkColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var velranexGenericButton = d as VelranexGenericButton;

			if (d == null)
			{
				return;
			}

			velranexGenericButton.OnBackgroundBlinkColorChange(e);
		}
		#endregion OnBackgroundBlinkColorPropertyChanged

		#region OnIsBlinkingPropertyChanged

		/// <summary>
		/// Static entry point required by the dependency property metadata. It routes the change to
		/// the instance method of the button whose value changed.
		/// </summary>
		static private void OnIsBlinkingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var velranexGenericButton = d as VelranexGenericButton;

			if (d == null)
			{
				return;
			}

			velranexGenericButton.OnIsBlinkingChange(e);
		}
		#endregion OnIsBlinkingPropertyChanged
		#endregion static methods

		#endregion methods
	}

}
