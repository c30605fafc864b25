/*
 * Reduces the generator's raw paths to groups in two steps. It first drops any path that is a
 * consecutive id run inside a longer path already kept. It then clusters the survivors by how many
 * nodes they share with the groups built so far. Execute stores the groups. A path founds a new
 * group only when it shares no node with any existing main path or sub path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GraphPathSelector
    {
        #region Properties

        public List<GraphPathGroup> SelectedGraphPaths
        {
            get;
            private set;
        }

        #endregion

        public void Execute(List<GraphPath> paths)
        {
            this.SelectedGraphPaths = null;
            this.SelectedGraphPaths = SelectPaths(paths);
        }

        private static List<GraphPathGroup> SelectPaths(List<GraphPath> paths)
        {
            var filtered = FilterPartialPaths(paths);
            return GroupPaths(filtered);
        }

        private static List<GraphPath> FilterPartialPaths(IEnumerable<GraphPath> paths)
        {
            List<GraphPath> filtered = new List<GraphPath>();

            // Sorting longest first means any enclosing path is already kept when its sub-run
            // arrives, and the stable sort keeps the generator's order among equal lengths.
            // Example: a kept -1-2-3- drops -2-3-, and a second identical path is dropped as well.
            foreach (var path in paths.OrderByDescending(x => x.Nodes.Count()))
            {
                GraphPath enclosing = filtered.FirstOrDefault(x => x.PathString().Contains(path.PathString()));
                if (enclosing == null)
                {
                    filtered.Add(path);
                }
            }

            return filtered;
        }

        private static List<GraphPathGroup> GroupPaths(IEnumerable<GraphPath> paths)
        {
            // Scores one candidate against every group. The group whose main path holds the most
            // of the candidate's nodes, strictly more than any earlier group, becomes the parent,
            // so ties go to the earlier group. Nodes are matched by GraphNode instance.
            Func<List<GraphPathGroup>, GraphPath, RepeatingPathNodesStatistics> countRepeatingNodes =
                (List<GraphPathGroup> pgList, GraphPath testPath) =>
                {
                    RepeatingPathNodesStatistics stat = new RepeatingPathNodesStatistics(testPath);

                    // first for the main nodes
                    foreach (var pg in pgList)
                    {
                        int equalCountWithMain = 0;
                        foreach (var node in stat.TestPath.Nodes)
                        {
                            if (pg.MainPath.Nodes.Contains(node))
                            {
                                equalCountWithMain++;
                            }
                        }
                        if (equalCountWithMain > stat.RepeatCountWithGroupMainPath)
                        {
                            stat.ParentGroup = pg;
                            stat.RepeatCountWithGroupMainPath = equalCountWithMain;
                        }
                        stat.TotalRepeatCount += equalCountWithMain;

                        // now all subs
                        foreach (var subPath in pg.SubPaths)
                        {
                            int equalCountWithSub = 0;
                            foreach (var node in stat.TestPath.Nodes)
                            {
                                if (subPath.Nodes.Contains(node))
                                {
                                    equalCountWithSub++;
                                }
                            }
                            // A sub path that shares more nodes than the best main-path count so
                            // far switches the parent to this group and resets that count to zero.
                            if (equalCountWithSub > stat.RepeatCountWithGroupMainPath)
                            {
                                if (stat.ParentGroup != pg)
                                {
                                    stat.ParentGroup = pg;
                                    stat.RepeatCountWithGroupMainPath = 0;
                                }
                            }
                            stat.TotalRepeatCount += equalCountWithSub;
                        }
                    }

                    return stat;
                };

            List<GraphPathGroup> groups = new List<GraphPathGroup>();
            foreach (var path in paths)
            {
                var stat = countRepeatingNodes(groups, path);
                // The path shares no node with any main path or sub path, so it founds a new
                // group; the first path processed always does this.
                if (stat.ParentGroup == null)
                {
                    // new group
                    GraphPathGroup group = new GraphPathGroup(path);
                    groups.Add(group);
                }
                else
                {
                    // sub path
                    GraphPathGroup group = stat.ParentGroup;
                    // Only sub paths get their statistics written here. Main paths keep the zero
                    // counts set at construction.
                    path.Statistics.RepeatCountWithGroupMainPath = stat.RepeatCountWithGroupMainPath;
                    path.Statistics.TotalRepeatCount = stat.TotalRepeatCount;

                    group.AddSubPath(path);
                }
            }

            return groups;
        }

        /// <summary>
        /// Working record for one candidate path while it is scored against the existing groups.
        /// </summary>
        private class RepeatingPathNodesStatistics
        {
            #region Properties

            public GraphPath TestPath
            {
                get;
                private set;
            }
            public GraphPathGroup ParentGroup
            {
                get;
                set;
            }
            public int RepeatCountWithGroupMainPath
            {
                get;
                set;
            }
            public int TotalRepeatCount
            {
                get;
                set;
            }

            #endregion

            public RepeatingPathNodesStatistics(GraphPath path)
            {
                this.TestPath = path;
            }
        }
    }
}
