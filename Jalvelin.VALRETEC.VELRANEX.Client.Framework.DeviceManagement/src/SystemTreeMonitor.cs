/*
 * Holds a device tree behind a lock object exposed as Access, so callers can take the same lock
 * for longer work on the tree, plus a public OnObjectChanged callback field.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class SystemTreeMonitor
    {
        protected object _access;
        protected TreeNode<IDevice> _tree;
        public SystemTreeMonitor()
        {

            _access = new object();
        }

        public object Access
        {
            get
            {
                return _access;
            }
        }

        /// <summary>
        /// Both accessors lock Access; a thread that already holds that lock can still use them,
        /// because C# locks can be re-entered by the same thread.
        /// </summary>
        public TreeNode<IDevice> Tree
        {
            get
            {
                lock (Access)
                {

                    return _tree;
                }
            }
            set
            {
                lock (Access)
                {
                    if (value != _tree)
                        _tree = value;
                }
            }
        }

        public ResponseCallback OnObjectChanged;
    }


}
