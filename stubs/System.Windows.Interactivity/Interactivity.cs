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
        private DependencyObject _associatedObject;

        public DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
            internal set
            {
                if (_associatedObject != null)
                {
                    OnDetaching();
                }
                _associatedObject = value;
                if (value != null)
                {
                    OnAttached();
                }
            }
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>An action for an associated object of type T.</summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
    }

    /// <summary>
    /// An action on a target: the associated object.
    /// </summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction<DependencyObject> where T : class
    {
        private T _target;

        protected T Target
        {
            get { return _target; }
        }

        protected virtual void OnTargetChanged(T oldTarget, T newTarget)
        {
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            UpdateTarget();
        }

        private void UpdateTarget()
        {
            T oldTarget = _target;
            _target = base.AssociatedObject as T;
            if (!ReferenceEquals(oldTarget, _target))
            {
                OnTargetChanged(oldTarget, _target);
            }
        }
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

        protected virtual void OnAttached()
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

    /// <summary>
    /// Runs its actions when the event that GetEventName names fires on the associated object
    /// (which must be a T); OnEvent may filter.
    /// </summary>
    public abstract class EventTriggerBase<T> : TriggerBase where T : class
    {
        protected abstract string GetEventName();

        protected virtual void OnEvent(EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }

        protected override void OnAttached()
        {
            T source = AssociatedObject as T;
            string eventName = GetEventName();
            EventInfo e = source == null ? null : source.GetType().GetEvent(eventName);
            if (e == null)
            {
                throw new ArgumentException(String.Format("{0} has no event {1}", AssociatedObject.GetType().Name, eventName));
            }
            e.AddEventHandler(source, Delegate.CreateDelegate(e.EventHandlerType, this, typeof(EventTriggerBase<T>).GetMethod(nameof(OnSourceEvent), BindingFlags.NonPublic | BindingFlags.Instance)));
        }

        private void OnSourceEvent(object sender, EventArgs e)
        {
            OnEvent(e);
        }
    }

    /// <summary>Runs its actions when the named event of the associated object fires.</summary>
    public class EventTrigger : EventTriggerBase<object>
    {
        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; private set; }

        protected override string GetEventName()
        {
            return EventName;
        }
    }

    /// <summary>Adds behaviour to the object it is attached to.</summary>
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>A behaviour for an associated object of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return base.AssociatedObject as T; }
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
