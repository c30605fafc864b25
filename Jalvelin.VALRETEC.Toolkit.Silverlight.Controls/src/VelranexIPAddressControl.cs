/*
 * A four-box IPv4 address editor whose text boxes come from the control template and stay in step
 * with the IpAddress string through the IPAddress object held in m_IpAddress. Keystrokes pass a
 * KeyDown filter that admits only digits, periods and navigation keys. TextChangedEvent then
 * strips stray characters, enforces the range picked by Rule and reports a full box so focus can
 * advance. On LostFocus, ValidateIpOctet writes the octet into m_IpAddress and pushes the joined
 * address back into IpAddress. Setting IpAddress from outside rebuilds m_IpAddress, refills the
 * boxes under the _redrawing flag and raises PropertyChanged and ValueChanged; arrow, Home, End
 * and Back keys move the caret across boxes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
	[TemplatePart(Name = "IpOctetFirst", Type = typeof(TextBox))]
	[TemplatePart(Name = "IpOctetSecond", Type = typeof(TextBox))]
	[TemplatePart(Name = "IpOctetThird", Type = typeof(TextBox))]
	[TemplatePart(Name = "IpOctetFourth", Type = typeof(TextBox))]
	public class VelranexIPAddressControl : Control, INotifyPropertyChanged
	{
		#region Private Variables
		/// <summary>
		/// Parsed form of IpAddress. ValidateIpOctet edits its IpOctets entries in place before
		/// rebuilding the string, and RedrawIpControls reads indexes 0 to 3 from it.
		/// </summary>
		protected IPAddress m_IpAddress;

		/// <summary>
		/// Set while RedrawIpControls fills the boxes, so the typing handlers leave that text alone.
		/// </summary>
		private bool _redrawing = false;
		#endregion

		#region Template Bindings
		/// <summary>
		/// Template parts resolved in OnApplyTemplate. A part missing from the template stays null,
		/// and the setup and redraw code skip that box.
		/// </summary>
		TextBox IpOctetFirst;
		TextBox IpOctetSecond;
		TextBox IpOctetThird;
		TextBox IpOctetFourth;
		#endregion

		#region Key Overrides
		public const Key periodKey = Key.OemPeriod;
		#endregion

		#region Textbox key events variables

		/// <summary>
		/// Edge flags for KeyUp moves. While the caret stays at a box edge, each Right KeyUp (or
		/// Left/Back KeyUp) flips the flag, and focus moves to the neighbour only on a KeyUp that
		/// finds it already set. Other keys and LostFocus clear the flags.
		/// </summary>
		private bool _liftFirstRight = false;
		private bool _liftSecondRight = false;
		private bool _liftSecondLeft = false;
		private bool _liftThirdRight = false;
		private bool _liftThirdLeft = false;
		private bool _liftFourthLeft = false;

		#endregion

        #region Dependency Properties
		/// <summary>
		/// Null by default. Every set runs OnIpPropertyChanged, including the sets that
		/// ValidateIpOctet makes after editing an octet.
		/// </summary>
		public static readonly DependencyProperty IpAddressProperty = DependencyProperty.Register("IpAddress", typeof(string), typeof(VelranexIPAddressControl), new PropertyMetadata(null, OnIpPropertyChanged));
		public string IpAddress
		{
			get { return (string)GetValue(IpAddressProperty); }
			set { SetValue(IpAddressProperty, value); }
		}

        /// <summary>
        /// Selects the octet ranges. NONE and SUBNET allow 0–255 in every box; IP and GATEWAY limit
        /// the first box to 1–223. Any other value skips the typing check, and ValidateIpOctet
        /// applies 0–255 to it.
        /// </summary>
        public static readonly DependencyProperty RuleProperty = DependencyProperty.Register("Rule", typeof(NetworkInterfaceRule), typeof(VelranexIPAddressControl), new PropertyMetadata(NetworkInterfaceRule.NONE, OnRulePropertyChanged));
        public NetworkInterfaceRule Rule
        {
            get { return (NetworkInterfaceRule)GetValue(RuleProperty); }
            set { SetValue(RuleProperty, value); }
        }
		#endregion

		#region Constructor
		public VelranexIPAddressControl()
			: base()
		{
			this.DefaultStyleKey = typeof(VelranexIPAddressControl);

			// Starts with an empty IPAddress, so RedrawIpControls and ValidateIpOctet have an
			// object to read before IpAddress is ever set.
			m_IpAddress = new IPAddress();
		}
		#endregion

		#region OnTemplateApplied

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			IpOctetFirst = GetTemplateChild("IpOctetFirst") as TextBox;
			IpOctetSecond = GetTemplateChild("IpOctetSecond") as TextBox;
			IpOctetThird = GetTemplateChild("IpOctetThird") as TextBox;
			IpOctetFourth = GetTemplateChild("IpOctetFourth") as TextBox;

			// The boxes are filled before the handlers are wired, so the initial text does not
			// pass through TextChangedEvent.
			RedrawIpControls();
			InitializeSubControlEventHandlers();
		}
		#endregion

		#region Bit check Period
		/// <summary>
		/// True only for the main-keyboard period key. The keypad period arrives as Key.Decimal,
		/// which callers test separately.
		/// </summary>
		public bool isPeriod(KeyEventArgs e)
		{
			if (e.Key == Key.OemPeriod)
				return true;
			else return false;
		}
		#endregion


		#region Control Event Handlers

		/// <summary>
		/// Wires each existing box to four handlers (TextChanged, LostFocus, KeyDown, KeyUp). The
		/// handlers differ only in the neighbours they move to and the octet index they validate,
		/// and the lambdas read the neighbour fields when the event fires.
		/// </summary>
		private void InitializeSubControlEventHandlers()
		{
			if(IpOctetFirst != null)
			{
                // Turns off the input method editor for this box, so keystrokes reach the KeyDown
                // filter as plain keys.
                InputMethod.SetIsInputMethodEnabled(IpOctetFirst, false);

				// When TextChangedEvent reports the box full by returning false, focus moves to
				// the next box and selects its text, so further typing replaces it.
				IpOctetFirst.TextChanged += new TextChangedEventHandler((sender, e) =>
				{
					if (TextChangedEvent(IpOctetFirst, e) == false)
					{
						IpOctetSecond.Focus();
						IpOctetSecond.SelectAll();
					}
				});
				// Leaving the box clears its edge flag and commits its text as octet 0 through
				// ValidateIpOctet.
				IpOctetFirst.LostFocus += new RoutedEventHandler((sender, e) =>
				{
					_liftFirstRight = false;
					ValidateIpOctet(IpOctetFirst, 0);
				});
				IpOctetFirst.KeyDown += new KeyEventHandler((sender, e) =>
				{
					// Key whitelist: anything else is marked handled so the TextBox does not act
					// on it. The two digit ranges cover the top row and the keypad.
					if (e.Key == Key.Tab
					    || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Left || e.Key == Key.Right
					    || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Decimal
					    || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
						|| (isPeriod(e)))
					{
						// With three characters and nothing selected, only Tab, Home, End, arrows,
						// Back, Delete and the period keys pass.
						if (IpOctetFirst.Text.Length == 3
						    && IpOctetFirst.SelectedText.Length == 0
						    && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Home && e.Key != Key.End
						    && e.Key != Key.Tab
							&& e.Key != Key.Left
							&& e.Key != Key.Right
						    && e.Key != Key.Decimal
						    && isPeriod(e) == false)
						{
							// A digit in a full box with no selection is swallowed, which caps the
							// box at three characters; replacing selected text is still allowed.
							e.Handled = true;
						}
						else
						{
							switch(e.Key)
							{
								case Key.Right:
									// With the caret at the end, Right carries on into the next
									// box and puts the caret at its start.
									if (IpOctetFirst.SelectionStart == IpOctetFirst.Text.Length)
									{
										IpOctetSecond.Focus();
										IpOctetSecond.SelectionStart = 0;
									}
								break;

								case Key.Decimal:
								case Key.OemPeriod:
									// A period at the start of the box is dropped. Anywhere else
									// it passes, so TextChangedEvent can treat it as a move to the
									// next box.
									if(IpOctetFirst.SelectionStart == 0)
									{
										e.Handled = true;
									}
								break;
							}
						}
					}
					else
					{
						e.Handled = true;
					}

                });

                IpOctetFirst.KeyUp += new KeyEventHandler((sender, e) =>
                {
                    switch (e.Key)
                    {
                        // End jumps to the end of the fourth box.
                        case Key.End:
                            IpOctetFourth.Focus();
                            IpOctetFourth.SelectionStart = IpOctetFourth.Text.Length;
                            _liftFirstRight = false;
                            break;

                        case Key.Right:
                            if (IpOctetFirst.SelectionStart == IpOctetFirst.Text.Length)
                            {
                                // Focus moves only if an earlier Right KeyUp at this edge already
                                // set the flag.
                                if (_liftFirstRight)
                                {
                                    IpOctetSecond.Focus();
                                    IpOctetSecond.SelectionStart = 0;
                                }
                                _liftFirstRight = !_liftFirstRight;
                            }
                            break;

                        default:
                            _liftFirstRight = false;
                            break;
                    }
                });
			}
			if (IpOctetSecond != null)
			{
                InputMethod.SetIsInputMethodEnabled(IpOctetSecond, false);

				IpOctetSecond.TextChanged += new TextChangedEventHandler((sender, e) =>
				{
					if (TextChangedEvent(IpOctetSecond, e) == false)
					{
						IpOctetThird.Focus();
						IpOctetThird.SelectAll();
					}
				});
				IpOctetSecond.LostFocus += new RoutedEventHandler((sender, e) =>
				{
					_liftSecondLeft = false;
					_liftSecondRight = false;
					ValidateIpOctet(IpOctetSecond, 1);
				});
				// Same filter as the first box; this box also has a left neighbour.
				IpOctetSecond.KeyDown += new KeyEventHandler((sender, e) =>
				{

					if (e.Key == Key.Tab
					    || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Left || e.Key == Key.Right
					    || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Decimal
					    || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
						|| isPeriod(e))
					{
						if (IpOctetSecond.Text.Length == 3
						    && IpOctetSecond.SelectedText.Length == 0
						    && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Home && e.Key != Key.End
						    && e.Key != Key.Tab
						    && e.Key != Key.Left
						    && e.Key != Key.Right
						    && e.Key != Key.Decimal
						    && isPeriod(e) == false)
						{
							e.Handled = true;
						}
						else
						{
							switch(e.Key)
							{
								case Key.Back:
								case Key.Left:
									// With the caret at the start, Back and Left move focus to the
									// end of the first box.
									if(IpOctetSecond.SelectionStart == 0)
									{
										IpOctetFirst.Focus();
										IpOctetFirst.SelectionStart = IpOctetFirst.Text.Length;
									}
								break;

								case Key.Right:
									if(IpOctetSecond.SelectionStart == IpOctetSecond.Text.Length)
									{
										IpOctetThird.Focus();
										IpOctetThird.SelectionStart = 0;
									}
								break;

								case Key.Decimal:
								case Key.OemPeriod:
									if(IpOctetSecond.SelectionStart == 0)
									{
										e.Handled = true;
									}
								break;
							}
						}
					}
					else
					{
						e.Handled = true;
					}

				});

				// Mirrors the first box's KeyUp, with one flag per edge. A move toward one side
				// clears the flag for the other, so alternating keys never leave a stale flag.
				IpOctetSecond.KeyUp += new KeyEventHandler((sender, e) =>
				{
					switch (e.Key)
					{
						case Key.Back:
                        case Key.Left:
                            if (IpOctetSecond.SelectionStart == 0)
                            {
                                if (_liftSecondLeft)
                                {
                                    IpOctetFirst.Focus();
                                    IpOctetFirst.SelectionStart = IpOctetFirst.Text.Length;
                                }
                                _liftSecondLeft = !_liftSecondLeft;
                            }
							_liftSecondRight = false;
							break;

						case Key.Right:
                            if (IpOctetSecond.SelectionStart == IpOctetSecond.Text.Length)
                            {
                                if (_liftSecondRight)
                                {
                                    IpOctetThird.Focus();
                                    IpOctetThird.SelectionStart = 0;
                                }
                                _liftSecondRight = !_liftSecondRight;
                            }
                            _liftSecondLeft = false;
							break;

						// Home and End jump to the start of the first box or the end of the fourth
						// and clear both edge flags.
						case Key.Home:
                            IpOctetFirst.Focus();
                            IpOctetFirst.SelectionStart = 0;
                            _liftSecondLeft = false;
                            _liftSecondRight = false;
							break;

						case Key.End:
                            IpOctetFourth.Focus();
                            IpOctetFourth.SelectionStart = IpOctetFourth.Text.Length;
                            _liftSecondLeft = false;
                            _liftSecondRight = false;
							break;

						default:
							_liftSecondLeft = false;
							_liftSecondRight = false;
							break;

					}
				});
			}
			if (IpOctetThird != null)
			{
                InputMethod.SetIsInputMethodEnabled(IpOctetThird, false);

				// Same wiring as the second box shifted one place: the neighbours are the second
				// and fourth boxes, and validation uses index 2.
				IpOctetThird.TextChanged += new TextChangedEventHandler((sender, e) =>
				{
					if (TextChangedEvent(IpOctetThird, e) == false)
					{
						IpOctetFourth.Focus();
						IpOctetFourth.SelectAll();
					}
				});
				IpOctetThird.LostFocus += new RoutedEventHandler((sender, e) =>
				{
					_liftThirdLeft = false;
					_liftThirdRight = false;
					ValidateIpOctet(IpOctetThird, 2);
				});
				IpOctetThird.KeyDown += new KeyEventHandler((sender, e) =>
				{

					if (e.Key == Key.Tab
					    || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Left || e.Key == Key.Right
					    || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Decimal
					    || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
						|| isPeriod(e))
					{
						if (IpOctetThird.Text.Length == 3
						    && IpOctetThird.SelectedText.Length == 0
						    && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Home && e.Key != Key.End
						    && e.Key != Key.Tab
						    && e.Key != Key.Left
						    && e.Key != Key.Right
						    && e.Key != Key.Decimal
						    && isPeriod(e) == false)
						{
							e.Handled = true;
						}
						else
						{
							switch(e.Key)
							{
								case Key.Back:
								case Key.Left:
									if(IpOctetThird.SelectionStart == 0)
									{
										IpOctetSecond.Focus();
										IpOctetSecond.SelectionStart = IpOctetSecond.Text.Length;
									}
								break;

								case Key.Right:
									if(IpOctetThird.SelectionStart == IpOctetThird.Text.Length)
									{
										IpOctetFourth.Focus();
										IpOctetFourth.SelectionStart = 0;
									}
								break;

								case Key.Decimal:
								case Key.OemPeriod:
									if(IpOctetThird.SelectionStart == 0)
									{
										e.Handled = true;
									}
								break;
							}
						}
					}
					else
					{
						e.Handled = true;
					}

				});

				IpOctetThird.KeyUp += new KeyEventHandler((sender, e) =>
				{
					switch (e.Key)
					{
                        case Key.Back:
                        case Key.Left:
                            if (IpOctetThird.SelectionStart == 0)
                            {
                                if (_liftThirdLeft)
                                {
                                    IpOctetSecond.Focus();
                                    IpOctetSecond.SelectionStart = IpOctetSecond.Text.Length;
                                }
                                _liftThirdLeft = !_liftThirdLeft;
                            }
                            _liftThirdRight = false;
                            break;

						case Key.Right:
                            if (IpOctetThird.SelectionStart == IpOctetThird.Text.Length)
                            {
                                if (_liftThirdRight)
                                {
                                    IpOctetFourth.Focus();
                                    IpOctetFourth.SelectionStart = 0;
                                }
                                _liftThirdRight = !_liftThirdRight;
                            }
                            _liftThirdLeft = false;
							break;

                        case Key.Home:
                            IpOctetFirst.Focus();
                            IpOctetFirst.SelectionStart = 0;
                            _liftThirdLeft = false;
                            _liftThirdRight = false;
                            break;

                        case Key.End:
                            IpOctetFourth.Focus();
                            IpOctetFourth.SelectionStart = IpOctetFourth.Text.Length;
                            _liftThirdLeft = false;
                            _liftThirdRight = false;
                            break;
                        
                        default:
							_liftThirdLeft = false;
							_liftThirdRight = false;
							break;
					}
				});
			}
			if (IpOctetFourth != null)
			{
                InputMethod.SetIsInputMethodEnabled(IpOctetFourth, false);

				IpOctetFourth.TextChanged += new TextChangedEventHandler((sender, e) =>
				{
					// The last box has no next box, so the full-box result is ignored.
					TextChangedEvent(IpOctetFourth, e);
				});
				IpOctetFourth.LostFocus += new RoutedEventHandler((sender, e) =>
				{
					_liftFourthLeft = false;
					ValidateIpOctet(IpOctetFourth, 3);
				});
				// Same filter as the other boxes, but without a Right move because there is no box
				// after this one.
				IpOctetFourth.KeyDown += new KeyEventHandler((sender, e) =>
				{

					if (e.Key == Key.Tab
					    || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Left || e.Key == Key.Right
					    || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Decimal
					    || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
						|| isPeriod(e))
					{
						if (IpOctetFourth.Text.Length == 3
						    && IpOctetFourth.SelectedText.Length == 0
						    && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Home && e.Key != Key.End
						    && e.Key != Key.Tab
						    && e.Key != Key.Left
						    && e.Key != Key.Right
						    && e.Key != Key.Decimal
						    && isPeriod(e) == false)
						{
							e.Handled = true;
						}
						else
						{
							switch(e.Key)
							{
								case Key.Back:
								case Key.Left:
									if(IpOctetFourth.SelectionStart == 0)
									{
										IpOctetThird.Focus();
										IpOctetThird.SelectionStart = IpOctetThird.Text.Length;
									}
								break;

								case Key.Decimal:
								case Key.OemPeriod:
									// Every period in the last box is swallowed, since there is no
									// box to advance to.
									e.Handled = true;
								break;
							}
						}
					}
					else
					{
						e.Handled = true;
					}

				});

				// Only leftward moves and Home are handled here. End and Right fall to the default
				// branch, which just clears the flag.
				IpOctetFourth.KeyUp += new KeyEventHandler((sender, e) =>
				{

					switch (e.Key)
					{
						case Key.Back:
						case Key.Left:
							if (IpOctetFourth.SelectionStart == 0)
							{
								if (_liftFourthLeft)
								{
									IpOctetThird.Focus();
									IpOctetThird.SelectionStart = IpOctetThird.Text.Length;
								}
								_liftFourthLeft = !_liftFourthLeft;
							}
							break;

						case Key.Home:
							IpOctetFirst.Focus();
							IpOctetFirst.SelectionStart = 0;
							_liftFourthLeft = false;
							break;

						default:
							_liftFourthLeft = false;
							break;
					}
				});
			}
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

        #region Dispatch warning auto hiding messages

        private void DispatchErrorMessage(string error)
        {
            // Queues the message box on the UI dispatcher instead of showing it inside the text or
            // focus handler that found the error.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(error, "Error", MessageBoxButton.OK);
            }));
        }

        #endregion

        #region TextChanged emvent handler

        /// <summary>
        /// Cleans and range-checks one box after its text changes, returning false only when the
        /// box ends up holding exactly three characters. Writes to IpOctet.Text inside it can raise
        /// TextChanged again, so it may rerun on its own cleaned output. Example: typing "12." in
        /// the first box strips the period, moves focus to the second box, checks 12 against the
        /// rule and returns true.
        /// </summary>
        private bool TextChangedEvent(TextBox IpOctet, TextChangedEventArgs e)
        {
            // Text written by RedrawIpControls is accepted as is, with no cleaning, range check or
            // focus move.
            if (_redrawing)
            {
                return true;
            }
            // An empty box is allowed and does not advance.
            if (String.IsNullOrEmpty(IpOctet.Text))
            {
                return true;
            }
            else
            {
                // Drops every character except digits and periods; pasted "a1b2" becomes "12".
                IpOctet.Text = Regex.Replace(IpOctet.Text, "[^0-9\\.]", string.Empty);

                if (IpOctet.Text.Contains("."))
                {
					bool okToTab = true;
					// A last period at index 0 was typed before any digit, so it is removed
					// without moving focus. For ".5" focus stays; for "5." it moves on.
					if (IpOctet.Text.LastIndexOf(".") == 0)
					{
						okToTab = false;
					}
					IpOctet.Text = IpOctet.Text.Replace(".", "");
					if (okToTab == false)
					{
						return true;
					}
					// Picks the next box by template part name. The fourth box has no next box, so
					// it only loses the period.
					if (IpOctet.Name == "IpOctetFirst")
                    {
                        IpOctetSecond.Focus();
                        IpOctetSecond.SelectAll();
                    }
                    else if (IpOctet.Name == "IpOctetSecond")
                    {
                        IpOctetThird.Focus();
                        IpOctetThird.SelectAll();
                    }
                    else if (IpOctet.Name == "IpOctetThird")
                    {
                        IpOctetFourth.Focus();
                        IpOctetFourth.SelectAll();
                    }
                }
            }

            // Removes the character just before the caret. With "345" and the caret at 2, offset
            // is 1 and the result is "3" + "5" = "35". With the caret at the end of "256" the last
            // character goes, giving "25". With the caret at 0 the box is cleared.
            Func<string, int, string> TrimInput = delegate(string text, int selectionStart)
            {
				string res;
                int offset = text.Length - selectionStart;
                if (offset < 1)
                {
                    if (text.Length >= 1)
                    {
                        res = IpOctet.Text.Substring(0, IpOctet.Text.Length - 1);
                    }
					else {
						res = "";
					}
                }
				else if (selectionStart >= 1)
				{
                    res = text.Substring(0, selectionStart - 1) + text.Substring(selectionStart, offset);
                }
				else
				{
					res = "";
				}

				return res;
            };

            // An out-of-range value loses its offending character and shows a message. An in-range
            // value is rewritten from the parsed number, which drops leading zeros, so "007"
            // becomes "7".
            Action<UInt32> CheckRange0To255 = delegate(UInt32 octet)
            {
                if (octet > 255 || octet < 0)
                {
                    IpOctet.Text = TrimInput(IpOctet.Text, IpOctet.SelectionStart);
                    DispatchErrorMessage(String.Format("{0} is not a valid entry. Please specify a value between 0 and 255.", octet));
                }
                else
                {
                    IpOctet.Text = octet.ToString();
                }
            };
            // Same as above with 1–223 bounds. A lone "0" in the first box counts as out of range,
            // so it is cut back to empty and a message is shown.
            Action<UInt32> CheckRange1To223 = delegate(UInt32 octet)
            {
                if (octet > 223 || octet < 1)
                {
                    IpOctet.Text = TrimInput(IpOctet.Text, IpOctet.SelectionStart);
                    DispatchErrorMessage(String.Format("{0} is not a valid entry. Please specify a value between 1 and 223.", octet));
                }
                else
                {
                    IpOctet.Text = octet.ToString();
                }
            };

            if (!String.IsNullOrEmpty(IpOctet.Text))
            {
                // The text holds only digits here because all periods were removed above.
                var tempSelection = UInt32.Parse(IpOctet.Text);
                switch (Rule)
                {
                    case NetworkInterfaceRule.NONE:
                    case NetworkInterfaceRule.SUBNET:
                        #region [0,255] range
                        CheckRange0To255(tempSelection);
                        #endregion
                        break;
                        
                    case NetworkInterfaceRule.IP:
                    case NetworkInterfaceRule.GATEWAY:
                        #region Bullet cases
                        if (IpOctet.Name == "IpOctetFirst")
                        {
                            #region [1,223] range
                            CheckRange1To223(tempSelection);
                            #endregion
                        }
                        else
                        {
                            #region [0,255] range
                            CheckRange0To255(tempSelection);
                            #endregion
                        }
                        #endregion
                        break;

                    // Any other rule value leaves the text unchecked.
                    default: break;
                }
            }

            // Force move to next textbox if 3 characters have been typed
            if (IpOctet.Text.Length == 3)
            {
                // Length is measured after rewriting, so "007" turned into "7" does not advance
                // focus.
                return false;
            }
            return true;
        }
        #endregion

		#region OnIpPropertyChanged
		/// <summary>
		/// Builds a fresh IPAddress from the new string and refills the boxes only when it differs
		/// from the one held. PropertyChanged and ValueChanged are raised either way, carrying the
		/// held model.
		/// </summary>
		protected void OnIpChanged()
		{
			IPAddress tempIpAddress = new IPAddress(IpAddress);

			if (tempIpAddress != m_IpAddress)
			{
				m_IpAddress = tempIpAddress;
				RedrawIpControls();
			}

			NotifyPropertyChanged("IpAddress");

			if (ValueChanged != null)
			{
				ValueChanged(this, new ValueChangedEventArgs<IPAddress>(m_IpAddress));
			}
		}

		private static void OnIpPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Exact type match, so the change is not forwarded for an instance of a subclass.
			if (d.GetType() != typeof(VelranexIPAddressControl))
			{
				return;
			}

			(d as VelranexIPAddressControl).OnIpChanged();
		}
		#endregion

        #region validats Ip octet values according to the rule being followed

        /// <summary>
        /// Commits one box to m_IpAddress on focus loss. Empty text becomes "0", the value is
        /// clamped to the rule's range with a message, and IpAddress is reset from the model.
        /// Returns whether clamping changed the octet; an index outside the octet array returns
        /// false with no change. Example: 300 in the second box is stored as "255". An empty first
        /// box under IP or GATEWAY becomes "0" and is then clamped to "1".
        /// </summary>
        private bool ValidateIpOctet(TextBox IpOctet, int OctetIndex)
        {
            // handle blank octet position
            bool isChangedAfterlostFocus = false;

            if (OctetIndex < 0 || OctetIndex >= m_IpAddress.IpOctets.Length)
            {
                return isChangedAfterlostFocus;
            }

            Action<UInt32> CheckRange0To255 = delegate(UInt32 octet)
            {
                if (octet > 255)
                {
                    isChangedAfterlostFocus = true;
                    m_IpAddress.IpOctets[OctetIndex] = "255";
                    // The message shows the IpAddress property as it stood before this commit,
                    // since the property is rewritten only after the switch.
                    DispatchErrorMessage(String.Format("{0} is not a valid entry. Please specify a value between 0 and 255.", IpAddress));
                }
                else if (octet < 0)
                {
                    isChangedAfterlostFocus = true;
                    m_IpAddress.IpOctets[OctetIndex] = "0";
                    DispatchErrorMessage(String.Format("{0} is not a valid entry. Please specify a value between 0 and 255.", IpAddress));
                }
            };
            Action<UInt32> CheckRange1To223 = delegate(UInt32 octet)
            {
                if (octet > 223)
                {
                    isChangedAfterlostFocus = true;
                    m_IpAddress.IpOctets[OctetIndex] = "223";
                    DispatchErrorMessage(String.Format("{0} is not a valid entry. Please specify a value between 1 and 223.", IpAddress));
                }
                else if (octet < 1)
                {
                    isChangedAfterlostFocus = true;
                    m_IpAddress.IpOctets[OctetIndex] = "1";
                    DispatchErrorMessage(String.Format("{0} is not a valid entry. Please specify a value between 1 and 223.", IpAddress));
                }
            };
            switch (OctetIndex)
            {
                case 0:
                    #region validating first octet
                    // The first box's range depends on Rule, while the other boxes always use
                    // 0–255.
                    m_IpAddress.IpOctets[OctetIndex] = String.IsNullOrEmpty(IpOctet.Text) ? "0" : IpOctet.Text;
                    var tempFirstOctetValue = UInt32.Parse(m_IpAddress.IpOctets[OctetIndex]);
                    switch (Rule)
                    {
                        case NetworkInterfaceRule.NONE:
                        case NetworkInterfaceRule.SUBNET:
                            #region [0,255] range
                            CheckRange0To255(tempFirstOctetValue);
                            #endregion
                            break;

                        case NetworkInterfaceRule.IP:
                        case NetworkInterfaceRule.GATEWAY:
                            #region [1,223] range
                            CheckRange1To223(tempFirstOctetValue);
                            #endregion
                            break;
                        
                        default:
                            CheckRange0To255(tempFirstOctetValue);
                            break;
                    }
                    break;
                    #endregion
                    
                default:
                    #region validating second, third, fourth octets
                    m_IpAddress.IpOctets[OctetIndex] = String.IsNullOrEmpty(IpOctet.Text) ? "0" : IpOctet.Text;
                    var tempSecondToFourthOctetValue = UInt32.Parse(m_IpAddress.IpOctets[OctetIndex]);
                    CheckRange0To255(tempSecondToFourthOctetValue);
                    break;
                    #endregion
            }

            // Setting the property runs OnIpChanged, which redraws the boxes when the address
            // differs, so a clamped octet appears in its box.
            IpAddress = m_IpAddress.ToString();

            return isChangedAfterlostFocus;
        }
        #endregion

        #region OnRulePropertyChanged
        protected void OnRuleChanged()
        {
            // can perform extra logic in here when a new rule is set on the IPAddress control
        }

        private static void OnRulePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = d as VelranexIPAddressControl;

            if (instance == null)
            {
                return;
            }

            instance.OnRuleChanged();
        }
        #endregion
        
        #region RedrawIPControls
		/// <summary>
		/// Copies octets 0 to 3 into whichever boxes exist. The _redrawing flag is raised around
		/// the writes, so the TextChanged handlers skip cleaning and focus moves for this text.
		/// </summary>
		private void RedrawIpControls()
		{
			_redrawing = true;
			if (IpOctetFirst != null)
			{
				IpOctetFirst.Text = m_IpAddress.IpOctets[0];
			}

			if (IpOctetSecond != null)
			{
				IpOctetSecond.Text = m_IpAddress.IpOctets[1];
			}

			if (IpOctetThird != null)
			{
				IpOctetThird.Text = m_IpAddress.IpOctets[2];
			}

			if (IpOctetFourth != null)
			{
				IpOctetFourth.Text = m_IpAddress.IpOctets[3];
			}
			_redrawing = false;
		}
        #endregion

		#region Events
		/// <summary>
		/// Raised from OnIpChanged after each IpAddress change, carrying the current IPAddress
		/// model.
		/// </summary>
		public event GenericEventHandler<IPAddress> ValueChanged;
		#endregion

	}
}
