// Stand-in for System.Windows.Interactivity (the Blend SDK's triggers and actions), which no
// registry serves: only the members that the project calls, written from its callers.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;

namespace System.Windows.Interactivity
{
    /// <summary>An action that a trigger runs on the object it is attached to.</summary>
    public abstract class TriggerAction : DependencyObject
    {
        public DependencyObject AssociatedObject { get; internal set; }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public class TriggerActionCollection : Collection<TriggerAction>
    {
        private readonly TriggerBase _owner;

        internal TriggerActionCollection(TriggerBase owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, TriggerAction item)
        {
            item.AssociatedObject = _owner.AssociatedObject;
            base.InsertItem(index, item);
        }
    }

    /// <summary>Runs its actions when something happens on the object it is attached to.</summary>
    public abstract class TriggerBase : DependencyObject
    {
        protected TriggerBase()
        {
            Actions = new TriggerActionCollection(this);
        }

        public TriggerActionCollection Actions { get; private set; }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            foreach (TriggerAction action in Actions)
            {
                action.AssociatedObject = associatedObject;
            }
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>Runs its actions when the named event of the associated object fires.</summary>
    public class EventTrigger : TriggerBase
    {
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            _event = AssociatedObject.GetType().GetEvent(EventName);
            if (_event == null)
            {
                throw new ArgumentException(String.Format("{0} has no event {1}", AssociatedObject.GetType().Name, EventName));
            }
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            if (_event != null)
            {
                _event.RemoveEventHandler(AssociatedObject, _handler);
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    /// <summary>Executes a command with its parameter when its trigger fires.</summary>
    public class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction), null);

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeCommandAction), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            ICommand command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }
    }
}
