/*
 * Turns a flat sequence of link records into a graph. Each distinct node data object becomes one
 * GraphNode, endpoint data on a node is shared per direction, and each distinct pair of endpoints
 * becomes one GraphNodeLink. Execute runs the build and then publishes the node map and the link
 * list, so callers should read GeneratedNodeMap and GeneratedNodeLinks only after it returns. The
 * build also fills each node's Inputs and Outputs with its neighbours, and that adjacency is what
 * the path generator walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GraphMapGenerator
    {
        #region Results

        /// <summary>
        /// Keyed by the caller's node data object, so lookups use that object's Equals and
        /// GetHashCode. It is null until Execute completes.
        /// </summary>
        public Dictionary<object, GraphNode> GeneratedNodeMap
        {
            get;
            private set;
        }
        public List<GraphNodeLink> GeneratedNodeLinks
        {
            get;
            private set;
        }

        #endregion

        public void Execute(IEnumerable<VisualizerNodeLinkData> links)
        {
            // Both results are cleared first, so if the build throws they read as null rather than
            // as data left over from an earlier run.
            this.GeneratedNodeMap = null;
            this.GeneratedNodeLinks = null;

            Dictionary<object, GraphNode> nodeMap = null;
            List<GraphNodeLink> nodeLinks = null;

            GenerateNodeMap(links, out nodeMap, out nodeLinks);

            this.GeneratedNodeMap = nodeMap;
            this.GeneratedNodeLinks = nodeLinks;
        }

        private static void GenerateNodeMap(IEnumerable<VisualizerNodeLinkData> vizLinks, out Dictionary<object, GraphNode> nodeMap, out List<GraphNodeLink> nodeLinks)
        {
            nodeMap = new Dictionary<object, GraphNode>();
            // Count() is only a capacity hint, but it enumerates the input once before the loop
            // enumerates it again, so the sequence must yield the same items on both passes.
            nodeLinks = new List<GraphNodeLink>(vizLinks.Count());

            // Endpoints that carry endpoint data are shared by direction, owning node and that
            // data. For example, two links leaving node A from the same data object reuse one
            // Source endpoint.
            Dictionary<Tuple<EndPointDirection, GraphNode, object>, GraphNodeEndPoint> endPointMap = new Dictionary<Tuple<EndPointDirection, GraphNode, object>, GraphNodeEndPoint>();
            // Removes duplicate links by their endpoint pair. GraphNodeEndPoint is compared by
            // instance, so two links can collide here only if both of their endpoints came from
            // endPointMap.
            Dictionary<Tuple<GraphNodeEndPoint, GraphNodeEndPoint>, GraphNodeLink> linkMap = new Dictionary<Tuple<GraphNodeEndPoint, GraphNodeEndPoint>, GraphNodeLink>();

            foreach (VisualizerNodeLinkData vizNodeLink in vizLinks)
            {
                // A record missing either node cannot form an edge, so it is dropped without
                // creating any node.
                if (null == vizNodeLink.SrcNodeData || null == vizNodeLink.DstNodeData)
                {
                    continue;
                }

                if (null != vizNodeLink.SrcEndPointData && null != vizNodeLink.DstEndPointData)
                {
                    // The comparison uses ==, which on object is reference equality. A record that
                    // uses the same endpoint object on both sides is dropped.
                    if (vizNodeLink.SrcEndPointData == vizNodeLink.DstEndPointData)
                    {
                        // skip invalid input
                        continue;
                    }
                }

                // the nodes
                GraphNode srcNode = null;
                // A node is created the first time its data is seen, so a node data object used in
                // many records maps to one GraphNode.
                nodeMap.TryGetValue(vizNodeLink.SrcNodeData, out srcNode);
                if (null == srcNode)
                {
                    srcNode = new GraphNode(vizNodeLink.SrcNodeData);
                    nodeMap.Add(vizNodeLink.SrcNodeData, srcNode);
                }

                GraphNode dstNode = null;
                nodeMap.TryGetValue(vizNodeLink.DstNodeData, out dstNode);
                if (null == dstNode)
                {
                    dstNode = new GraphNode(vizNodeLink.DstNodeData);
                    nodeMap.Add(vizNodeLink.DstNodeData, dstNode);
                }

                // the endpoints
                GraphNodeEndPoint srcEndPoint = null;
                // Without endpoint data a fresh endpoint is made every time, so such links are
                // never deduplicated: two identical A-to-B records give two GraphNodeLinks.
                if (vizNodeLink.SrcEndPointData == null)
                {
                    srcEndPoint = new GraphNodeEndPoint(EndPointDirection.Source, srcNode, null);
                }
                else
                {
                    Tuple<EndPointDirection, GraphNode, object> key = new Tuple<EndPointDirection, GraphNode, object>(EndPointDirection.Source, srcNode, vizNodeLink.SrcEndPointData);
                    endPointMap.TryGetValue(key, out srcEndPoint);
                    if (null == srcEndPoint)
                    {
                        srcEndPoint = new GraphNodeEndPoint(EndPointDirection.Source, srcNode, vizNodeLink.SrcEndPointData);
                        endPointMap.Add(key, srcEndPoint);
                    }
                }

                GraphNodeEndPoint dstEndPoint = null;
                if (vizNodeLink.DstEndPointData == null)
                {
                    dstEndPoint = new GraphNodeEndPoint(EndPointDirection.Destination, dstNode, null);
                }
                else
                {
                    Tuple<EndPointDirection, GraphNode, object> key = new Tuple<EndPointDirection, GraphNode, object>(EndPointDirection.Destination, dstNode, vizNodeLink.DstEndPointData);
                    endPointMap.TryGetValue(key, out dstEndPoint);
                    if (null == dstEndPoint)
                    {
                        dstEndPoint = new GraphNodeEndPoint(EndPointDirection.Destination, dstNode, vizNodeLink.DstEndPointData);
                        endPointMap.Add(key, dstEndPoint);
                    }
                }

                {
                    GraphNodeLink newLink = null;
                    var endpointTuple = new Tuple<GraphNodeEndPoint, GraphNodeEndPoint>(srcEndPoint, dstEndPoint);
                    linkMap.TryGetValue(endpointTuple, out newLink);
                    // Only a newly created link updates adjacency. The Contains checks keep each
                    // neighbour once, even when several links join the same two nodes through
                    // different endpoints.
                    if (null == newLink)
                    {
                        // The first record seen for an endpoint pair is the one kept as the link's
                        // reference; later duplicates are ignored.
                        newLink = new GraphNodeLink(srcEndPoint, dstEndPoint, vizNodeLink);

                        nodeLinks.Add(newLink);
                        linkMap.Add(endpointTuple, newLink);

                        if (false == srcNode.Outputs.Contains(dstNode))
                        {
                            srcNode.Outputs.Add(dstNode);
                        }
                        if (false == dstNode.Inputs.Contains(srcNode))
                        {
                            dstNode.Inputs.Add(srcNode);
                        }
                    }
                }
            }
        }
    }
}
