/*
 * Extends a double-valued up/down spinner so that its spin buttons do one of two things. They can
 * step Value by Increment scaled down by DecimalPlaces, or, when DetachSpinButtons is set (the
 * default), leave Value alone and announce the requested direction. That announcement runs through
 * ValueAdjust, which runs AdjustChangedCommand, raises AdjustValue, then writes AdjustTime and
 * AdjustDirection. Each dependency property reaches an instance handler through a static callback,
 * and those handlers raise PropertyChanged with the property's name. Changing DecimalPlaces also
 * updates the converter's precision and the base FormatString.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities.Converters;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
	public class VelranexNumericSpinnerBase : Xceed.Wpf.Toolkit.DoubleUpDown, IVelranexAdjustable, INotifyPropertyChanged
	{
		#region Data Members

		/// <summary>
		/// Created in the constructor, so it is set for every instance. Its Precision follows
		/// DecimalPlaces only once DecimalPlaces actually changes, since the default of 0 never
		/// fires the change handler.
		/// </summary>
		protected VelranexIntegerPrecisionToDoubleConverter IntegerDoubleConverter;

		#endregion

		#region Properties

		#region Adjust Dependency Property

		/// <summary>
		/// Written by ValueAdjust as hours:minutes:seconds.milliseconds, for example
		/// "09:05:03.042". A fresh time on each detached spin lets listeners see a change even when
		/// the direction repeats.
		/// </summary>
		[ControlEventsAction]
		public string AdjustTime
		{
			get { return (string)GetValue(AdjustTimeProperty); }
			set { SetValue(AdjustTimeProperty, value); }
		}

		public static DependencyProperty AdjustTimeProperty =
			DependencyProperty.Register("AdjustTime", typeof(string), typeof(VelranexNumericSpinnerBase),
			   new PropertyMetadata("", OnAdjustTimePropertyChanged));

		/// <summary>
		/// Name of the last direction sent by ValueAdjust. Sending the same direction twice leaves
		/// the value equal, so no change callback or PropertyChanged follows.
		/// </summary>
		[ControlEventsAction]
		public string AdjustDirection
		{
			get { return (string)GetValue(AdjustDirectionProperty); }
			set { SetValue(AdjustDirectionProperty, value); }
		}

		public static DependencyProperty AdjustDirectionProperty =
			DependencyProperty.Register("AdjustDirection", typeof(string), typeof(VelranexNumericSpinnerBase),
			   new PropertyMetadata("", OnAdjustDirectionPropertyChanged));

		#endregion

		#region Decimal Places Dependency Property

		/// <summary>
		/// Scales every attached step: Value moves by Increment / 10^DecimalPlaces, and the base
		/// FormatString becomes "F" followed by this count.
		/// </summary>
		[ControlEventsAction]
		public int DecimalPlaces
		{
			get { return (int)GetValue(DecimalPlacesProperty); }
			set { SetValue(DecimalPlacesProperty, value); }
		}

		public static DependencyProperty DecimalPlacesProperty =
			DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(VelranexNumericSpinnerBase),
			   new PropertyMetadata(0, OnDecimalPlacesPropertyChanged));

		#endregion

		#region Detach SpinButtons Dependency Property

		/// <summary>
		/// Defaults to true, so the buttons report a direction instead of changing Value until this
		/// is turned off.
		/// </summary>
		public bool DetachSpinButtons
		{
			get { return (bool)GetValue(DetachSpinButtonsProperty); }
			set { SetValue(DetachSpinButtonsProperty, value); }
		}

		public static readonly DependencyProperty DetachSpinButtonsProperty =
			DependencyProperty.Register("DetachSpinButtons", typeof(bool), typeof(VelranexNumericSpinnerBase),
			   new PropertyMetadata(true, OnDetachSpinButtonsPropertyChanged));

		#endregion

		#region Adjust Changed Command Dependency Property

		public static DependencyProperty AdjustChangedCommandProperty =
			DependencyProperty.Register("AdjustChangedCommand", typeof(ICommand), typeof(VelranexNumericSpinnerBase), new PropertyMetadata(default(ICommand)));

		public ICommand AdjustChangedCommand
		{
			get { return GetValue(AdjustChangedCommandProperty) as ICommand; }
			set { SetValue(AdjustChangedCommandProperty, value); }
		}

		#endregion

		#endregion

		#region Constructors

		public VelranexNumericSpinnerBase()
			: base()
		{
			this.IntegerDoubleConverter = new VelranexIntegerPrecisionToDoubleConverter();
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		public event GenericEventHandler<VelranexAdjustDirection> AdjustValue;

		#endregion

		#region Methods

		private void ValueAdjust(VelranexAdjustDirection Direction)
		{
			// The command gets the VelranexAdjustDirection value as its parameter and runs only when
			// CanExecute allows it.
			if (AdjustChangedCommand != null && AdjustChangedCommand.CanExecute(Direction))
			{
				AdjustChangedCommand.Execute(Direction);
			}

			// Subscribers get the same direction wrapped in ValueChangedEventArgs, after the
			// command has had its chance to run.
			if (AdjustValue != null)
			{
				AdjustValue(this, new ValueChangedEventArgs<VelranexAdjustDirection>(Direction));
			}

			// Set after the command and event, so bindings on AdjustTime and AdjustDirection
			// update only once those handlers have run.
			AdjustTime = String.Format("{0:00}:{1:00}:{2:00}.{3:000}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond);
			AdjustDirection = Direction.ToString();
		}

		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		protected override void OnDecrement()
		{
			if (this.DetachSpinButtons)
			{
				ValueAdjust(VelranexAdjustDirection.Decrement);
				return;
			}

			// With Increment 5 and DecimalPlaces 2, Value drops by 5 / 100 = 0.05.
			this.Value -= this.Increment / Math.Pow(10, this.DecimalPlaces);
		}

		protected override void OnIncrement()
		{
			if (this.DetachSpinButtons)
			{
				ValueAdjust(VelranexAdjustDirection.Increment);
				return;
			}

			// Mirrors OnDecrement: with Increment 5 and DecimalPlaces 2, Value rises by 0.05.
			this.Value += this.Increment / Math.Pow(10, this.DecimalPlaces);
		}

		#region Adjust Dependency Property Change Handler

		protected void OnAdjustTimeChange(DependencyPropertyChangedEventArgs e)
		{
			this.NotifyPropertyChanged("AdjustTime");
		}

		protected void OnAdjustDirectionChange(DependencyPropertyChangedEventArgs e)
		{
			this.NotifyPropertyChanged("AdjustDirection");
		}

		#endregion

		#region Decimal Places Dependency Property Change Handler

		protected void OnDecimalPlacesChange(DependencyPropertyChangedEventArgs e)
		{
			IntegerDoubleConverter.Precision = DecimalPlaces;
			// DecimalPlaces 3 gives "F3", so the base shows three fixed decimals.
			base.FormatString = String.Format("F{0}", DecimalPlaces);

			// Both names are raised because this handler changed FormatString as well as
			// DecimalPlaces.
			this.NotifyPropertyChanged("DecimalPlaces");
			this.NotifyPropertyChanged("FormatString");

			ResetBindings();
		}

		private void ResetBindings()
		{
		}

		#endregion

		#region Detach SpinButtons Dependency Property Change Handler

		protected void OnDetachSpinButtonsChange(DependencyPropertyChangedEventArgs e)
		{
			this.NotifyPropertyChanged("DetachSpinButtons");
		}

		#endregion

		#region Static Dependency Property Handler Methods

		/// <summary>
		/// Dependency property callbacks are static, so each one casts the sender back to this
		/// class and passes the change arguments to the matching instance handler.
		/// </summary>
		private static void OnAdjustTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var target = d as VelranexNumericSpinnerBase;
			if (d == null)
			{
				return;
			}
			target.OnAdjustTimeChange(e);
		}

		private static void OnAdjustDirectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var target = d as VelranexNumericSpinnerBase;
			if (d == null)
			{
				return;
			}
			target.OnAdjustDirectionChange(e);
		}

		private static void OnDecimalPlacesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var target = d as VelranexNumericSpinnerBase;
			if (d == null)
			{
				return;
			}
			target.OnDecimalPlacesChange(e);
		}

		private static void OnDetachSpinButtonsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var target = d as VelranexNumericSpinnerBase;
			if (d == null)
			{
				return;
			}
			target.OnDetachSpinButtonsChange(e);
		}

		#endregion

		#endregion
	}
}
