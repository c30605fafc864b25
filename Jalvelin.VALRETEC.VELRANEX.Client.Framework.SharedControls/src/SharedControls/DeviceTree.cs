/*
 * Shows a device tree found through DeviceManager and keeps a chosen device selected across
 * rebuilds of that tree. Setting Uri sends a System request. Its callback binds the top-level
 * nodes, sends a Device request for each node and raises DeviceTreeDiscovered. It also subscribes
 * to the monitor, so later changes rebuild the items and raise DeviceTreeUpdated. The URI of the
 * wanted selection is kept in _preSelectedItemUri, filled by user selection or by a shell
 * Configuration message. SelectItem is queued on the dispatcher from discovery, container
 * preparation and every layout pass, and selecting a device queries it again and hands the reply
 * to SelectedItemCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    /// <summary>
    /// Items are TreeNode&lt;IDevice&gt; values shown in DeviceTreeItem containers. Selection is
    /// tracked by device URI rather than by node, because the node list is replaced on every tree
    /// change.
    /// </summary>
    public class DeviceTree : TreeView
    {
        public class DelayedSelect
        {
            public string DeviceUri { get; set; }
        }

        #region Constructor
        public DeviceTree()
        {
            DefaultStyleKey = typeof(DeviceTree);

            // The messenger registration lets shell Configuration messages preselect a device. The
            // LayoutUpdated hook retries a pending selection after each layout pass, because a
            // nested container may exist only after its parent has been laid out.
            ShellMessengerRetriever messengerRetriever = new ShellMessengerRetriever();

            messengerRetriever.Messenger.Register<IShellMessage>(ShellMsgReceiver);
            this.LayoutUpdated += new EventHandler(DeviceTree_LayoutUpdated);
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Selected item command dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemCommandProperty = DependencyProperty.Register(
            "SelectedItemCommand",
            typeof(ICommand),
            typeof(DeviceTree),
            new PropertyMetadata(null)
        );

        /// <summary>
        /// Uri property, this property stores the selector for device
        /// manager communication.
        /// </summary>
        public static readonly DependencyProperty UriProperty = DependencyProperty.Register(
            "Uri",
            typeof(string),
            typeof(DeviceTree),
            new PropertyMetadata(null, OnUriPropertyChanged)
        );
        #endregion

        #region Dependency Property Methods
        /// <summary>
        /// Only DeviceTree instances react, and each new Uri value starts a fresh system discovery
        /// request.
        /// </summary>
        private static void OnUriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var deviceTree = d as DeviceTree;
            if (deviceTree != null)
            {
                deviceTree.OnUriChanged();
            }
        }
        #endregion
        
        #region Properties
        public ICommand SelectedItemCommand
        {
            get { return GetValue(SelectedItemCommandProperty) as ICommand; }
            set { SetValue(SelectedItemCommandProperty, value); }
        }

        public string Uri
        {
            get { return GetValue(UriProperty) as string; }
            set { SetValue(UriProperty, value); }
        }
        #endregion

        #region Events
        public event EventHandler<DiscoveredDeviceTreeEventArgs> DeviceTreeDiscovered;
        public event EventHandler<DiscoveredDeviceTreeEventArgs> DeviceTreeUpdated;
        #endregion

        #region Variable
        /// <summary>
        /// URI of the device that should be selected, set by user selection and by shell messages.
        /// Nothing in this class clears it, so it is reapplied after every rebuild and layout pass.
        /// </summary>
        private string _preSelectedItemUri;
        /// <summary>
        /// False until the first usable discovery reply. Until then shell messages only store the
        /// URI, and the discovery callback applies it.
        /// </summary>
        private bool _isSystemDiscoveryComplete;
        /// <summary>
        /// Assigned in the discovery callback right after OnDeviceTreeChanged is attached to it.
        /// OnDeviceTreeChanged reads its current Tree.
        /// </summary>
        private SystemTreeMonitor _deviceTree;
        #endregion

        #region Control Methods
        /// <summary>
        /// Every item gets a DeviceTreeItem, which SelectItem and FindNodeContainer rely on when
        /// they cast containers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DeviceTreeItem();
        }

        /// <summary>
        /// Handles only the system discovery reply; any other reply or a null payload leaves the
        /// tree unchanged. The shown items are the top level of the system tree (the frame
        /// controller), and every device in it is queried.
        /// </summary>
        private void OnSystemDiscoveryCallback(RequestArguments ra, object obj, object token)
        {
            if (ra.RequestType == RequestType.System && obj != null)
            {
                var deviceTree = obj as SystemTreeMonitor;

                if (deviceTree != null && deviceTree.Tree != null)
                {
                    // Removing before adding keeps a repeated discovery reply from attaching
                    // OnDeviceTreeChanged twice to the same monitor.
                    deviceTree.OnObjectChanged -= OnDeviceTreeChanged;
                    deviceTree.OnObjectChanged += OnDeviceTreeChanged;

                    _deviceTree = deviceTree;

                    // Only the root's children are bound, so the root node itself never gets a
                    // container.
                    ItemsSource = _deviceTree.Tree.Root.Children;
                    RequestDevices(_deviceTree.Tree);

                    // Raised through the dispatcher, so subscribers run after this callback has
                    // finished setting up the tree.
                    Dispatcher.BeginInvoke(new Action<TreeNodeList<IDevice>>(NotifyDeviceTreeDiscovered), _deviceTree.Tree.Root.Children);

                    _isSystemDiscoveryComplete = true;

                    if (!string.IsNullOrEmpty(_preSelectedItemUri))
                    {
                        // A URI stored before discovery finished, from a shell message or an
                        // earlier selection, is applied now that items exist.
                        Dispatcher.BeginInvoke(new Action<string>(SelectItem), _preSelectedItemUri);
                    }
                }
            }
        }

        /// <summary>
        /// A changed system tree (the monitor holds a new one) rebuilds the whole item list; the
        /// selection comes back through the kept URI, not through the node itself.
        /// </summary>
        private void OnDeviceTreeChanged(RequestArguments ra, object obj, object token)
        {
            // Clearing first forces the containers to be regenerated even when the monitor returns
            // the same children collection.
            ItemsSource = null;
            ItemsSource = _deviceTree.Tree.Root.Children;
            RequestDevices(_deviceTree.Tree);
            // Unlike the discovery event, the update event is raised synchronously here.
            NotifyDeviceTreeUpdated(_deviceTree.Tree.Root.Children);
        }

        /// <summary>
        /// Runs on every layout pass. While a URI is kept, it queues another SelectItem attempt,
        /// which finds its container once the whole path to it has been generated.
        /// </summary>
        private void DeviceTree_LayoutUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_preSelectedItemUri))
            {
                Dispatcher.BeginInvoke(new Action<string>(SelectItem), _preSelectedItemUri);
            }
        }

        /// <summary>
        /// Walks the node and all its descendants and sends a Device request for every node whose
        /// value is an IDevice.
        /// </summary>
        private void RequestDevices(TreeNode<IDevice> treeNode)
        {
            // The second parameter is not used by the body.
            Action<TreeNode<IDevice>, TreeNode<IDevice>> action = (tNode, data) =>
            {
                var arguments = new RequestArguments(tNode.Value.Uri, RequestType.Device);
                var rc = new RequestContext(arguments, RequestDeviceResponseHandler, tNode);
                rc.UserToken = tNode;
                DeviceManager.Instance.Request(rc);
            };

            // The is check also rejects a null Value, so nodes without a device are only descended
            // into.
            if (treeNode.Value != null && treeNode.Value is IDevice)
            {
                action(treeNode, treeNode);
            }

            foreach (TreeNode<IDevice> child in treeNode.Children)
            {
                RequestDevices(child);
            }
        }

        private void RequestDeviceResponseHandler(RequestArguments ra, object obj, object token)
        {
            return;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // A null treeNode still gets its container expanded by SetDeviceTreeItemBindings, but
            // no visibility binding.
            var treeNode = item as TreeNode<IDevice>;

            DeviceTreeItem treeElement = element as DeviceTreeItem;

            if (treeElement != null)
            {
                treeElement.SetDeviceTreeItemBindings(treeNode);
            }

            // While nothing is selected, each prepared container triggers a selection attempt: the
            // kept URI if there is one, otherwise the first top-level node.
            if (this.SelectedItem == null)
            {
                if (!string.IsNullOrEmpty(_preSelectedItemUri))
                {
                    Dispatcher.BeginInvoke(new Action<string>(SelectItem), _preSelectedItemUri);
                }
                else
                {
                    var items = ItemsSource as IEnumerable<TreeNode<IDevice>>;

                    if (items == null)
                    {
                        return;
                    }

                    TreeNode<IDevice> itemToSelect = items.ElementAtOrDefault(0);
                    // ContainerFromItem returns null until that container is generated. In that
                    // case nothing is selected, and a later prepared container retries.
                    DeviceTreeItem deviceTreeItem = this.ItemContainerGenerator.ContainerFromItem(itemToSelect) as DeviceTreeItem;

                    if (deviceTreeItem != null)
                    {
                        deviceTreeItem.IsSelected = true;
                    }
                }
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);

            var tnode = SelectedItem as TreeNode<IDevice>;
            if (tnode != null && tnode.Value != null)
            {
                // Kept so that the same device is reselected after a rebuild replaces the node
                // objects.
                _preSelectedItemUri = tnode.Value.Uri;
            }

            // Each selection sends a fresh Device request, and the command receives the device
            // from the reply, not the node's Value.
            if (tnode != null && tnode.Value is IDevice)
            {
                IDevice device = tnode.Value;

                var arguments = new RequestArguments(device.Uri, RequestType.Device);
                var rc = new RequestContext(arguments, OnQueryDeviceCallback, this);
                DeviceManager.Instance.Request(rc);
            }
        }

        private void OnQueryDeviceCallback(RequestArguments ra, object obj, object token)
        {
            IDevice device = obj as IDevice;

            if (device != null)
            {
                // Replies that are not IDevice are dropped. The command runs only when it is bound
                // and CanExecute allows it.
                if (SelectedItemCommand != null && SelectedItemCommand.CanExecute(device))
                {
                    SelectedItemCommand.Execute(device);
                }
            }
        }

        private void OnUriChanged()
        {
            // The request URI is the Uri text with ":1" appended, so "abc" becomes "abc:1". A null
            // Uri gives just ":1".
            var arguments = new RequestArguments(Uri + ":1", RequestType.System);

            var rc = new RequestContext(arguments, OnSystemDiscoveryCallback, this);
            DeviceManager.Instance.Request(rc);
        }

        private void NotifyDeviceTreeDiscovered(TreeNodeList<IDevice> deviceTreeItems)
        {
            if (DeviceTreeDiscovered != null)
            {
                DeviceTreeDiscovered(this, new DiscoveredDeviceTreeEventArgs(deviceTreeItems));
            }
        }

        private void NotifyDeviceTreeUpdated(TreeNodeList<IDevice> deviceTreeItems)
        {
            if (DeviceTreeUpdated != null)
            {
                DeviceTreeUpdated(this, new DiscoveredDeviceTreeEventArgs(deviceTreeItems));
            }
        }

        /// <summary>
        /// Depth-first search matching each node's device URI against deviceUri; returns null when a
        /// container on the path has not been generated yet, so the search retries on a later
        /// layout pass.
        /// </summary>
        public DeviceTreeItem FindNodeContainer(DeviceTreeItem containerNode, TreeNode<IDevice> treeNode, string deviceUri)
        {
            if (containerNode == null || treeNode == null)
            {
                return null;
            }

            if (treeNode.Value != null && treeNode.Value.Uri == deviceUri)
            {
                return containerNode;
            }

            foreach (TreeNode<IDevice> child in treeNode.Children)
            {
                // A child's container comes from its parent container's generator.
                // SetDeviceTreeItemBindings expands every item, which lets those children be
                // generated.
                var childContainerNode = containerNode.ItemContainerGenerator.ContainerFromItem(child) as DeviceTreeItem;

                var node = FindNodeContainer(childContainerNode, child, deviceUri);

                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Selects the node's device; a null node changes nothing.
        /// </summary>
        public void SelectItem(TreeNode<IDevice> node)
        {
            SelectItem(node != null && node.Value != null ? node.Value.Uri : null);
        }

        private void SelectItem(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }

            var items = ItemsSource as IEnumerable<TreeNode<IDevice>>;

            if (items == null)
            {
                return;
            }

            // Only the first top-level node and its descendants are searched.
            TreeNode<IDevice> itemToSelect = items.ElementAtOrDefault(0);
            DeviceTreeItem deviceTreeItem = this.ItemContainerGenerator.ContainerFromItem(itemToSelect) as DeviceTreeItem;

            var node = FindNodeContainer(deviceTreeItem, itemToSelect, uri);

            if (node != null)
            {
                node.IsSelected = true;
            }
        }

        private void ShellMsgReceiver(IShellMessage msg)
        {
            if (msg != null && msg.Command.Contains(FlexInfo.GoToCommand.Configuration))
            {
                string uri = msg.Data as string;

                // Only the text before the first backslash is kept, so "node1\slot" becomes
                // "node1".
                uri = uri.Split('\\')[0];

                _preSelectedItemUri = uri;

                // Before discovery finishes, the URI is only stored, and OnSystemDiscoveryCallback
                // applies it later.
                if (_isSystemDiscoveryComplete)
                {
                    Dispatcher.BeginInvoke(new Action<string>(SelectItem), uri);
                }
            }
        }
        #endregion
    }

    internal static class DeviceTreeExtensions
    {
        internal static void SetDeviceTreeItemBindings(this DeviceTreeItem element, TreeNode<IDevice> node)
        {
            // Every container is expanded so that its children's containers get generated, which
            // FindNodeContainer needs to reach nested devices.
            element.SetValue(DeviceTreeItem.IsExpandedProperty, true);

            if (node != null && node.Value != null)
            {
                // Visibility follows the device's state through DeviceVisibilityConverter, using
                // the device object itself as the binding source.
                Binding bindingVisible = new Binding(BindingDictionary.Device.State);
                bindingVisible.Converter = new DeviceVisibilityConverter();
                bindingVisible.Source = node.Value;

                element.SetBinding(DeviceTreeItem.VisibilityProperty, bindingVisible);
            }
        }
    }
}
