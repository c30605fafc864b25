using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The utility object event for object tree add/remove operations.
    /// </summary>
    public class ObjectIdTreeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// One of the two nodes may be null, depending on whether the change was an add or a
        /// remove.
        /// </summary>
        public IObjectIdTreeNode AddedNode { get; private set; }

        public IObjectIdTreeNode RemovedNode { get; private set; }

        public ObjectIdTreeChangedEventArgs(IObjectIdTreeNode addedNode, IObjectIdTreeNode removedNode)
        {
            AddedNode = addedNode;
            RemovedNode = removedNode;
        }

    }
}
