// Stand-in for the Silverlight SDK's System.Windows.Controls.AutoCompleteBox: only the members that
// the project calls, written from its callers. A text box whose drop-down offers the ItemsSource
// entries that start with the typed text (all entries when the drop-down is opened otherwise);
// picking one puts it in Text.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    [TemplatePart(Name = PartText, Type = typeof(TextBox))]
    [TemplatePart(Name = PartPopup, Type = typeof(Popup))]
    [TemplatePart(Name = PartSelector, Type = typeof(Selector))]
    public class AutoCompleteBox : Control
    {
        private const string PartText = "Text";
        private const string PartPopup = "Popup";
        private const string PartSelector = "Selector";

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox), new PropertyMetadata(string.Empty, OnTextPropertyChanged));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox), new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(AutoCompleteBox), new PropertyMetadata(false, OnIsDropDownOpenPropertyChanged));

        private TextBox _textBox;
        private Selector _selector;
        private string _filter;

        static AutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteBox), new FrameworkPropertyMetadata(typeof(AutoCompleteBox)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild(PartText) as TextBox;
            _selector = GetTemplateChild(PartSelector) as Selector;
            if (_textBox != null)
            {
                _textBox.Text = Text;
                _textBox.TextChanged += (sender, e) => OnUserTyped();
            }
            if (_selector != null)
            {
                _selector.SelectionChanged += (sender, e) => OnItemPicked();
            }
        }

        /// <summary>
        /// Empty here, with no DropDownOpened event, unlike the SDK class, where this method raises
        /// DropDownOpened; subclasses that override it still get the call.
        /// </summary>
        protected virtual void OnDropDownOpened(RoutedPropertyChangedEventArgs<bool> e)
        {
        }

        private void OnUserTyped()
        {
            if (_textBox.Text == Text)
            {
                return;
            }
            SetCurrentValue(TextProperty, _textBox.Text);
            _filter = Text;
            FillSelector();
            bool open = !string.IsNullOrEmpty(_filter) && _selector != null && _selector.Items.Count > 0;
            if (!open)
            {
                _filter = null;
            }
            SetCurrentValue(IsDropDownOpenProperty, open);
        }

        private void OnItemPicked()
        {
            if (_selector.SelectedItem == null)
            {
                return;
            }
            // The picked entry's text is always its ToString, with no ValueMemberPath to choose
            // other text as the SDK class offers.
            SetCurrentValue(TextProperty, _selector.SelectedItem.ToString());
            SetCurrentValue(IsDropDownOpenProperty, false);
            _textBox.Focus();
            _textBox.SelectionStart = _textBox.Text.Length;
        }

        private void FillSelector()
        {
            if (_selector == null)
            {
                return;
            }
            // The filter is fixed to a case-insensitive, culture-aware prefix match, like the
            // SDK's default StartsWith mode, which here has no setting to change it.
            _selector.ItemsSource = ItemsSource == null ? null : ItemsSource.Cast<object>()
                .Where(item => string.IsNullOrEmpty(_filter) || (item != null && item.ToString().StartsWith(_filter, StringComparison.CurrentCultureIgnoreCase)))
                .ToList();
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            if (box._textBox != null && box._textBox.Text != box.Text)
            {
                box._textBox.Text = box.Text;
            }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            // The drop-down follows changes in the list as well as a new list.
            if (e.OldValue is INotifyCollectionChanged)
            {
                CollectionChangedEventManager.RemoveHandler((INotifyCollectionChanged)e.OldValue, box.OnItemsChanged);
            }
            if (e.NewValue is INotifyCollectionChanged)
            {
                CollectionChangedEventManager.AddHandler((INotifyCollectionChanged)e.NewValue, box.OnItemsChanged);
            }
            box.FillSelector();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FillSelector();
        }

        private static void OnIsDropDownOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            if ((bool)e.NewValue)
            {
                // Opened from outside (not by typing) the drop-down offers every entry.
                if (box._filter == null)
                {
                    box.FillSelector();
                }
                box.OnDropDownOpened(new RoutedPropertyChangedEventArgs<bool>(false, true));
            }
            else
            {
                box._filter = null;
            }
        }
    }
}
