/*
 * Enumerates paths through the node graph by depth-first search from every node the inline filter
 * does not exclude. Each path follows Outputs until it reaches a node with no further outputs or
 * closes a cycle. Execute stores the resulting list. That list holds each branch as a separate
 * path, and also every suffix started from an inner node, which GraphPathSelector later removes as
 * partial paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GraphPathGenerator
    {
        #region Results

        public List<GraphPath> GeneratedGraphPaths
        {
            get;
            private set;
        }

        #endregion

        public void Execute(Dictionary<object, GraphNode> nodeMap, IVisualizerInlineNodeFilter inlineNodeFilter)
        {
            this.GeneratedGraphPaths = null;
            this.GeneratedGraphPaths = GeneratePaths(nodeMap, inlineNodeFilter);
        }

        private static List<GraphPath> GeneratePaths(Dictionary<object, GraphNode> nodeMap, IVisualizerInlineNodeFilter inlineNodeFilter)
        {
            List<GraphPath> allPathList = new List<GraphPath>();

            foreach (GraphNode node in nodeMap.Values)
            {
                // Nodes the filter excludes never start a path, and Walk never steps into them
                // either.
                if (inlineNodeFilter != null && inlineNodeFilter.Test(node.NodeData))
                {
                    continue;
                }

                GraphPath path = new GraphPath();
                allPathList.Add(path);

                path.Start = node;
                path.Add(node);

                Walk(inlineNodeFilter, node, path, allPathList);
            }

            return allPathList;
        }

        private static void Walk(IVisualizerInlineNodeFilter inlineNodeFilter, GraphNode currentNode, GraphPath currentPath, List<GraphPath> allPathList)
        {
            // Outputs is a lazy query, so the filter's Test runs again on each Count call and
            // during the foreach.
            var outputs = (inlineNodeFilter != null) ? currentNode.Outputs.Where(x => false == inlineNodeFilter.Test(x.NodeData)) : currentNode.Outputs;
            if (outputs.Count() == 0)
            {
                currentPath.Finish = currentNode;
                return;
            }

            GraphPath cloned = null;
            // The snapshot is taken before any branch extends the path, so each extra branch
            // starts from the same prefix. For example, A with outputs B and C gives A,B on the
            // original path and A,C on a copy added to the list.
            if (outputs.Count() > 1)
            {
                cloned = new GraphPath(currentPath);
            }

            bool mutatePath = true;
            GraphPath workingPath = currentPath;
            foreach (var output in outputs)
            {
                if (mutatePath)
                {
                    mutatePath = false;
                }
                else
                {
                    workingPath = new GraphPath(cloned);
                    allPathList.Add(workingPath);
                }

                // An output already on the path closes a cycle. This branch stops here and records
                // the edge back, instead of recursing forever.
                if (workingPath.Nodes.Contains(output))
                {
                    workingPath.Finish = currentNode;
                    workingPath.FinishLoopsTo = output;
                    continue;
                }

                workingPath.Add(output);
                Walk(inlineNodeFilter, output, workingPath, allPathList);
            }
        }
    }
}
