using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Core.Converters;
using System.Windows.Input;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    /// <summary>
    /// Extension methods for ParameterTree
    /// </summary>
    internal static class ParameterTreeExtensions
    {
        /// <summary>
        /// Sets bindings for a ParameterTreeItem.
        /// </summary>
        /// <param name="element">The element to which bindings are set.</param>
        /// <param name="folder">The folder displayed by the element.</param>
        internal static void SetParameterTreeItemBindings(this ParameterTreeItem element, ParameterFolder folder)
        {
            // The item's Visibility follows the folder's IsVisible flag, so hiding a folder hides
            // its row and everything under it.
            element.SetBinding(ParameterTreeItem.VisibilityProperty,
                     new Binding(BindingDictionary.ParameterFolder.IsVisible)
                     {
                         Converter = new ConverterBoolToVisible(),
                         Source = folder
                     });
        }
    }

    /// <summary>
    /// ParameterTreeItem for use with ParameterTree
    /// </summary>
    public class ParameterTreeItem : TreeViewItem
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParameterTreeItem()
        {
            DefaultStyleKey = typeof(ParameterTreeItem);
        }

        /// <summary>
        /// This field is never read here; pending expansion is tracked on ParameterFolder.ToExpand.
        /// </summary>
        public bool ToExpand = false;

        /// <summary>
        /// Creates or identifies the element that is used to display the specified object.
        /// </summary>
        /// <returns>The element that is used to display the specified item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Child containers must also be ParameterTreeItem so that nested levels get the
            // bindings and the pending expand and select handling.
            return new ParameterTreeItem();
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">The item to display.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            TreeNode<ParameterFolder> node = item as TreeNode<ParameterFolder>;

            if (element as ParameterTreeItem != null && node != null)
            {
                ParameterFolder folder = node.Value;

                (element as ParameterTreeItem).SetParameterTreeItemBindings(folder);

                // A folder marked earlier by ExpandAndSelectFolder, because its container did not
                // exist yet, is expanded once its container is created. The flag is then cleared
                // so a later regenerated container is not expanded again.
                if (folder.ToExpand)
                {
                    (element as ParameterTreeItem).IsExpanded = true;
                    folder.ToExpand = false;
                }

                // Pending selection follows the same one-shot pattern: it is applied when the
                // container appears and then reset.
                if (folder.ToSelect)
                {
                    (element as ParameterTreeItem).IsSelected = true;
                    folder.ToSelect = false;
                }
            }
        }
    }

    /// <summary>
    /// The ParameterTreeView is used to display the parameters configured in a given Device Table
    /// </summary>
    public class ParameterTree : TreeView, IParameterTree
    {
        #region Dependency properties

        /// <summary>
        /// Identifies the SelectedItemCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemCommandProperty = DependencyProperty.Register("SelectedItemCommand", typeof(ICommand), typeof(ParameterTree), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the Device dependency property.
        /// </summary>
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(IDevice), typeof(ParameterTree), new PropertyMetadata(null, OnDevicePropertyChanged));

        /// <summary>
        /// Identifies the SelectedFolderUri dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedFolderUriProperty = DependencyProperty.Register("SelectedFolderUri", typeof(string), typeof(ParameterTree), new PropertyMetadata(null, OnSelectedFolderUriPropertyChanged));

        /// <summary>
        /// Identifies the Uri dependency property.
        /// </summary>
        public static readonly DependencyProperty UriProperty = DependencyProperty.Register("Uri", typeof(string), typeof(ParameterTree), new PropertyMetadata(string.Empty));
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the command that is raised when the selected item changes.
        /// </summary>
        /// <value>Command that is raised when the selected item changes.</value>
        public ICommand SelectedItemCommand
        {
            get { return GetValue(SelectedItemCommandProperty) as ICommand; }
            set { SetValue(SelectedItemCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the device for which to display the parameter tree.
        /// </summary>
        /// <value>Device for which to display the parameter tree.</value>
        public IDevice Device
        {
            get { return GetValue(DeviceProperty) as IDevice; }
            set { SetValue(DeviceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the path of the folder to automatically select.
        /// </summary>
        public string SelectedFolderUri
        {
            get { return GetValue(SelectedFolderUriProperty) as string; }
            set { SetValue(SelectedFolderUriProperty, value); }
        }

        /// <summary>
        /// Gets the uri of the Device.
        /// </summary>
        /// <value>Uri of the Device.</value>
        public string Uri
        {
            get { return GetValue(UriProperty) as string; }
            private set { SetValue(UriProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ParameterTree()
        {
            DefaultStyleKey = typeof(ParameterTree);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the Device build parameter tree completed event
        /// </summary>
        /// <param name="ra">The request arguments object</param>
        /// <param name="obj">The parameter tree</param>
        /// <param name="token">The user token</param>
        private void OnBuildParameterTreeCompleted(RequestArguments ra, object obj, object token)
        {
            // The result is wrapped in a one-element list because ItemsSource needs a collection.
            // ExpandAndSelectFolder treats element 0 of that list as the root. If obj is not a
            // tree node, the list holds a single null.
            var folder = obj as TreeNode<ParameterFolder>;
            var parameterFolderList = new TreeNodeList<ParameterFolder>(null);
            parameterFolderList.Add(folder);
            ItemsSource = parameterFolderList;
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the specified object.
        /// </summary>
        /// <returns>The element that is used to display the specified item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ParameterTreeItem();
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">The item to display.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // Only the top level passes through here; deeper levels are prepared by
            // ParameterTreeItem.
            var folder = item as TreeNode<ParameterFolder>;
            if (folder != null)
            {
                ParameterTreeItem treeItem = element as ParameterTreeItem;
                if(treeItem!=null)
                {
                     treeItem.SetParameterTreeItemBindings(folder.Value);
                }
            }

            // This runs on every container preparation, so a pending SelectedFolderUri is retried
            // as soon as the top-level containers exist.
            ExpandFirstLevel(element as TreeViewItem, item as TreeNode<ParameterFolder>);
            ExpandAndSelectFolder();
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // Selecting an item that has no folder value, or clearing the selection, still
            // notifies the command, passing null.
            var folder = SelectedItem as TreeNode<ParameterFolder>;
            if(folder != null && folder.Value != null)
            {
                NotifySelectionChanged(folder);
                return;
            }
            NotifySelectionChanged(null);
        }

        /// <summary>
        /// Handles change to the Device dependency property.
        /// </summary>
        protected virtual void OnDeviceChanged()
        {
            // The old tree and the old selection path are cleared first, so a path meant for the
            // previous device is never applied to the new one.
            ItemsSource = null;
            SelectedFolderUri = "";
            if (Device != null)
            {
                Uri = this.Device.Uri;
                // The tree is built asynchronously; OnBuildParameterTreeCompleted sets ItemsSource
                // when the request finishes, and until then the tree is empty.
                RequestContext ctx = new RequestContext(new RequestArguments(Device.Uri, RequestType.ParameterTree, (object)Device.DisplayName), OnBuildParameterTreeCompleted, this);
                DeviceManager.Instance.Request(ctx);
            }
        }

        /// <summary>
        /// Handles change to the SelectedFolderUri dependency property.
        /// </summary>
        protected virtual void SelectedFolderUriChanged()
        {
            // An empty path does nothing. Clearing the property therefore does not deselect or
            // collapse anything.
            if (!string.IsNullOrEmpty(SelectedFolderUri))
            {
                ExpandAndSelectFolder();
            }
        }

        /// <summary>
        /// SelectedFolderUri is a backslash-separated path whose first segment must equal the
        /// device Uri. For example, "dev1\Audio\Input" expands Audio and selects Input under the
        /// root.
        /// </summary>
        private void ExpandAndSelectFolder()
        {
            TreeNodeList<ParameterFolder> rootList = this.ItemsSource as TreeNodeList<ParameterFolder>;
            if (rootList == null || rootList.Count() == 0)
            {
                return;
            }
            TreeNode<ParameterFolder> rootFolder = rootList.ElementAtOrDefault<TreeNode<ParameterFolder>>(0);
            if (rootFolder == null)
            {
                return;
            }
            TreeNode<ParameterFolder> nodeToExpand = rootFolder;
            // This container can be null while generation is still pending; the work is then
            // deferred through the ToExpand and ToSelect flags.
            TreeViewItem element = this.ItemContainerGenerator.ContainerFromItem(rootFolder) as TreeViewItem;
            if (!string.IsNullOrEmpty(SelectedFolderUri))
            {
                string[] folderUriArray = SelectedFolderUri.Split('\\');
                // A path with only the device segment returns without selecting anything, even the
                // root.
                if (folderUriArray.Count() < 2)
                {
                    return;
                }
                // the first segment must be the device uri
                if (folderUriArray[0] != Uri)
                {
                    return;
                }
                for (int i = 1; i < folderUriArray.Count(); i++)
                {
                    // Matching is by exact, case-sensitive folder name; the first child with that
                    // name wins. If any segment is not found, the walk stops and nothing is
                    // selected.
                    var nodeCurrent = (from f in nodeToExpand.Children
                                       where f.Value.Name == folderUriArray[i]
                                       select f).FirstOrDefault();
                    if (nodeCurrent == null)
                    {
                        return;
                    }
                    // After one missing container, element stays null. Every deeper level is then
                    // only flagged, and its flag is picked up in
                    // ParameterTreeItem.PrepareContainerForItemOverride.
                    if(element != null)
                    {
                        element = element.ItemContainerGenerator.ContainerFromItem(nodeCurrent) as TreeViewItem; // might return null if it is not visible
                    }
                    if (element != null)
                    {
                        element.IsExpanded = true;
                    }
                    else
                    {
                        nodeCurrent.Value.ToExpand = true;
                    }
                    nodeToExpand = nodeCurrent;
                }
            }
            if (element != null)
            {
                element.IsSelected = true;
            }
            else if(nodeToExpand != null)
            {
                // With an empty SelectedFolderUri this flags or selects the root folder.
                nodeToExpand.Value.ToSelect = true;
            }
        }

        private void ExpandFirstLevel(TreeViewItem element, TreeNode<ParameterFolder> item)
        {
            if (element == null || item == null)
            {
                return;
            }
            // Only the root node, which has no parent, is expanded automatically, so the first
            // level of folders is visible.
            if (item.Parent == null)
            {
                element.IsExpanded = true;
            }
        }

        /// <summary>
        /// Raise selection changed event.
        /// </summary>
        /// <param name="selectedFolder">Parameter Folder Tree Node</param>
        private void NotifySelectionChanged(TreeNode<ParameterFolder> selectedFolder)
        {
            // A command that refuses the selection through CanExecute is skipped silently.
            if (this.SelectedItemCommand != null && this.SelectedItemCommand.CanExecute(selectedFolder))
            {
                this.SelectedItemCommand.Execute(selectedFolder);
            }
        }

        /// <summary>
        /// Handle change to the Device dependency property.
        /// </summary>
        /// <param name="d">The object on which the property has changed</param>
        /// <param name="e">Event arguments. Contains the old and new data.</param>
        private static void OnDevicePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as ParameterTree;
            if (d != null)
            {
                view.OnDeviceChanged();
            }
        }

        /// <summary>
        /// Handle change to the SelectedFolderUri dependency property.
        /// </summary>
        /// <param name="d">The object on which the property has changed</param>
        /// <param name="e">Event arguments. Contains the old and new data.</param>
        private static void OnSelectedFolderUriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as ParameterTree;
            if (d != null)
            {
                view.SelectedFolderUriChanged();
            }
        }
        #endregion Event Handlers
    }
}
