/*
 * Turns tokens parsed from a parameter locator string into a concrete location. A TABLEID token
 * gives a table location. Otherwise, a SPLIT_PATH token plus a topology tree gives a branch, found
 * by walking the path segments down the device's parameter tree. The walk is a depth-first search,
 * so each segment may match a folder at any depth below the previous match. Null is returned when
 * neither form applies, the path does not start with DEVICE, or a segment is not found.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public static class ParameterLocatorInfoProcessor
	{
		public static IParameterInfo Process(IDeviceParameterLocationInfo locationData, TreeNode<ParameterFolder> topologyData = null)
		{
			if (locationData != null)
			{
				if (locationData.TokenizedData.ContainsKey("TABLEID"))
				{
					IList<string> tableData = null;
					IList<string> rowKeydata = null;
					IList<string> keyData = null;
					IList<string> groupData = null;

					locationData.TokenizedData.TryGetValue("TABLEID", out tableData);
					locationData.TokenizedData.TryGetValue("ROWKEY", out rowKeydata);
					locationData.TokenizedData.TryGetValue("KEY", out keyData);
					locationData.TokenizedData.TryGetValue("GROUP", out groupData);

					string tableEntry = null;
					if (tableData != null)
					{
						tableEntry = tableData.First();
					}
					if (rowKeydata != null)
					{
						// ROWKEY takes priority over KEY and also marks the result as single-row;
						// with neither present the key becomes a one-element list holding the
						// literal text "null".
						keyData = rowKeydata;
					}
					if (keyData == null)
					{
						keyData = new string[] { "null" };
					}
					string group = null;
					if (groupData != null)
					{
						group = groupData.First();
					}
					return new TableParameterInfo(tableEntry, keyData, group, rowKeydata != null);
				}
				else if (locationData.TokenizedData.ContainsKey("SPLIT_PATH") && topologyData != null)
				{
					IList<string> path;
					if (locationData.TokenizedData.TryGetValue("SPLIT_PATH", out path) && path != null)
					{
						bool status = false;
						TreeNode<ParameterFolder> currentTreeNode = topologyData;
						// DEVICE alone resolves to the root node passed in; any first segment
						// other than DEVICE leaves status false and yields null.
						if (path.Count == 1 && string.Equals("DEVICE", path[0]))
						{
							status = true;
						}
						else if (path.Count > 1 && string.Equals("DEVICE", path[0]))
						{
							for (int i = 1; i < path.Count; i++)
							{
								// Each lookup starts from the previous match: DEVICE, MOTOR, SPEED
								// finds MOTOR anywhere under the root, then SPEED anywhere under
								// MOTOR, and a miss at any step returns null.
								currentTreeNode = FindTreeItem(currentTreeNode, path[i]);
								if (currentTreeNode == null)
								{
									status = false;
									break;
								}
								else
								{
									status = true;
								}
							}
						}
						if (status)
						{
							return new BranchParameterInfo(currentTreeNode);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Compares the upper-cased folder name with the segment exactly as given, so segments must
		/// already be upper case, as the parser produces them. The search is pre-order: each child
		/// is tested, then its whole subtree, before the next sibling, so a deep match under an
		/// earlier child wins over a later direct child.
		/// </summary>
		private static TreeNode<ParameterFolder> FindTreeItem(TreeNode<ParameterFolder> treeNode, string name)
		{
			for (int i = 0; i < treeNode.Children.Count; i++)
			{
				var item = treeNode.Children[i].Value;
				if (item != null && string.Equals(item.Name.ToUpperInvariant(), name))
				{
					return treeNode.Children[i];
				}
				var found = FindTreeItem(treeNode.Children[i], name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
