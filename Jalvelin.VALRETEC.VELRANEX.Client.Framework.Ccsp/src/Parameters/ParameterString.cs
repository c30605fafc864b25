/*
 * Models a text parameter whose stored value may carry a prefix from the WebLinkInfo entry, so
 * Value holds the prefix plus the device text and can be opened as a link. Update records the
 * prefix before it compares and stores the value, and SetValue publishes the result.
 * OnChangeValueCommand sends edits to the device manager, and the hyperlink command opens Value in
 * a new browser window.
 */
using System;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterString : Parameter , IParameterString
    {
        protected ICommand _clickHyperlinkButtonCommand;
        protected string _prefix;

        internal ParameterString() 
        {
            _prefix = String.Empty;
            _clickHyperlinkButtonCommand = new DelegateCommand<object>(this.OnClickHyperlinkButtonCommand);
        }

        public ICommand ClickHyperlinkButtonCommand
        {
            get { return _clickHyperlinkButtonCommand; }
        }

        internal override void Update(string uri, PropertyDictionary properties, bool bForceUpdate = false)
        {
            lock (Access)
            {
                string hyperlink;
                // Read before the value, so a prefix and a value that arrive together are
                // combined. A missing or null entry keeps the earlier prefix, so the prefix
                // persists across updates.
                if (properties.TryGetValue(BindingDictionary.ParameterString.WebLinkInfo, out hyperlink))
                {
                    if (hyperlink != null) this._prefix = hyperlink;
                }

                base.Update(uri, properties);

                string value;
                if (properties.TryGetValue(BindingDictionary.Parameter.Value, out value))
                {
                    if (bForceUpdate)
                    {
                        SetValue(value);
                    }
                    else if ((_prefix + value).Equals(_value as string) == false)
                    {
                        SetValue(value);
                    }
                }
            }
        }
        
        private void SetValue(string value)
        {
            lock (Access)
            {
                if (String.IsNullOrEmpty(_prefix))
                {
                    // Reached only on a forced update with unchanged text. Value is first set to
                    // null and announced, then restored and announced again.
                    if ((_value as string) == value)
                    {
                        this._value = null;
                        NotifyPropertyChanged(BindingDictionary.Parameter.Value);
                    }

                    this._value = value;
                    this._displayValue = value;
                }
                else
                {
                    if (_value as string == _prefix + value)
                    {
                        this._value = null;
                        NotifyPropertyChanged(BindingDictionary.Parameter.Value);
                    }

                    this._value = _prefix + value;
                    this._displayValue = _prefix + value;
                }

                NotifyPropertyChanged(BindingDictionary.Parameter.Value);
                NotifyPropertyChanged(BindingDictionary.Parameter.DisplayValue);
            }
        }

        internal override void OnChangeValueCommand(object parameter)
        {
            lock (Access)
            {
                // Null, or an argument equal to the stored value, is ignored; otherwise the
                // argument goes to the device as given, without the prefix.
                if (parameter == null || parameter as string == _value as string)
                {
                    return;
                }

                DeviceManager.Instance.Assign(_uri, parameter);
            }
        }

        internal void OnClickHyperlinkButtonCommand(object parameter)
        {
            try
            {
                // new Uri throws on a null or malformed Value; the exception is caught and logged
                // as a warning when that category is enabled. The command argument is not used.
                System.Windows.Browser.HtmlPage.Window.Navigate(new Uri((Value as string)), "_blank");
            }
            catch (Exception e)
            {
                if (Log.CanWrite(LogDictionary.Category.Warning))
                {
                    string m = String.Format("ParameterString:OnClickHyperlinkButtonCommand() -> Error: {0}", e.Message);
                    Log.Write(LogDictionary.Category.Warning, m);
                }
            }
        }
    }
}
