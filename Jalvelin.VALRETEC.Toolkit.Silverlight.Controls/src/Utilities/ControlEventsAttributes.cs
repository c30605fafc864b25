using System;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities
{
    /// <summary>
    /// Marks a control whose events (ControlEventsEvent) and settable properties
    /// (ControlEventsAction) are offered for wiring, its own and the inherited ones it names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ImplementsControlEventsAttribute : Attribute
    {
    }

    /// <summary>
    /// An event of a control that is offered for wiring.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event)]
    public class ControlEventsEventAttribute : Attribute
    {
    }

    /// <summary>
    /// A property of a control that is offered to be set when a wired event fires.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ControlEventsActionAttribute : Attribute
    {
    }

    /// <summary>
    /// An event that the control inherits from BaseType, offered for wiring like its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class InheiritedControlEventsEventAttribute : Attribute
    {
        public InheiritedControlEventsEventAttribute(Type baseType, string name)
        {
            BaseType = baseType;
            Name = name;
        }

        public Type BaseType { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A property that the control inherits from BaseType, offered like its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class InheiritedControlEventsActionAttribute : Attribute
    {
        public InheiritedControlEventsActionAttribute(Type baseType, string name)
        {
            BaseType = baseType;
            Name = name;
        }

        public Type BaseType { get; private set; }

        public string Name { get; private set; }
    }
}
