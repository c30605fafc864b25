using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
  // This behavior provides capability to select and highlight a tree item based on SelectedDevice property value. 
  // No need to allow the selected item in device tree to be changed.
  public class SelectDeviceTreeDeviceBehavior : Behavior<DeviceTree>
  {
    // Use to determine if the given node is root node (topmost one).
    private TreeNodeList<IDevice> _deviceTree;

    /// <summary>
    /// Changing SelectedDevice re-runs the tree lookup through OnSelectedDevicePropertyChanged; the
    /// default is null, so no lookup happens until a value is set.
    /// </summary>
    public static readonly DependencyProperty SelectedDeviceProperty =
      DependencyProperty.Register("SelectedDevice", typeof(IDevice), typeof(SelectDeviceTreeDeviceBehavior), new PropertyMetadata(null, OnSelectedDevicePropertyChanged));

    // Device tree currently displayed on UI, including entire hierarchical structure.
    protected TreeNodeList<IDevice> DeviceTree
    {
      get { return _deviceTree; }
    }

    // The corresponding tree node associated with given device should be highlighted.
    public IDevice SelectedDevice
    {
      get { return GetValue(SelectedDeviceProperty) as IDevice; }
      set { SetValue(SelectedDeviceProperty, value); }
    }

    protected override void OnAttached()
    {
      base.OnAttached();

      // Handlers are only wired when a tree is attached; OnDetaching removes the same two so the
      // tree does not keep this behavior alive.
      if (AssociatedObject != null)
      {
        // Selection needs to be refreshed based on SelectedDevice property value after initial render of the tree.
        AssociatedObject.DeviceTreeDiscovered += OnDeviceTreeDiscovered;

        // After device tree is updated, corresponding DeviceTree property value needs to be refreshed.
        AssociatedObject.DeviceTreeUpdated += OnDeviceTreeUpdated;
      }
    }

    protected override void OnDetaching()
    {
      if (AssociatedObject != null)
      {
        AssociatedObject.DeviceTreeDiscovered -= OnDeviceTreeDiscovered;
        AssociatedObject.DeviceTreeUpdated -= OnDeviceTreeUpdated;
      }

      base.OnDetaching();
    }

    /// <summary>
    /// Only the cached tree is refreshed here; the highlighted node is left as it is. A null tree
    /// in the event is ignored, so the last known tree stays in use.
    /// </summary>
    protected void OnDeviceTreeUpdated(object sender, DiscoveredDeviceTreeEventArgs e)
    {
      if (e != null && e.DeviceTree != null)
      {
        _deviceTree = e.DeviceTree;
      }
    }

    // Discovery of device tree also provides opportunities for corresponding tree node to be highlighted. 
    protected virtual void OnDeviceTreeDiscovered(object sender, DiscoveredDeviceTreeEventArgs e)
    {
      if (e != null && e.DeviceTree != null && AssociatedObject != null)
      {
        _deviceTree = e.DeviceTree;
        // A selected device is looked up in the discovered tree; otherwise an existing selection
        // is kept and the default item is applied only when nothing is highlighted yet.
        if (SelectedDevice != null)
        {
          OnSelectedDeviceChanged();
        }
        else if (AssociatedObject.SelectedItem == null)
        {
          SelectDeviceTreeItem(GetDefaultSelectedDeviceTreeItem());
        }
      }
    }

    protected virtual TreeNode<IDevice> GetDefaultSelectedDeviceTreeItem()
    {
      // No default selected device tree item, allowing selection to be unspecified on Selection tab.
      return null;
    }

    /// <summary>
    /// If the tree has not been discovered yet, _deviceTree is null, FindNode returns null and
    /// SelectItem receives null.
    /// </summary>
    private void OnSelectedDeviceChanged()
    {
      // A device that is not in the tree also ends with SelectItem(null), not with the default
      // item.
      if (SelectedDevice != null)
      {
        // Based on given device, search the first tree node corresponding to it and select it. 
        TreeNode<IDevice> matchingNode = FindNode(_deviceTree, SelectedDevice);
        SelectDeviceTreeItem(matchingNode);
      }
      else
      {
        // No device has been selected. 
        SelectDeviceTreeItem(GetDefaultSelectedDeviceTreeItem());
      }
    }

    /// <summary>
    /// Depth-first, parents before children: a node whose own value matches wins over any
    /// descendant, and the first match in list order is returned. Values are compared by reference.
    /// </summary>
    private TreeNode<IDevice> FindNode(IEnumerable<TreeNode<IDevice>> tree, IDevice device)
    {
      if (tree == null)
      {
        return null;
      }

      foreach (var node in tree)
      {
        // Null entries are skipped rather than ending the search.
        if (node != null)
        {
          // Device is only used for denoting specific bay of a device. Once the first level of root node 
          // is found and it matches requested device, it is the tree node to be selected.
          if (node.Value == device)
          {
            return node;
          }

          TreeNode<IDevice> childNode = FindNode(node.Children, device);
          if (childNode != null)
          {
            return childNode;
          }
        }
      }

      return null;
    }

    private void SelectDeviceTreeItem(TreeNode<IDevice> selectedItem)
    {
      if (AssociatedObject != null)
      {
        AssociatedObject.SelectItem(selectedItem);
      }
    }

    /// <summary>
    /// Static callback required by the dependency property system; it forwards to the instance that
    /// owns the changed value.
    /// </summary>
    private static void OnSelectedDevicePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var behavior = d as SelectDeviceTreeDeviceBehavior;
      if (behavior != null)
      {
        behavior.OnSelectedDeviceChanged();
      }
    }
  }
}
