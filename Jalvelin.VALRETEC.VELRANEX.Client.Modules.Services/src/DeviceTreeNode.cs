using System;
using System.Collections.Generic;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    /// <summary>
    /// A device of the system tree as AlarmServices hands it out: its Value is the device and its
    /// UserData the device's MonitorData. The tree is built once, so it raises no tree changes.
    /// </summary>
    internal class DeviceTreeNode : NotifyPropertyChangedBase, IObjectIdTreeNode
    {
        private List<IObjectIdTreeNode> _children = new List<IObjectIdTreeNode>();

        public DeviceTreeNode(IDevice device, DeviceTreeNode parent)
        {
            Device = device;
            Parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
        }

        public IDevice Device { get; private set; }
        public int ObjectId { get { return Device.ObjectId; } }
        public int[] AbsoluteObjectId { get { return Array.ConvertAll(Device.Uri.Substring(Device.Uri.LastIndexOf(':') + 1).Split('.'), int.Parse); } }
        public string Name { get { return Device.Name; } }
        public ObjectType NodeObjectType { get { return ObjectType.Device; } }
        public IObjectIdTreeNode Parent { get; private set; }
        public IEnumerable<IObjectIdTreeNode> Children { get { return _children; } }
        public object Value { get { return Device; } }
        public object UserData { get; set; }

        public event ObjectIdTreeChangedEventHandler OnObjectIdTreeChanged { add { } remove { } }
        public event OjbectIdTreeChildrenChangedEventHandler OnObjectIdTreeChildrenChanged { add { } remove { } }

        public int CompareTo(object obj)
        {
            return string.Compare(Device.Uri, (obj as DeviceTreeNode).Device.Uri, StringComparison.Ordinal);
        }
    }
}
