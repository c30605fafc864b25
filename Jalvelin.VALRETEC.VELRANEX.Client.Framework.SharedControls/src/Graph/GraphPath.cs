/*
 * Models a walk through the graph as an ordered node list with a start, a finish and an optional
 * node that the finish loops back to. It also keeps a cached string of node ids for fast
 * containment tests. GraphPathStatistics carries the shared-node counts that the selector writes
 * when a path becomes a sub path. GraphPathGroup gathers one main path with the paths grouped
 * under it. The copy constructors let the path generator branch a path without the branches
 * affecting each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GraphPathStatistics
    {
        #region Properties

        /// <summary>
        /// Written by the selector only when the path joins a group as a sub path; it stays zero
        /// for paths that found a group.
        /// </summary>
        public int RepeatCountWithGroupMainPath
        {
            get;
            set;
        }
        /// <summary>
        /// Sum of this path's nodes found in every main path and sub path of all groups that
        /// existed when it was grouped. A node is counted once for each path that holds it.
        /// </summary>
        public int TotalRepeatCount
        {
            get;
            set;
        }

        #endregion
        
        #region Constructors

        public GraphPathStatistics()
        {
        }

        public GraphPathStatistics(GraphPathStatistics src)
        {
            // Copies the counts so that a cloned GraphPath can change its statistics independently
            // of the source.
            this.RepeatCountWithGroupMainPath = src.RepeatCountWithGroupMainPath;
            this.TotalRepeatCount = src.TotalRepeatCount;
        }

        #endregion
    }

    internal class GraphPath
    {
        private List<GraphNode> _nodes;
        private GraphPathStatistics _statistics;

        #region Properties

        public GraphNode Start
        {
            get;
            set;
        }
        public GraphNode Finish
        {
            get;
            set;
        }
        /// <summary>
        /// Set only when the path ends on a cycle. It holds the already visited node that Finish
        /// links back to.
        /// </summary>
        public GraphNode FinishLoopsTo
        {
            get;
            set;
        }
        public IEnumerable<GraphNode> Nodes
        {
            get { return _nodes; }
        }

        public GraphPathStatistics Statistics
        {
            get { return _statistics; }
        }

        #endregion

        #region Constructors

        public GraphPath()
        {
            _nodes = new List<GraphNode>();
            _statistics = new GraphPathStatistics();
        }

        /// <summary>
        /// Copies the node list but shares the GraphNode instances, so adding to the copy leaves
        /// src unchanged. The cached path string is not copied; the field initializer leaves it
        /// empty, so it is rebuilt on first use.
        /// </summary>
        public GraphPath(GraphPath src)
        {
            this.Start = src.Start;
            this.Finish = src.Finish;
            this.FinishLoopsTo = src.FinishLoopsTo;
            this._nodes = new List<GraphNode>(src.Nodes);
            this._statistics = new GraphPathStatistics(src.Statistics);
        }

        #endregion

        public void Add(GraphNode node)
        {
            // Any cached path string is stale once a node is added, so it is cleared here and
            // PathString rebuilds it on demand.
            if (_pathString != string.Empty)
            {
                _pathString = string.Empty;
            }

            _nodes.Add(node);
        }

        #region Path string

        private string _pathString = string.Empty;

        /// <summary>
        /// Concatinated node Ids.
        /// </summary>
        public string PathString()
        {
            // An empty cache means the string is not yet built. A path with no nodes returns the
            // empty string every time.
            if (!string.IsNullOrEmpty(_pathString))
            {
                return _pathString;
            }

            if (_nodes.Count() == 0)
            {
                return _pathString;
            }

            StringBuilder sb = new StringBuilder();

            {
                GraphNode node = _nodes[0];
                // A dash precedes every id and a final dash closes the string, so nodes 3, 7 and 9
                // give -3-7-9-. A substring match therefore always aligns to whole ids: -7-
                // matches, but id 1 can never match inside -12-.
                sb.AppendFormat("-{0}", node.Id);
            }
            for (int i = 1; i < _nodes.Count(); i++)
            {
                GraphNode node = _nodes[i];
                sb.AppendFormat("-{0}", node.Id);
            }
            sb.Append("-");

            _pathString = sb.ToString();
            return _pathString;
        }

        /// <summary>
        /// Checks whether other's node data sequence appears as a consecutive run in this path. The
        /// run is anchored at the first node whose data equals other's first node data, and data is
        /// compared with reference equality. Example: this path A,B,C,D with other B,C gives idx 1
        /// and matches; other B,D fails at the second step. A later occurrence of the first node is
        /// never tried.
        /// </summary>
        public bool Contains(GraphPath other)
        {
            if (other == null || other.Nodes.Count() == 0)
            {
                return false;
            }

            if (other.Nodes.Count() > this.Nodes.Count())
            {
                return false;
            }

            int idx = -1;
            GraphNode firstDstNode = other.Nodes.First();
            for (int i = 0; i < this.Nodes.Count(); i++)
            {
                if (this.Nodes.ElementAt(i).NodeData == firstDstNode.NodeData)
                {
                    idx = i;
                    break;
                }
            }
            if (idx == -1)
            {
                return false;
            }

            // Stops early when the run would extend past this path's end. For example, a path of 4
            // nodes with a match at idx 3 leaves room for only 1 node.
            int available = this.Nodes.Count() - idx;
            if (other.Nodes.Count() > available)
            {
                return false;
            }

            for (int i = 0; i < other.Nodes.Count(); i++)
            {
                GraphNode sourceNode = this.Nodes.ElementAt(i + idx);
                GraphNode dstNode = other.Nodes.ElementAt(i);

                if (sourceNode.NodeData != dstNode.NodeData)
                {
                    return false;
                }
            }

            return true;
        }


        #endregion

        /// <summary>
        /// Joins the nodes' own strings with dashes. For a cyclic path it appends the closing edge
        /// from Finish to FinishLoopsTo.
        /// </summary>
        public override string ToString()
        {
            if (_nodes.Count() == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            {
                GraphNode node = _nodes[0];
                sb.AppendFormat("{0}", node);
            }
            for (int i = 1; i < _nodes.Count(); i++)
            {
                GraphNode node = _nodes[i];
                sb.AppendFormat("-{0}", node);
            }

            if (FinishLoopsTo != null)
            {
                sb.AppendFormat(" : {0}-{1}", Finish, FinishLoopsTo);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// A collection of graph paths where one is a main and the others are sub paths.
    /// </summary>
    internal class GraphPathGroup
    {
        #region Properties

        /// <summary>
        /// The path that founded the group. GraphPathSelector scores later candidates against it,
        /// and against the sub paths, to decide where they belong.
        /// </summary>
        public GraphPath MainPath
        {
            get;
            private set;
        }

        public IEnumerable<GraphPath> SubPaths
        {
            get { return _subPaths; }
        }
        private List<GraphPath> _subPaths = new List<GraphPath>();

        #endregion

        #region Constructors

        public GraphPathGroup(GraphPath mainPath)
        {
            this.MainPath = mainPath;
        }

        #endregion

        #region Public Functions

        public void AddSubPaths(IEnumerable<GraphPath> paths)
        {
            _subPaths.AddRange(paths);
        }

        public void AddSubPath(GraphPath path)
        {
            _subPaths.Add(path);
        }

        #endregion
    }
}
