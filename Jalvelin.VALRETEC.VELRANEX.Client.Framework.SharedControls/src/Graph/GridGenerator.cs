using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    /// <summary>
    /// This algorithm is responsible for creating a GraphGrid from the anchor points and the sub paths.
    /// </summary>
    class GridGenerator
    {
        Dictionary<GraphNode, GridCell> _nodeToCellMap;
        List<GridCell> _gridRows;

        public GraphGrid GeneratedGraphGrid { get; private set; }

        public void Execute(IEnumerable<GraphPathGroup> pathGroups)
        {
            // The previous result is cleared first, so if any step below throws, the property
            // stays null.
            GeneratedGraphGrid = null;
            _nodeToCellMap = new Dictionary<GraphNode, GridCell>();
            _gridRows      = new List<GridCell>();

            // Plot the main paths first
            foreach (GraphPathGroup pg in pathGroups)
            {
                Add(pg.MainPath);
            }

            // Plot the sub paths next. These are added below their main paths.
            foreach (GraphPathGroup pg in pathGroups)
            {
                GraphNode node = pg.MainPath.Nodes.First();
                // The first node of a main path always gets its cell in the first pass, so this
                // lookup finds it unless two groups share a main path start.
                GridCell  cell = _nodeToCellMap[node];

                // These subpaths are sorted by their repeat counts.
                // This sets the order of the grid rows.
                IEnumerable<GraphPath> subPaths = GroupSubPaths(pg);
                // A group with no sub paths adds no rows and leaves the rows below untouched.
                if(subPaths.Count()==0)
                    continue;

                List<GridCell> subPathsGridCell = new List<GridCell>(subPaths.Count());

                foreach (var path in subPaths)
                {
                    var temp = Add(path);
                    if (temp!= null)
                        subPathsGridCell.Add(temp);
                }
                if (subPathsGridCell.Count != 0)
                {
                    // Rows below the main path are pushed down by one per new sub path row, to
                    // open a gap directly under it.
                    ShiftDown(_gridRows, cell.Vertex.Row + 1, subPathsGridCell.Count);
                }

                // Sub path rows are numbered in the order GroupSubPaths returned, starting just
                // under the main path. Example: main path on row 2 with three sub path rows gives
                // rows 3, 4 and 5.
                int rowStart = cell.Vertex.Row + 1;
                foreach (GridCell c in subPathsGridCell)
                {
                    GridCell next = c;
                    while (next != null)
                    {
                        next.Vertex.Row = rowStart;
                        next = next.Next;
                    }
                    rowStart++;
                }
            }

            GeneratedGraphGrid = CreateOutput();
        }

        /// <summary>
        /// Adds the path to the grid cell grid
        /// </summary>
        /// <param name="path"></param>
        /// <returns>First cell of the row if created, else null.</returns>
        private GridCell Add(GraphPath path)
        {
            List<Tuple<bool, GridCell>> pathCellList = new List<Tuple<bool, GridCell>>();

            // Rows are numbered from 1, so a new path is first placed one row past the last row
            // added.
            int row       = _gridRows.Count() + 1;
            int column    = 1;  // left to right facing display, Column starts from index = 1.
            int precColIndex = column;

            // Go layer by layer (column by column)
            foreach (GraphNode node in path.Nodes)
            {
                GridCell cell = null;
                // the cell is already added
                if (_nodeToCellMap.TryGetValue(node, out cell))
                {
                    pathCellList.Add(new Tuple<bool, GridCell>(false, cell));
                    // A shared node keeps its cell. The next new cell goes right of it, and never
                    // left of or on the previous new cell's column.
                    column = cell.Vertex.Column + 1;
                    if (column <= precColIndex)
                        column = precColIndex + 1;
                }
                else
                {
                    GridCell newCell = new GridCell(row, column);
                    newCell.Node = node;
                    pathCellList.Add(new Tuple<bool, GridCell>(true, newCell));
                    precColIndex = column;
                    column++;
                }
            }

            IEnumerable<Tuple<bool, GridCell>> newCells = pathCellList.Where(x => x.Item1);
            // A path made only of already placed nodes creates no row, and null tells the caller
            // so.
            if (newCells.Count() == 0)
                return null;

            // This checks if a new cell is followed by a cell of another row. If so, alignes them by pushing right.
            for(int i=0;i<pathCellList.Count();i++)
            {
                var prev = (i>0) ? pathCellList.ElementAt(i-1) : null;
                var cur  = pathCellList.ElementAt(i);
                var next = (i < pathCellList.Count() - 1) ? pathCellList.ElementAt(i + 1) : null;

                if(!cur.Item1)
                {
                    // This is false, the cell was in use by previous path
                    prev = cur;
                    continue;
                }
                GridCell curCell = cur.Item2;
                GridCell nextCell = (next == null) ? null: next.Item2;
                // A new cell followed by a cell on another row is pushed right so that cell sits
                // at least one column past it. Example: new cell at column 4 followed by one at
                // column 2 shifts that cell by 3, to column 5.
                if(curCell != null && nextCell !=null && curCell.Vertex.Row!=nextCell.Vertex.Row)
                {
                    // If the previous cell is already right of the next one, the next cell is left
                    // as it is.
                    if(prev!=null && prev.Item2.Vertex.Column> next.Item2.Vertex.Column)
                    {
                        prev = cur;
                        continue;
                    }
                    if (nextCell.Vertex.Column <= curCell.Vertex.Column)
                        nextCell.ShiftRight(curCell.Vertex.Column - nextCell.Vertex.Column + 1);
                }

                prev = cur;
            }

            GridCell precCell = null;
            foreach (var c in newCells)
            {
                GridCell newCell = c.Item2;
                if (precCell != null)
                {
                    precCell.Next = newCell;
                    newCell.Previous = precCell;
                }
                precCell = newCell;
                // Map insertion happens after the Next/Previous links are set. Add throws if the
                // same node appears twice in one path.
                _nodeToCellMap.Add(newCell.Node, newCell);
            }

            // The row is stored by its first new cell, and the other new cells of the row are
            // reached through Next.
            GridCell lastNewCell = newCells.First().Item2;
            _gridRows.Add(lastNewCell);
            return lastNewCell;
        }

        private GraphGrid CreateOutput()
        {
            if (_nodeToCellMap.Count() == 0)
            {
                // An empty layout gives zero sizes and null arrays rather than a 1 by 1 grid.
                return new GraphGrid(0, 0, null, null);
            }

            // Arrays are indexed directly by row and column, and both start at 1, so each size is
            // one more than the highest index.
            int noOfColumns = _nodeToCellMap.Values.OrderByDescending(x => x.Vertex.Column).First().Vertex.Column + 1;
            int noOfRows    = _gridRows.Count() + 1;

            GridCell[,] gridCells = new GridCell[noOfColumns, noOfRows];
            foreach (GridCell cell in _nodeToCellMap.Values)
            {
                gridCells[cell.Vertex.Column, cell.Vertex.Row] = cell;
            }

            return new GraphGrid(noOfRows, noOfColumns, gridCells, this._nodeToCellMap);
        }


        static IEnumerable<GraphPath> GroupSubPaths(GraphPathGroup pg)
        {
            // Determine how to order sub paths.
            List<GraphPath> result = new List<GraphPath>();

            //Add the sub paths that have the  same path and repeat the entire main path first.
            var subPath = pg.SubPaths.Where(x => (pg.MainPath.Nodes.First() == x.Nodes.First()) &&
                (pg.MainPath.Nodes.Last() == x.Nodes.Last()) ).OrderBy(x => x.Statistics.RepeatCountWithGroupMainPath).ThenBy(x => x.Statistics.TotalRepeatCount);
            result.AddRange(subPath);

            // Lets group them by first node which represents a second level start node that is shared by at least one main path.
            foreach (IGrouping<GraphNode, GraphPath> g in pg.SubPaths.Where(x => pg.MainPath.Nodes.First() != x.Nodes.First())
                .GroupBy(x => x.Nodes.First()))
            {
                // Add the second level sub paths that goes along the branch.
                IOrderedEnumerable<GraphPath> paths = g.OrderBy(x => x.Statistics.RepeatCountWithGroupMainPath).ThenBy(x => x.Statistics.TotalRepeatCount);
                result.AddRange(paths);
            }

            // Add the paths that start with the main path but end elsewhere last.
            var toBranchPath = pg.SubPaths.Where(x => (pg.MainPath.Nodes.First() == x.Nodes.First()) &&
                                            !(pg.MainPath.Nodes.Last() == x.Nodes.Last())).OrderBy(x => x.Statistics.RepeatCountWithGroupMainPath).ThenBy(x => x.Statistics.TotalRepeatCount);
            result.AddRange(toBranchPath);

            return result;
        }

        /// <summary>
        /// Starting on the row, shifts all cells down.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="startingRow"></param>
        /// <param name="delta"></param>
        private static void ShiftDown(IEnumerable<GridCell> rows, int startingRow, int delta)
        {           
            // Only row heads are visited, and each chain is walked so that the whole row moves.
            foreach (GridCell c in rows.Where(x => x.Vertex.Row >= startingRow))
            {
                GridCell i = c;
                while (i != null)
                {
                    i.Vertex.Row += delta;
                    i = i.Next;
                }
            }
        }
    }
}
