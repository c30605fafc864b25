/*
 * Data model for laying a graph out on a grid and drawing it on a WPF Canvas. GridCell places a
 * node at a row and column vertex, chains to neighbouring cells through Next and Previous, and
 * holds resizable arrays of incoming and outgoing GridCellLink entries. Each GridCellLink connects
 * two cells and records the GridPath channels it is routed through. GraphGrid owns the cell matrix
 * and a node-to-cell lookup. GridPath describes one vertical or horizontal channel of lanes.
 * PlotterSettings bundles all of these with the canvas and the caller's providers for plotting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GridVertex
    {
        #region Fields

        /// <summary>
        /// These are public mutable fields, so a cell's position can be moved in place, as
        /// ShiftRight does.
        /// </summary>
        public int Row;
        public int Column;

        #endregion

        #region Constructors

        public GridVertex(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("({0},{1})", Row, Column);
        }
    }

    internal class GridCell
    {
        private GridCellLink[] _inputLinkArray;
        private GridCellLink[] _outputLinkArray;

        public GridVertex Vertex
        {
            get; 
            private set; 
        }
        /// <summary>
        /// Next neighbour in the cell chain; ShiftRight and ToString follow it to the end of the
        /// chain.
        /// </summary>
        public GridCell Next
        {
            get;
            set;
        }
        public GridCell Previous
        {
            get;
            set;
        }
        public GraphNode Node
        {
            get;
            set;
        }
        public GridCellLink[] InputLinkArray
        {
            get { return _inputLinkArray; }
        }
        public int InputLinksOffset
        {
            get;
            set;
        }
        public GridCellLink[] OutputLinkArray
        {
            get { return _outputLinkArray; }
        }
        public int OutputLinksOffset
        {
            get;
            set;
        }

        public GridCell(int row, int column)
        {
            this.Vertex = new GridVertex(row, column);

            // Both arrays start empty rather than null, so callers can read Length before any
            // resize.
            _inputLinkArray = new GridCellLink[0];
            _outputLinkArray = new GridCellLink[0];
        }

        public void ResizeInputLinkArray(int newSize)
        {
            // Array.Resize keeps existing entries up to newSize and fills any new slots with null,
            // so callers must assign the added links themselves.
            Array.Resize(ref _inputLinkArray, newSize);
        }
        public void ResizeOutputLinkArray(int newSize)
        {
            Array.Resize(ref _outputLinkArray, newSize);
        }

        /// <summary>
        /// Moves this cell and every later cell in the Next chain right by shift columns. For
        /// example, shift 2 on cells at columns 1 and 3 puts them at columns 3 and 5. Only the
        /// vertex column changes, and the recursion depth equals the chain length. A zero or
        /// negative shift does nothing.
        /// </summary>
        public void ShiftRight(int shift)
        {
            if (shift <= 0)
            {
                return;
            }

            this.Vertex.Column += shift;
            if (Next != null)
            {
                Next.ShiftRight(shift);
            }
        }

        #region ToString

        /// <summary>
        /// Lists this cell's position followed by the positions of all later cells in the chain.
        /// </summary>
        public override string ToString()
        {
            string ret = string.Format("({0}, {1})", Vertex.Row, Vertex.Column);
            
            if (Next != null)
            {
                return ret + " " + Next.ToString();
            }
            else
            {
                return ret;
            }
        }

        #endregion
    }

    internal class GridCellLink
    {
        #region Properties

        public LinkOrientation Orientation
        {
            get;
            set;
        }
        public GridCell SourceCell
        {
            get;
            set;
        }
        public int SourceLinkOrder
        {
            get;
            set;
        }
        public GridCell DestinationCell
        {
            get;
            set;
        }
        public int DestinationLinkOrder
        {
            get;
            set;
        }
        public GraphNodeLink NodeLink
        {
            get;
            set;
        }

        /// <summary>
        /// Created empty by the constructor and never replaced, so callers add to this one list.
        /// </summary>
        public List<Tuple<GridPath, int>> RouteList
        {
            get;
            private set;
        }

        public int PlotHint
        {
            get;
            set;
        }

        #endregion

        public GridCellLink()
        {
            this.RouteList = new List<Tuple<GridPath, int>>();
        }

        #region ToString

        /// <summary>
        /// Expects both SourceCell and DestinationCell to be set, because it reads the node of
        /// each.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", SourceCell.Node, DestinationCell.Node);
        }

        #endregion
    }

    internal class GraphGrid
    {
        #region Fields

        private Dictionary<GraphNode, GridCell> _nodeToCellMap;

        #endregion

        #region Properties

        public GridCell[,] Cells
        {
            get;
            private set;
        }
        public int MaxRows
        {
            get;
            private set;
        }
        public int MaxColums
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public GraphGrid(int maxRows, int maxColumns, GridCell[,] cells, Dictionary<GraphNode, GridCell> nodeToCellMap)
        {
            this.MaxRows = maxRows;
            this.MaxColums = maxColumns;
            this.Cells = cells;

            this._nodeToCellMap = nodeToCellMap;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns null for a null node, for a grid built without a map, or for a node that was not
        /// placed in the grid.
        /// </summary>
        public GridCell Find(GraphNode node)
        {
            if (node == null || _nodeToCellMap == null)
            {
                return null;
            }

            GridCell ret = null;
            _nodeToCellMap.TryGetValue(node, out ret);

            return ret;
        }

        #endregion
    }

    internal class GridPath
    {
        #region Properties

        public int Index
        {
            get;
            private set;
        }
        public GridPathDirection Direction
        {
            get;
            private set;
        }
        public LaneAvailablity[] Lanes
        {
            get;
            private set;
        }

        public int SizeInPixels
        {
            get;
            set;
        }
        public int TopLeftInPixels
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Lanes gets size entries, each starting at the default value of LaneAvailablity.
        /// </summary>
        public GridPath(int index, GridPathDirection direction, int size)
        {
            this.Index = index;
            this.Direction = direction;
            this.Lanes = new LaneAvailablity[size];
        }
    }

    /// <summary>
    /// Settings for one plotting pass. Every property is a plain settable value with no checks, so
    /// any of them may be null until assigned.
    /// </summary>
    internal class PlotterSettings
    {
        public GraphGrid Grid
        {
            get;
            set;
        }

        public IEnumerable<GridCellLink> GridLinks
        {
            get;
            set;
        }

        public GridPath[] VerticalPaths
        {
            get;
            set;
        }
        public GridPath[] HorizontalPaths
        {
            get;
            set;
        }

        public Canvas PlotSufrace
        {
            get;
            set;
        }

        public IVisualizerInlineNodeFilter InlineNode
        {
            get;
            set;
        }

        public IVisualizerSecondaryLinkFilter SecondaryLinkFilter
        {
            get;
            set;
        }

        public IVisualizerSymbolProvider SymbolProvider
        {
            get;
            set;
        }

        public IVisualizerLinkBindingProvider LinkBindingProvider
        {
            get;
            set;
        }
    }
}
