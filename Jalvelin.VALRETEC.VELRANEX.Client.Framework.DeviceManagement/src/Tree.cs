using System;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Object to hold a node as component of tree.
    /// </summary>
    /// <typeparam name="T">type of node.</typeparam>
    public class TreeNode<T> : IDisposable
    {
        /// <summary>
        /// event notifies node is disposed.
        /// </summary>
        public event EventHandler DisposeEventHandler;

        TreeNode<T> _parent;
        TreeNodeList<T> _children;

        T _value;

        /// <summary>
        /// Preceding node
        /// </summary>
        public TreeNode<T> Parent
        {
            get { return _parent; }
            set
            {
                // Assigning the current parent again does nothing.
                if (value == _parent)
                    return;
                // Detaches from the old parent before attaching, so a node belongs to only one
                // child list.
                if (_parent != null)
                    _parent.Children.Remove(this);
                // The Contains check stops the loop that would otherwise happen, because
                // TreeNodeList.Add sets Parent again.
                if (value != null && !value.Children.Contains(this))
                    value.Children.Add(this);
                // Assigned after the child-list updates. On the reentrant call made from
                // TreeNodeList.Add, the parent already holds this node, so the call ends here.
                _parent = value;
            }
        }

        /// <summary>
        /// Root node
        /// </summary>
        public TreeNode<T> Root
        {
            get
            {
                TreeNode<T> node = this;
                while (node.Parent != null)
                    node = node.Parent;
                return node;
            }
        }

        /// <summary>
        /// Child nodes
        /// </summary>
        public TreeNodeList<T> Children
        {
            get { return _children; }
            private set { _children = value; }
        }

        /// <summary>
        /// Node value
        /// </summary>
        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public TreeNode()
        {
            // Children must exist before any parent change adds this node to another list.
            Parent = null;
            Children = new TreeNodeList<T>(this);
        }
        
        /// <summary>
        /// Constructor    
        /// </summary>
        /// <param name="value"></param>
        public TreeNode(T value)
        {
            // Creates a root node that has no parent.
            Value = value;
            Children = new TreeNodeList<T>(this);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public TreeNode(TreeNode<T> parent)
        {
            // Parent is set before Children exists. The setter touches only the parent's list, not
            // this node's own list.
            Parent = parent;
            Children = new TreeNodeList<T>(this);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="children"></param>
        public TreeNode(TreeNodeList<T> children)
        {
            // Takes over the given list and points its Parent at this node. The nodes already in
            // the list keep their existing Parent values.
            Parent = null;
            Children = children;
            Children.Parent = this;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="children"></param>
        public TreeNode(TreeNode<T> parent, TreeNodeList<T> children)
        {
            Parent = parent;
            Children = children;
            Children.Parent = this;
        }

        /// <summary>
        /// Removes all child node objects.
        /// </summary>
        public void Clear()
        {
            Children.RemoveAll();
        }

        /// <summary>
        /// Depth of child nodes
        /// </summary>
        public int Depth
        {
            // A root node has depth 0. Each step up to a parent adds one.
            get
            {
                int depth = 0;
                TreeNode<T> node = this;
                while (node.Parent != null)
                {
                    node = node.Parent;
                    depth++;
                }
                return depth;
            }
        }

        /// <summary>
        /// Replaces child nodes.
        /// </summary>
        /// <param name="newChildList">new child nodes.</param>
        public void Replace(TreeNodeList<T> newChildList)
        {
            // Swaps in the list as given. Neither the old children nor the new list's Parent are
            // changed.
            Children = newChildList;
        }

        /// <summary>
        /// Return string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            if (Value != null)
                return Value.ToString();
            
            return base.ToString();
        }

        #region Dispose
        private bool _disposed = false;

        /// <summary>
        /// Releases all resources or unhocks events held by the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes child nodes.
        /// </summary>
        /// <param name="disposing">
        /// Flag if called from Dispose() or finalizer.
        /// </param>
        public void Dispose(bool disposing)
        {
            // A second Dispose call returns quietly.
            if (_disposed)
                return;

            // Children are disposed first, depth first, then the event is raised.
            if (disposing)
            {
                //Cleaning managed objects if called from Dispose()
                foreach (var child in Children)
                {
                    // Each child raises its own DisposeEventHandler before this node does.
                    child.Dispose();
                }

                if(DisposeEventHandler != null)
                {
                    DisposeEventHandler(this, EventArgs.Empty);
                }

                // Set only when disposing is true, so Dispose(false) can be called any number of
                // times.
                _disposed = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// Object as container of a group of nodes.
    /// </summary>
    /// <typeparam name="T">type of node</typeparam>
    public class TreeNodeList<T> : List<TreeNode<T>>
    {
        /// <summary>
        /// Owner node. Nodes added to this list take it as their parent.
        /// </summary>
        public TreeNode<T> Parent;

        public TreeNodeList(TreeNode<T> parent)
        {
            Parent = parent;
        }
        /// <summary>
        /// Add node
        /// </summary>
        /// <param name="node">node to be added.</param>
        /// <returns>node just added.</returns>
        public TreeNode<T> Add (TreeNode<T> node)
        {
            // Added to the list first, so the Parent setter finds the node already present and
            // skips adding it again.
            base.Add(node);
            node.Parent = this.Parent;
            return node;
        }
        /// <summary>
        /// Add node
        /// </summary>
        /// <param name="value">node to be added.</param>
        /// <returns>node just added.</returns>
        public TreeNode<T> Add(T value)
        {
            // The TreeNode(parent) constructor adds the new node to this list through the Parent
            // setter.
            return new TreeNode<T>(this.Parent) { Value = value };
        }

        /// <summary>
        /// Insert node.
        /// </summary>
        /// <param name="index">index to be inserted.</param>
        /// <param name="value">node value to be inserted.</param>
        public void Insert(int index, T value)
        {
            // An index past the end appends instead of throwing. An index equal to Count is passed
            // to base.Insert. Nodes inserted through base.Insert take this list's Parent.
            if (index > this.Count)
                {
                    this.Add(new TreeNode<T>(value));
                }
                else
                {
                    TreeNode<T> node = new TreeNode<T>(value);
                    base.Insert(index, node);
                    node.Parent = this.Parent;
                }
        }

        /// <summary>
        /// returns # of nodes.
        /// </summary>
        public string Nodes()
        {
            return "Count=" + Count.ToString();
        }

        /// <summary>
        /// Removes all node objects.
        /// </summary>
        public void RemoveAll()
        {
            // Clears each subtree before emptying this list. The nodes are not disposed and keep
            // their Parent values.
            foreach (TreeNode<T> node in this)
            {
                node.Clear();
            }
            this.Clear();
        }
    }

    /// <summary>
    /// The container class of tree
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Tree<T> : TreeNode<T>
    {
        /// <summary>
        /// Root node with no value. The type adds nothing to TreeNode&lt;T&gt;.
        /// </summary>
        public Tree()
            : base()
        {
        }
    }
}
