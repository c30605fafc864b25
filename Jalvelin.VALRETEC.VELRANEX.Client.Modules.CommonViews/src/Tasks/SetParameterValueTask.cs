/*
 * Workflow task that writes a value to a device parameter and completes only once the parameter
 * reports that value back. Begin subscribes a weak listener to the parameter's PropertyChanged,
 * sends the assignment through the device manager and starts a DispatcherTimer. A matching Value
 * change stops the timer, detaches the listener and completes the task. A timer tick detaches the
 * listener, then either retries or cancels with the error message. Subclasses can set Parameter
 * and NewValue before Begin and override the matching rule.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews.Tasks
{
	public class SetParameterValueTask : BasicWorkflowTask
	{
		/// <summary>
		/// Extra attempts allowed after the first; each timeout uses one up.
		/// </summary>
		private int _retries = 0;
		private TimeSpan _parameterSetTimeout;
		private IParameter _parameter;
		private object _newValue;
		private DispatcherTimer _parameterSetTimeoutTimer;
		private WeakEventListener<SetParameterValueTask, object, PropertyChangedEventArgs> _parameterPropertyChangedListener;
		private string _errorMessage = null;

		protected IParameter Parameter
		{
			get
			{
				return _parameter;
			}
			set
			{
				_parameter = value;
			}
		}

		protected object NewValue
		{
			get
			{
				return _newValue;
			}
			set
			{
				_newValue = value;
			}
		}


		public SetParameterValueTask(string message, string errorMessage) : this(TaskSeverity.Critical, message, errorMessage)
		{

		}
		public SetParameterValueTask(TaskSeverity severity, string message, string errorMessage) : this(severity, message, errorMessage, null)
		{

		}

		public SetParameterValueTask(TaskSeverity severity, string message, string errorMessage, object newValue) : this(severity, message, errorMessage, null, newValue)
		{

		}

		/// <summary>
		/// Defaults to a 15-second wait and no retries, so one assignment is sent and the task
		/// cancels 15 seconds later if the value is never seen.
		/// </summary>
		public SetParameterValueTask(TaskSeverity severity, string message, string errorMessage, IParameter parameter, object newValue) : this(severity, message, errorMessage, parameter, newValue, new TimeSpan(0, 0, 15), 0)
		{

		}

		public SetParameterValueTask(TaskSeverity severity, string message, string errorMessage, IParameter parameter, object newValue, TimeSpan parameterSetTimeout, int retries) : base(severity)
		{

			Message = message;
			_errorMessage = errorMessage;
			_parameter = parameter;
			_newValue = newValue;
			_parameterSetTimeout = parameterSetTimeout;
			_retries = retries;
		}

		public override void Begin()
		{
			if (Parameter != null)
			{
				if (Log.CanWrite(LogDictionary.Category.TRACE_DEBUG))
				{
					string s = string.Format("(SetParameterValueTask): Set Parameter '{0}'\n    Uri={1}\n    AssignValue={2}", Parameter.Name, Parameter.Uri, NewValue);
					Log.Write(LogDictionary.Category.TRACE_DEBUG, s);
				}

				_parameterPropertyChangedListener = new WeakEventListener<SetParameterValueTask, object, PropertyChangedEventArgs>(this);
				// Timing problems can occur if the weak event listener has already been garbage collected
				// So I will force the OnDetachAction to call
				_parameterPropertyChangedListener.OnDetachAction = weakEventListener => Parameter.PropertyChanged -= weakEventListener.OnEvent;
				_parameterPropertyChangedListener.OnEventAction = (task, parameter, eventArgs) => task.OnParameterPropertyChanged(parameter, eventArgs);
				_parameter.PropertyChanged += _parameterPropertyChangedListener.OnEvent;
				_parameterSetTimeoutTimer = new DispatcherTimer();
				// A DispatcherTimer raises Tick on the dispatcher of the thread that created it,
				// here the thread calling Begin.
				_parameterSetTimeoutTimer.Interval = _parameterSetTimeout;
				_parameterSetTimeoutTimer.Tick += new EventHandler(OnParameterSetTimeout);

				// The listener is attached before the assignment, so a change notification that
				// arrives right after it is not missed; the timer starts only once the request is
				// sent.
				DeviceManager.Instance.Assign(Parameter.Uri, NewValue);
				_parameterSetTimeoutTimer.Start();
			}
			else
			{
				NotifyTaskCanceled("Invalid Parameter");
			}
		}

		private void OnParameterSetTimeout(object sender, EventArgs e)
		{
			StopParameterSetTimeoutTimer();
			_parameterPropertyChangedListener.Detach();
			if (_retries > 0)
			{
				// Begin runs again with a fresh listener and timer before the counter drops. With
				// 2 retries and the 15-second default, up to 3 assignments are sent, and the task
				// cancels after about 45 seconds.
				Begin();
				_retries--;
			}
			else
			{
				if (Log.CanWrite(LogDictionary.Category.TRACE_DEBUG))
				{
					string s = string.Format("(SetParameterValueTask): Unable to set Parameter '{0}'\n    Uri={1}\n    AssignValue={2}", _parameter.Name, _parameter.Uri, _newValue);
					Log.Write(LogDictionary.Category.TRACE_DEBUG, s);
				}
				NotifyTaskCanceled(_errorMessage);
			}
		}

		private void StopParameterSetTimeoutTimer()
		{
			_parameterSetTimeoutTimer.Stop();
			// Removing a newly created delegate works because delegates compare equal by target
			// and method, so the stopped timer keeps no handler pointing at this task.
			_parameterSetTimeoutTimer.Tick -= new EventHandler(OnParameterSetTimeout);
		}

		protected virtual void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to the Value property count. Matching uses Equals on boxed values, so
			// NewValue must have the same runtime type; for example, an int 5 never matches a
			// double 5.0.
			if (e != null && String.Equals(e.PropertyName, Framework.DeviceManagement.BindingDictionary.Parameter.Value))
			{
				// For enumerated parameters the integer value is compared instead, so NewValue
				// must be given as that integer.
				if (Parameter is IParameterEnum) //this is for enumerated parameters which may be ambiguous otherwise
				{
					IParameterEnum parameterEnum = Parameter as IParameterEnum;
					if (parameterEnum != null)
					{
						if (parameterEnum.IntValue.Equals(NewValue))
						{
							_parameterPropertyChangedListener.Detach();
							StopParameterSetTimeoutTimer();
							// Completion is queued rather than run inline, so it happens after
							// this property-change handler has returned.
							BeginInvoke(new Action<object>(NotifyTaskCompleted), _parameter);
						}
					}
				}
				else
				{
					if (Parameter.Value.Equals(NewValue))
					{
						_parameterPropertyChangedListener.Detach();
						StopParameterSetTimeoutTimer();
						BeginInvoke(new Action<object>(NotifyTaskCompleted), (object)Parameter);
					}

				}
			}
		}

		/// <summary>
		/// Queues the delegate on the WPF application dispatcher when one exists; without a current
		/// Application it runs synchronously on the calling thread.
		/// </summary>
		private void BeginInvoke(Delegate d, params object[] args)
		{
			if (Application.Current != null && Application.Current.Dispatcher != null)
			{
				Application.Current.Dispatcher.BeginInvoke(d, args);
			}
			else
			{
				d.DynamicInvoke(args);
			}
		}
	}
}
