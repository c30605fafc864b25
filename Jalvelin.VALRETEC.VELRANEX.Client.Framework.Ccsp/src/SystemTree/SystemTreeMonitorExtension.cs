/*
 * Applies an incoming device tree to a SystemTreeMonitor. Inactive devices that are missing from
 * the new tree are kept in it, and listeners are told through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using System.Windows;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.SystemTree
{
    internal static class SystemTreeMonitorExtension
    {
        internal static void Notify(this SystemTreeMonitor target, String uri, Object data)
        {
            SystemTreeMonitor stm = target;
            if (stm != null && data != null)
            {
                TreeNode<IDevice> newTree = data as TreeNode<IDevice>;
                if (newTree != null)
                {
                    // The merge and the swap happen under the monitor's lock together. The
                    // callback is posted after the lock is released.
                    lock (stm.Access)
                    {
                        SystemTreeMonitorExtension.MergeTree(stm.Tree, newTree);
                        stm.Tree = newTree;
                    }

                    if (stm.OnObjectChanged != null)
                    {
                        RequestArguments ra = new RequestArguments(uri, RequestType.Unsolicited, NotificationType.TreeChanged, null);
                        Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            stm.OnObjectChanged(ra, stm, null);
                        }));
                    }
                }
            }
        }

        private static void MergeTree(TreeNode<IDevice> oldTree, TreeNode<IDevice> newTree)
        {
            if( oldTree == null || newTree == null )
                return;
            
            // Recursion happens first, so deeper levels are merged before this level's children
            // are replaced. Only old nodes with children are descended into.
            foreach( TreeNode<IDevice> newNode in newTree.Children )
            {
                if ( newNode == null )
                    continue;
                    
                TreeNode<IDevice> oldNode = oldTree.Children.FirstOrDefault(n=>n.Value.Uri == newNode.Value.Uri );
                if( oldNode != null && oldNode.Children.Count != 0)
                {
                    SystemTreeMonitorExtension.MergeTree(oldNode, newNode);
                }
            }

            // The query is lazy and is evaluated at Concat. Example: old A (active), B (inactive),
            // C (active) and new A, D give A, B, D ordered by ObjectId. C is dropped.
            IEnumerable<TreeNode<IDevice>> deleteTrees =
                from oldNode in oldTree.Children
                where ((oldNode.Value.State == DeviceState.Inactive) && ( !newTree.Children.Any(newNode => oldNode.Value.Uri == newNode.Value.Uri)))
                select oldNode;

            TreeNodeList<IDevice> newChildren = new TreeNodeList<IDevice>(newTree.Children.Parent);
            newChildren.AddRange(newTree.Children.Concat(deleteTrees).OrderBy(n=>n.Value.ObjectId));
            newTree.Replace(newChildren);
        }
    }
}
