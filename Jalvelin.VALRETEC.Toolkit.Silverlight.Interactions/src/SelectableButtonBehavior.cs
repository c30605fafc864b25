/*
 * Keeps a button's visual state in step with an IsSelected flag, switching it between two named
 * states through the VisualStateManager. IsSelected and the two state-name properties have change
 * callbacks that reach SetSelectedVisualState through virtual hooks, using the UseTransitions
 * setting. The state is applied on attachment and again on the button's Loaded event, where the
 * template is applied first and the state is set without transitions. Derived behaviors only need
 * to set IsSelected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Interactions
{
    public class SelectableButtonBehavior : Behavior<Button>
    {
        #region Properties
        #region Public Properties

        /// <summary>
        /// False by default; only an actual change of value reaches OnIsSelectedChanged.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
           DependencyProperty.Register("IsSelected", typeof(bool), typeof(SelectableButtonBehavior), new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedPropertyChanged)));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Default "Selected". It must match a state name in the button's template for GoToState to
        /// have any effect.
        /// </summary>
        public static readonly DependencyProperty SelectedVisualStateNameProperty =
            DependencyProperty.Register("SelectedVisualStateName", typeof(string), typeof(SelectableButtonBehavior), new PropertyMetadata("Selected", new PropertyChangedCallback(OnVisualStateNamesPropertyChanged)));
        public string SelectedVisualStateName
        {
            get { return GetValue(SelectedVisualStateNameProperty) as string; }
            set { SetValue(SelectedVisualStateNameProperty, value); }
        }

        public static readonly DependencyProperty UnselectedVisualStateNameProperty =
            DependencyProperty.Register("UnselectedVisualStateName", typeof(string), typeof(SelectableButtonBehavior), new PropertyMetadata("Unselected", new PropertyChangedCallback(OnVisualStateNamesPropertyChanged)));
        public string UnselectedVisualStateName
        {
            get { return GetValue(UnselectedVisualStateNameProperty) as string; }
            set { SetValue(UnselectedVisualStateNameProperty, value); }
        }

        /// <summary>
        /// Has no change callback, so a new value only affects the next state switch.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UseTransitionsProperty =
            System.Windows.DependencyProperty.Register("UseTransitions", typeof(bool), typeof(SelectableButtonBehavior), new PropertyMetadata(true));
        public bool UseTransitions
        {
            get { return (bool)GetValue(UseTransitionsProperty); }
            set { SetValue(UseTransitionsProperty, value); }
        }
        #endregion
        #endregion

        #region EventHandlers

        protected override void OnAttached()
        {
            base.OnAttached();

            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.Loaded += OnButtonLoaded;
            }

            // At this point the template may not be applied yet, leaving GoToState no states to
            // move to; the Loaded handler repeats the step.
            this.SetSelectedVisualState(UseTransitions);
        }

        #region Loaded

        private void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            // Applying the template first makes the named states available. Skipping transitions
            // shows the current state at once instead of animating from the default look.
            this.AssociatedObject.ApplyTemplate();
            this.SetSelectedVisualState(false);
        }
        #endregion

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (this.AssociatedObject != null)
            {
                // Unhooking Loaded keeps a detached behavior from touching a button it no longer
                // owns.
                this.AssociatedObject.Loaded -= OnButtonLoaded;
            }
        }

        protected virtual void OnIsSelectedChanged()
        {
            this.SetSelectedVisualState(UseTransitions);
        }

        protected virtual void OnVisualStateNamesChanged()
        {
            this.SetSelectedVisualState(UseTransitions);
        }
        #endregion

        #region Helpers

        private void SetSelectedVisualState(bool bUseTransitions)
        {
            if (this.AssociatedObject != null)
            {
                try
                {
                    // Any exception from GoToState is swallowed, so a bad state setup never
                    // escapes into a property setter or the Loaded event. GoToState's bool result
                    // is ignored.
                    VisualStateManager.GoToState(this.AssociatedObject, IsSelected ? SelectedVisualStateName : UnselectedVisualStateName, bUseTransitions);
                }
                catch
                { }
            }
        }

        #region PropertyChanged Handlers

        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectableButtonBehavior behavior = d as SelectableButtonBehavior;
            if (behavior != null)
                behavior.OnIsSelectedChanged();
        }

        /// <summary>
        /// Shared by both state-name properties, so renaming either state re-applies the current
        /// one.
        /// </summary>
        private static void OnVisualStateNamesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectableButtonBehavior behavior = d as SelectableButtonBehavior;
            if (behavior != null)
                behavior.OnVisualStateNamesChanged();
        }
        #endregion
        #endregion
    }
}
