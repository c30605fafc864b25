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
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure.Services;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    /// <summary>
    /// Tree view over the discovered device tree that keeps the chosen entry's URI, re-selects it
    /// after reloads and layout passes, and hands the queried device to SelectedItemCommand.
    /// </summary>
    public class DeviceTree : TreeView
    {
        /// <summary>
        /// Holder passed through a WeakReference into PropertyChangeCallback, carrying the URI that
        /// was selected when a tree change arrived.
        /// </summary>
        public class DelayedSelect
        {
            public string DeviceUri { get; set; }
        }

        #region Constructor
        public DeviceTree()
        {
            DefaultStyleKey = typeof(DeviceTree);

            ShellMessengerRetriever messengerRetriever = new ShellMessengerRetriever();

            // The registration ties this control's ShellMsgReceiver to the shell messenger from
            // construction onward; nothing here unregisters it.
            messengerRetriever.Messenger.Register<IShellMessage>(ShellMsgReceiver);
            // LayoutUpdated fires after every layout pass, so a kept URI is re-selected whenever
            // containers are regenerated, for example after ItemsSource is reset.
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
        private string _preSelectedItemUri;
        private bool _isSystemDiscoveryComplete;
        private IObjectIdTree _deviceTree;
        #endregion

        #region Control Methods
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DeviceTreeItem();
        }

        /// <summary>
        /// Handles only the ForwardDiscovery reply for a device request; any other reply or a null
        /// payload leaves the tree unchanged.
        /// </summary>
        private void OnSystemDiscoveryCallback(RequestArguments ra, object obj, object token)
        {
            if (ra.RequestType == RequestType.DeviceRequest && ra.Arg1 is NotificationType && (NotificationType)ra.Arg1 == NotificationType.ForwardDiscovery && obj != null)
            {
                var deviceTree = obj as IObjectIdTree;

                if (deviceTree != null)
                {
                    // Removing before adding keeps a repeated discovery reply from attaching
                    // OnDeviceTreeChanged twice to the same root.
                    deviceTree.Root.OnObjectIdTreeChanged -= new ObjectIdTreeChangedEventHandler(OnDeviceTreeChanged);
                    deviceTree.Root.OnObjectIdTreeChanged += new ObjectIdTreeChangedEventHandler(OnDeviceTreeChanged);

                    _deviceTree = deviceTree;

                    ItemsSource = _deviceTree.Root.Children;

                    // Queued on the dispatcher so DeviceTreeDiscovered handlers run after this
                    // callback returns.
                    Dispatcher.BeginInvoke(new Action<IObjectIdTree>(NotifyDeviceTreeDiscovered), _deviceTree);

                    // From here on ShellMsgReceiver selects at once instead of only storing the
                    // URI.
                    _isSystemDiscoveryComplete = true;

                    if (!string.IsNullOrEmpty(_preSelectedItemUri))
                    {
                        Dispatcher.BeginInvoke(new Action<string>(SelectItem), _preSelectedItemUri);
                    }
                }
            }
        }

        /// <summary>
        /// Any added or removed node rebuilds the whole item list; the selection comes back through
        /// the kept URI, not through the node itself.
        /// </summary>
        private void OnDeviceTreeChanged(object sender, ObjectIdTreeChangedEventArgs e)
        {
            var tNodes = new DelayedSelect();
            tNodes.DeviceUri = _preSelectedItemUri;

            Action<IObjectIdTreeNode, DelayedSelect> action = (tnode, select) =>
            {
                // Clearing ItemsSource first forces the generator to rebuild; assigning the same
                // Children collection again would not.
                ItemsSource = null;
                ItemsSource = _deviceTree.Root.Children;
            };

            if (e.AddedNode != null)
            {
                var treeNode = e.AddedNode;

                // A node added without a value is rebuilt once its Value property is set, not now.
                if (treeNode.Value == null)
                {
                    new PropertyChangeCallback<IObjectIdTreeNode, DelayedSelect>(treeNode, nameof(treeNode.Value), new WeakReference(tNodes), action, true);
                }
                else
                {
                    action(treeNode, tNodes);
                }
            }

            if (e.RemovedNode != null)
            {
                var treeNode = e.RemovedNode;
                action(treeNode, tNodes);
            }
        }

        private void DeviceTree_LayoutUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_preSelectedItemUri))
            {
                Dispatcher.BeginInvoke(new Action<string>(SelectItem), _preSelectedItemUri);
            }
        }

        /// <summary>
        /// Walks the node and all its descendants and sends an ObjectRequest for every node whose
        /// value is an IDevice; nodes without a value send it when their value arrives.
        /// </summary>
        private void RequestDevices(IObjectIdTreeNode treeNode)
        {
            // Builds FrameUri + ":" + ids joined by dots, e.g. ids {1,4,2} give "<frame>:1.4.2";
            // ids of length 0 or 1 give only "<frame>:".
            Func<int[], string> GetDeviceUri = (objectId) =>
            {
                string strUri = HostFrameInfo.Instance.FrameUri + ":";

                if (objectId != null && objectId.Length > 1)
                {
                    int i;
                    for (i = 0; i < objectId.Length - 1; i++)
                    {
                        strUri += objectId[i] + ".";
                    }

                    strUri += objectId[i];
                }

                return strUri;
            };

            Action<IObjectIdTreeNode, IObjectIdTreeNode> action = (tNode, data) =>
            {
                var arguments = new RequestArguments(GetDeviceUri(tNode.AbsoluteObjectId), RequestType.ObjectRequest);
                var rc = new RequestContext(arguments, RequestDeviceResponseHandler, tNode);
                rc.UserToken = tNode;
                DeviceManager.Instance.Request(rc);
            };

            if (treeNode.Value != null && treeNode.Value is IDevice)
            {
                action(treeNode, treeNode);
            }
            else if (treeNode.Value == null)
            {
                new PropertyChangeCallback<IObjectIdTreeNode, IObjectIdTreeNode>(treeNode, nameof(treeNode.Value), new WeakReference(treeNode), action, true);
            }

            foreach (IObjectIdTreeNode child in treeNode.Children)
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

            var treeNode = item as IObjectIdTreeNode;

            DeviceTreeItem treeElement = element as DeviceTreeItem;

            if (treeElement != null)
            {
                treeElement.SetDeviceTreeItemBindings(treeNode);
            }

            // With nothing selected yet, the kept URI takes precedence; otherwise the first root
            // item is selected if its container already exists.
            if (this.SelectedItem == null)
            {
                if (!string.IsNullOrEmpty(_preSelectedItemUri))
                {
                    Dispatcher.BeginInvoke(new Action<string>(SelectItem), _preSelectedItemUri);
                }
                else
                {
                    var items = ItemsSource as IEnumerable<IObjectIdTreeNode>;

                    if (items == null)
                    {
                        return;
                    }

                    IObjectIdTreeNode itemToSelect = items.ElementAtOrDefault(0);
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

            Func<int[], string> GetDeviceUri = (objectId) =>
            {
                string strUri = HostFrameInfo.Instance.FrameUri + ":";

                if (objectId != null && objectId.Length > 1)
                {
                    int i;
                    for (i = 0; i < objectId.Length - 1; i++)
                    {
                        strUri += objectId[i] + ".";
                    }

                    strUri += objectId[i];
                }

                return strUri;
            };

            var tnode = SelectedItem as IObjectIdTreeNode;
            if (tnode != null)
            {
                // The URI is kept on every selection so reloads and layout passes can restore it.
                _preSelectedItemUri = GetDeviceUri(tnode.AbsoluteObjectId);
            }

            if (tnode != null && tnode.Value is IDevice)
            {
                IDevice device = tnode.Value as IDevice;

                var arguments = new RequestArguments(device.Uri, RequestType.ObjectRequest);
                var rc = new RequestContext(arguments, OnQueryDeviceCallback, this);
                DeviceManager.Instance.Request(rc);
            }
        }

        /// <summary>
        /// Only an IDevice reply is passed on, and only when the command accepts it.
        /// </summary>
        private void OnQueryDeviceCallback(RequestArguments ra, object obj, object token)
        {
            IDevice device = obj as IDevice;

            if (device != null)
            {
                if (SelectedItemCommand != null && SelectedItemCommand.CanExecute(device))
                {
                    SelectedItemCommand.Execute(device);
                }
            }
        }

        private void OnUriChanged()
        {
            // Discovery always starts from the ":1" suffix of the given URI.
            var arguments = new RequestArguments(Uri + ":1", RequestType.DeviceRequest, NotificationType.ForwardDiscovery);

            var rc = new RequestContext(arguments, OnSystemDiscoveryCallback, this);
            DeviceManager.Instance.Request(rc);
        }

        private void NotifyDeviceTreeDiscovered(IObjectIdTree deviceTreeItems)
        {
            if (DeviceTreeDiscovered != null)
            {
                DeviceTreeDiscovered(this, new DiscoveredDeviceTreeEventArgs(deviceTreeItems));
            }
        }

        private void NotifyDeviceTreeUpdated(IObjectIdTree deviceTreeItems)
        {
            if (DeviceTreeUpdated != null)
            {
                DeviceTreeUpdated(this, new DiscoveredDeviceTreeEventArgs(deviceTreeItems));
            }
        }

        /// <summary>
        /// Depth-first search matching each node's built URI against deviceUri; returns null when a
        /// container on the path has not been generated yet, so the search retries on a later
        /// layout pass.
        /// </summary>
        public DeviceTreeItem FindNodeContainer(DeviceTreeItem containerNode, IObjectIdTreeNode treeNode, string deviceUri)
        {
            Func<int[], string> GetDeviceUri = (objectId) =>
            {
                string strUri = HostFrameInfo.Instance.FrameUri + ":";

                if (objectId != null && objectId.Length > 1)
                {
                    int i;
                    for (i = 0; i < objectId.Length - 1; i++)
                    {
                        strUri += objectId[i] + ".";
                    }

                    strUri += objectId[i];
                }

                return strUri;
            };

            if (containerNode == null || treeNode == null)
            {
                return null;
            }

            if (GetDeviceUri(treeNode.AbsoluteObjectId) == deviceUri)
            {
                return containerNode;
            }

            foreach (IObjectIdTreeNode child in treeNode.Children)
            {
                var childContainerNode = containerNode.ItemContainerGenerator.ContainerFromItem(child) as DeviceTreeItem;

                var node = FindNodeContainer(childContainerNode, child, deviceUri);

                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }

        private void SelectItem(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }

            var items = ItemsSource as IEnumerable<IObjectIdTreeNode>;

            if (items == null)
            {
                return;
            }

            // Search begins at the first root item only; entries under other roots are not
            // reached.
            IObjectIdTreeNode itemToSelect = items.ElementAtOrDefault(0);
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

                // Only the part before the first backslash is kept as the URI to select.
                uri = uri.Split('\\')[0];

                _preSelectedItemUri = uri;

                // Before discovery completes the URI is only stored and selected in
                // OnSystemDiscoveryCallback.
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
        internal static void SetDeviceTreeItemBindings(this DeviceTreeItem element, IObjectIdTreeNode node)
        {
            // Every container is expanded so the whole tree is shown and nested containers exist
            // for FindNodeContainer.
            element.SetValue(DeviceTreeItem.IsExpandedProperty, true);

            if (node.NodeObjectType == ObjectType.Device)
            {
                // Device entries bind their visibility to the device's State through
                // DeviceVisibilityConverter.
                Binding bindingVisible = new Binding(BindingDictionary.Device.State);
                bindingVisible.Converter = new DeviceVisibilityConverter();
                bindingVisible.Source = node.Value;

                element.SetBinding(DeviceTreeItem.VisibilityProperty, bindingVisible);
            }
        }
    }
}
