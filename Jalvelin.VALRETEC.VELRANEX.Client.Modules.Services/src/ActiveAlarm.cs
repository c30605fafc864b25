/*
 * Wraps one alarm together with the tree node it belongs to, the node of its parent device and a
 * category string. The alarm is fixed at construction. Subclasses can replace the other three
 * through protected setters, and each setter raises a change notification from
 * NotifyPropertyChangedBase only when the new value differs from the old one.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System.Xml.Serialization;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;



namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    public class ActiveAlarm : NotifyPropertyChangedBase, IActiveAlarm
    {
        #region Fields

        private IAlarm _alarm;
        private IObjectIdTreeNode _treeNode;
        private IObjectIdTreeNode _parentDevice;
        private string _category;

        #endregion

        #region Properties
        /// <summary>
        /// Gets Alarm associated with this ActiveAlarm
        /// </summary>
        public IAlarm Alarm
        {
            // There is no setter, so the alarm stays the one passed to the constructor.
            get
            {
                return _alarm;
            }
        }

        /// <summary>
        /// Gets TreeNode of alarm
        /// </summary>
        public IObjectIdTreeNode TreeNode
        {
            get
            {
                return _treeNode;
            }

            protected set
            {
                // This is a reference comparison, so assigning the same node object again raises
                // no notification.
                if (_treeNode != value)
                {
                    _treeNode = value;
                    NotifyPropertyChanged("TreeNode");
                }
            }
        }

        /// <summary>
        /// Gets TreeNode of alarm's parent
        /// </summary>
        public IObjectIdTreeNode ParentDevice
        {
            get
            {
                return _parentDevice;
            }

            protected set
            {
                if (_parentDevice != value)
                {
                    _parentDevice = value;
                    NotifyPropertyChanged("ParentDevice");
                }
            }
        }

        /// <summary>
        /// Gets the category of the alarm
        /// </summary>
        public string Category
        {
            get { return _category; }
            protected set
            {
                // String inequality compares by value, so setting an equal category text raises no
                // notification.
                if (_category != value)
                {
                    _category = value;
                    NotifyPropertyChanged("Category");
                }
            }  
        }
        #endregion

        #region Constructors/destructors

        /// <summary>
        /// The constructor assigns the backing fields directly, so creating an instance raises no
        /// property-change notifications.
        /// </summary>
        public ActiveAlarm(IAlarm alarm, IObjectIdTreeNode treeNode, IObjectIdTreeNode parentDevice, string category)
        {
            _alarm = alarm;
            _treeNode = treeNode;
            _parentDevice = parentDevice;
            _category = category;
        }

        #endregion Constructors
    }
}
