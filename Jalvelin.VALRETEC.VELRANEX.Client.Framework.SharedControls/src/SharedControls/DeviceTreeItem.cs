using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    /// <summary>
    /// The device tree's container for one node.
    /// </summary>
    public class DeviceTreeItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DeviceTreeItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            DeviceTreeItem treeElement = element as DeviceTreeItem;
            if (treeElement != null)
            {
                treeElement.SetDeviceTreeItemBindings(item as TreeNode<IDevice>);
            }
        }
    }

    /// <summary>
    /// Hides a device whose state is Unknown (not yet queried or gone from the frame).
    /// </summary>
    public class DeviceVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DeviceState && (DeviceState)value == DeviceState.Unknown ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The device tree as shown: the system tree's top-level nodes.
    /// </summary>
    public class DiscoveredDeviceTreeEventArgs : EventArgs
    {
        public TreeNodeList<IDevice> DeviceTree { get; private set; }

        public DiscoveredDeviceTreeEventArgs(TreeNodeList<IDevice> deviceTree)
        {
            DeviceTree = deviceTree;
        }
    }
}
