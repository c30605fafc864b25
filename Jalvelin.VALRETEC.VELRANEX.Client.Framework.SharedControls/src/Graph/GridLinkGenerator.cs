using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    /// <summary>
    /// This generator will take a GraphGrid and create a list of GridCellLinks that describe how each GraphNodeLink is routed from 
    /// one GridCell to another. The CellLinks will organize the order of the connecting links that arrive or leave in the same side 
    /// of a GridCell. This will orient additional GridCellLinks and reserve lanes on each GridPath that each GridCellLink routes through. 
    /// 
    /// To start, the GridCellLinks will be generated and connected to the source and destination GridCells with appropriate link order 
    /// values and link orientations relative to their link source and link destiniation. 
    /// 
    /// As the links pass from one cell to another, the final grid composition will either have vertical spacing or horizontal spacing. 
    /// Each vertical spacing between a column of grid cells will have a GridPath that is composed of a count of lanes that can be
    /// assigned to route the connecting links that pass in each vertical spacing. Each GridCellLink added to the GridPath.RouteList 
    /// will include a Tuple that identifies the GridPath and the lane number that is reserve for the GridCellLink to travel. 
    /// 
    /// The GridLinkGenerator will assign lane reservations for each GridCellLink based on the source and destination GridCell.
    /// The GridCellLinks will validate what vertical levels it passes through from source GridCell to destination GridCell. The
    /// GridLinkGenerator will determine the link's general direction as up, down, or same level in reference to the location of its
    /// source GridCell and location of its destination GridCell.   
    /// 
    /// GridCellLinks that route to a cell above will use the GridPath above to reserve a lane. 
    /// GridCellLinks that route to a cell below will use the GridPath below to reserve a lane. 
    /// GridCellLinks that route on the same level will use the GridPath two levels below to reserve a lane. (if row count = 0)
    /// GridCellLinks that route on the same level will use the GridPath below to reserve a lane. (if row count > 0)
    /// 
    /// With each GridCellLink that assigns a lane, the GridPath.Lanes[lane] property is set to an Occupied Enum value. This allows
    /// the GridLinkGenerator to scan the Lanes of each GridPath and reserve an open lane for a GridCellLink to assign. 
    /// 
    /// The GridLinkGenerator end of cell (destination cell) GridCellLinkd will query for a lowest index lane that is Unoccupied and assign it.
    /// The GridLinkGenerator pass-thru by cell (source cell) GridCellLinks will query for highest index lane that is Unoccupied and assign it.
    /// 
    /// Each GridPath has a LaneSize.LanesArray with count = LaneSize.MaximumLanes that initializes to false. The count 
    /// of Unoccupied Lanes in the GridPath will determine how large the GridPath will be. 
    /// 
    /// If a GridCellLink is a LoopConnect - Loop links occur when a source GridCell is in the same row and adjacent column to a destination GridCell.
    /// 
    /// The LoopConnect handling code will determine the side of the GridCellLink.SourceCell that will attach to and route to the 
    /// right side of the GridCellLink.SourceCell. The LoopLink will then reserve the HorizontalPath that is above the 
    /// LoopConnect's SourceCell. The LoopConnect will reserve the last lane of the HorizontalPath using the lane assignment 
    /// algorithm based on the top best or bottom best preference selected. Once the last lane is occupied by a LoopConnect,
    /// normal LinkConnect links will use lanes starting with lane #1. 
    /// 
    /// When the lane assigned for LoopConnect is reserved on the HorizontalPath that is above it, the next lane 
    /// reservation request to that HorizontalPath from a passing through HorizontalLink route will request the next lower lane 
    /// above the LoopConnect lane reservation if it is available.
    /// 
    /// If the LoopConnect is an illegal loop connect for source being in the same row and adjacent column destination, it is 
    /// assumed to be a visualizer error. 
    /// 
    /// If a GridCellLink is an UpConnect - Up Links will occur when source GridCell is in a lower row and left 
    /// column destination GridCell is in a higher row. 
    /// 
    /// Each GridCellLink will be assigned to route through either the nearest horizontal or vertical paths that will direct the 
    /// GridCellLink from its source cell to its destination cell. 
    /// 
    /// both GridCellLinks will always assigned a horizontal path reserved lane to route through the upper horizontal path on 
    /// its source cell. 
    /// a UpConnect determination by the GridVertex.NodeLinkGenerator determines how the GridCellLink should route from 
    /// its source cell (cell in FromNode position of GraphNodeLink) to destination cell (cell in the ToNode position of 
    /// GraphNodeLink)
    /// 
    /// If a GridCellLink is a sideways move to route around an inline link around a cell that has inline links on both sides of 
    /// the source cell to destination cell, the UpConnect will route to the only lane available of the lower horizontal path of 
    /// the source cell and route the highest Accumulate Order GridCellLink passed through GraphGrid.Find. The MultiConnect 
    /// determination by the GridVertex.NodeLinkGenerator determines how the GridCellLink should route around the inline link 
    /// between its source cell and destination cell.
    /// </summary>
    internal class GridLinkGenerator
    {
        #region Properties
        /// <summary>
        /// GridPath instances that describe the vertical regions available to route to and from the GridCell 
        /// columns.
        /// </summary>
        public GridPath[] VerticalPaths { get; private set; }

        /// <summary>
        /// GridPath instances that describe the horizontal regions available to route to and from the GridCell 
        /// columns.
        /// </summary>
        public GridPath[] HorizontalPaths { get; private set; }

        /// <summary>
        /// A List of GridCellLinks that was generated when the Execute method completed.
        /// </summary>
        public List<GridCellLink> GridLinks { get; private set; }

        #endregion

        #region Construction and Initialization
        /// <summary>
        /// Create a new instance of this GridLinkGenerator. 
        /// </summary>
        public GridLinkGenerator()
        {
        }

        /// <summary>
        /// This will execute the link generator on the GraphGrid instance provided. Once execution completes, 
        /// the grid.Cells will have their output and input links assigned. The HorizontalPaths and VerticalPaths
        /// properties will also be populated with routing paths for the sizing of cells and layout. 
        /// </summary>
        /// <param name="grid">The grid model to generate links for. This model is loaded after a GraphGrid.Load
        /// execution process.</param>
        /// <param name="nodeLinks">The node links to organize in the provided GraphGrid.</param>
        /// <param name="inlineNodeFilter">An optional inline discovery filter so inline links do not configure in the grid.Cells.OutputLinkArray member.</param>
        public void Execute(GraphGrid grid, IEnumerable<GraphNodeLink> nodeLinks, IVisualizerInlineNodeFilter inlineNodeFilter, IVisualizerSecondaryLinkFilter secondaryLinkFilter)
        {
            // Create the GridCell links connecting GridCellVertices using the GraphGrid infrastructure.
            this.GridLinks = CreateGridLinks(grid, nodeLinks, inlineNodeFilter, secondaryLinkFilter);

            // Retrieve the tallest count of located cells. Make the vertical paths that described between each column
            //  and make the horizontal paths that described between each row. 
            VerticalPaths = new GridPath[grid.MaxColums];
            // Arrays are indexed by column and row, so there is one vertical path per column (the
            // gap to its right) and one horizontal path per row (the gap below it).
            HorizontalPaths = new GridPath[grid.MaxRows];

            // Set the link ordering and cell offsets in rows for each cell based on link orientations and ordering assigned
            //  during link generation.
            for (var column = 1; column < grid.MaxColums; column++)
            {
                for (var row = 1; row < grid.MaxRows; row++)
                {
                    // Offsets must be set before the vertical lane counts below, because
                    // CountOutputLinksVerticalLaneUse and CountInputLinksVerticalLaneUse compare
                    // link order plus offset on each side.
                    GridCell cell = grid.Cells[column, row];
                    if (cell != null)
                    {
                        OffsetCellLinkOrders(cell);
                    }
                }
            }

            // Prepare vertical spacing count.
            for (var column = 0; column < grid.MaxColums; column++)
            {
                var maxCount = 0;

                for (var row = 0; row < grid.MaxRows; row++)
                {
                    GridCell leftCell = grid.Cells[column, row];
                    // The last column has no right neighbour, so its vertical path counts only the
                    // outputs of its own cells.
                    GridCell rightCell = ((column < grid.MaxColums - 1) ? grid.Cells[column + 1, row] : null);

                    // A vertical path is sized by the outputs of the cells to its left plus the
                    // inputs of the cells to its right, summed over every row.
                    maxCount += CountOutputLinksVerticalLaneUse(leftCell);
                    maxCount += CountInputLinksVerticalLaneUse(rightCell);
                }

                // A path never has fewer than MinimumLanes lanes, even when no link routes through
                // it.
                if (maxCount < Defaults.PathSize.MinimumLanes)
                {
                    maxCount = Defaults.PathSize.MinimumLanes;
                }

                VerticalPaths[column] = new GridPath(column, GridPathDirection.Vertical, maxCount);
            }

            // Prepare horizontal lane counts. 
            for (var row = 0; row < grid.MaxRows; row++)
            {
                var maxCount = 0;
                for (var column = 1; column < grid.MaxColums; column++)
                {
                    GridCell aboveCell = grid.Cells[column, row];
                    // The last row has no row below, so its horizontal path only counts the cells
                    // above it.
                    GridCell belowCell = ((row < grid.MaxRows - 1) ? grid.Cells[column, row + 1] : null);

                    maxCount += CountLinksHorizontalLaneUse(aboveCell, belowCell);
                }

                var numberOfSelfLoopLinks = 0;
                // Self loops are counted per cell and the maximum is kept, unlike the other links
                // above, which are summed over every column of the row.
                for (var column = 1; column < grid.MaxColums; column++)
                {
                    GridCell cell = grid.Cells[column, row];
                    var thisCellSelfLoopLinksCount = CountSelfLoopLinksHorizontalLaneUse(cell);

                    if (thisCellSelfLoopLinksCount > numberOfSelfLoopLinks)
                    {
                        numberOfSelfLoopLinks = thisCellSelfLoopLinksCount;
                    }
                }

                // Only the largest self loop count in the row is added, not the total, so cells in
                // one row with 1, 3 and 2 self loops add 3 lanes to this path.
                maxCount += numberOfSelfLoopLinks;

                if (maxCount < Defaults.PathSize.MinimumLanes)
                {
                    maxCount = Defaults.PathSize.MinimumLanes;
                }
                // The self loop count is added here a second time on top of the sum at 185, so a
                // row whose busiest cell has 2 self loops and 3 other routed links gets 3 + 2 + 2
                // = 7 lanes (or MinimumLanes + 2 when the sum is below the minimum).
                HorizontalPaths[row] = new GridPath(row, GridPathDirection.Horizontal, maxCount + numberOfSelfLoopLinks);
            }

            // Before we start assigning horizontal or vertical paths, some cell loop connect links need horizontal or verticals spots set aside
            // for their loop links. A LoopConnect is a terminating connect for cell link as it comes from its last cell. A SelfLoop is the 
            // same conditions with the exception the LinkNode's source and destination are the same GridCell.
            // 
            // Similar to the GridLinkGenerator.End member for handling connecting links that will route to their end cell and via an unused 
            // lane in a lane reservation path. These links do not need to occupy to the end of the cell zone, they will not conflict with
            // LinkHorizontalPath jumping loops because the jumps go before or after these link connections. 

            // Assign the cells output vertical loop lane reservations.
            for (var column = 1; column < grid.MaxColums; column++)
            {
                for (var row = 1; row < grid.MaxRows; row++)
                {
                    AssignLoopOutputVerticalLanes(grid.Cells[column, row], VerticalPaths[column]);
                }
            }

            // Assign the cells input vertical loop lane reservations.
            for (var column = 1; column < grid.MaxColums; column++)
            {
                for (var row = 1; row < grid.MaxRows; row++)
                {
                    // Inputs use the vertical path to the left of the cell (column - 1), while
                    // outputs above use the path at the cell's own column, the gap to its right.
                    AssignLoopInputVerticalLanes(grid.Cells[column, row], VerticalPaths[column - 1]);
                }
            }

            // After we assign any input reverse links down, we should assign then any reverse links up.
            for (var row = 1; row < grid.MaxRows; row++)
            {
                for (var column = 1; column < grid.MaxColums; column++)
                {
                    // Reverse up outputs reserve in the horizontal path of the row above (row -
                    // 1); the row loop starts at 1 so row - 1 is never negative.
                    AssignReverseUpConnectHorizontalLanes(grid.Cells[column, row], HorizontalPaths[row - 1]);
                }
            }

            // Assign any loop links first to reserve the last lane.
            for (var row = 1; row < grid.MaxRows; row++)
            {
                for (var column = 1; column < grid.MaxColums; column++)
                {
                    // Self loops here mark low indexes directly, so this must precede the
                    // GetAvailableLane calls in AssignReverseDownConnectHorizontalLanes and
                    // AssignHorizontalLanes on the same row path.
                    AssignLoopHorizontalLanes(grid.Cells[column, row], HorizontalPaths[row]);
                }
            }

            // Assign any input reverse links down, we should assign then any reverse links down.
            for (var row = 1; row < grid.MaxRows; row++)
            {
                for (var column = 1; column < grid.MaxColums; column++)
                {
                    AssignReverseDownConnectHorizontalLanes(grid.Cells[column, row], HorizontalPaths[row]);
                }
            }

            // Assign the up connect links first. 
            for (var column = 1; column < grid.MaxColums; column++)
            {
                for (var row = 1; row < grid.MaxRows; row++)
                {
                    GridCell leftCell = grid.Cells[column, row];
                    GridCell rightCell = ((column < grid.MaxColums - 1) ? grid.Cells[column + 1, row] : null);

                    // Up and jump links take the lowest free lanes (TopLeft) and down links the
                    // highest (BottomRight), so up traffic and down traffic in one vertical path
                    // grow from opposite ends.
                    AssignUpConnectVerticalLanes(leftCell, rightCell, VerticalPaths[column]);
                }
            }

            // Assign the down connect links first.
            for (var column = 1; column < grid.MaxColums; column++)
            {
                for (var row = 1; row < grid.MaxRows; row++)
                {
                    GridCell leftCell = grid.Cells[column, row];
                    GridCell rightCell = ((column < grid.MaxColums - 1) ? grid.Cells[column + 1, row] : null);

                    AssignDownConnectVerticalLanes(leftCell, rightCell, VerticalPaths[column]);
                }
            }

            // Now that the vertical paths have been reserved, the horizontal links that reach their end will 
            // route through an open lane that can be easily routed to their end in their vertical path. 

            // Assign the links in horizontal paths for the grid. 
            for (var row = 0; row < grid.MaxRows; row++)
            {
                for (var column = 1; column < grid.MaxColums; column++)
                {
                    GridCell cell = grid.Cells[column, row];
                    GridCell horizontalPathBelowCell = ((row < grid.MaxRows - 1) ? grid.Cells[column, row + 1] : null);

                    AssignHorizontalLanes(cell, horizontalPathBelowCell, HorizontalPaths[row]);
                }
            }

            // For any end aligned connections that both a down link and up output link, those links should be spaced at order. 
            for (var row = 1; row < grid.MaxRows; row++)
            {
                for (var column = 1; column < grid.MaxColums; column++)
                {
                    GridCell cell = grid.Cells[column, row];
                    GridCell rightCell = (column < grid.MaxColums - 1) ? grid.Cells[column + 1, row] : null;
                    // This runs last because it compares the final link orders plus offsets set by
                    // OffsetCellLinkOrders with the lanes already assigned; it only sets PlotHint
                    // and reserves no lanes.
                    SpaceOverlappingUpDownLink(cell, rightCell);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create GridCellLinks from GraphNodeLinks and validates the model is set up based on the GraphGrid.Cells assignemnts and GraphNodeLink values. 
        /// The outputs of the routine will include the GridCell linkage of each GridCellLink. Using the GridCell input and output arrays on each GridCell. The
        /// link order and connecting orientations will also be assigned and validated during this phase of the connection generation.
        /// </summary>
        /// <param name="grid">The GraphGrid.Cells that will be used to find links and cell instances.</param>
        /// <param name="nodeLinks">The GraphNodeLinks that will be used to describe the source and destination GridCells for each GridCellLink.</param>
        /// <returns>A list of the GridCellLinks created by the the routine.</returns>
        private static List<GridCellLink> CreateGridLinks(
            GraphGrid grid, IEnumerable<GraphNodeLink> nodeLinks, IVisualizerInlineNodeFilter inlineNodeFilter, IVisualizerSecondaryLinkFilter secondaryLinkFilter)
        {
            // Use a lambda to determine the orientation of the GridCellLink, each cell is either in the same row, above its destination cell
            // or below its destination cell.
            Func<GridCell, GridCell, LinkOrientation> identifyConnectorOrientation =
                (xSrcCell, xDstCell) =>
                    {
                        // None is only returned if no branch matches; every pair of distinct cells
                        // falls into one of the branches below.
                        LinkOrientation orientation = LinkOrientation.None;

                        // Here, it is possible to connect a link both output and input to the same cell. 
                        //  this link this type of connection in situations that indicate possible versioning
                        //  of the data in the operation the link is engaged in. 
                        if (xSrcCell == xDstCell)
                        {
                            orientation = LinkOrientation.SelfLoopConnect;
                        }
                        else if (xSrcCell.Vertex.Row == xDstCell.Vertex.Row)
                        {
                            // Rows grow downward and columns rightward: same row and destination
                            // one column to the right is a straight link, e.g. source (row 2, col
                            // 3) to (row 2, col 4).
                            if (xDstCell.Vertex.Column - xSrcCell.Vertex.Column == 1)
                            {
                                orientation = LinkOrientation.StarighConnect;
                            }
                            else if (xDstCell.Vertex.Column - xSrcCell.Vertex.Column > 1)
                            {
                                // When the source cell is immediately above or next to the destiniation cell, they are in the same row. 
                                // If the source cell is the Next cell of the destination cell, there is no need to need hop-scotch to the
                                // destination cell becuase it is insde the destination cell.
                                if (xSrcCell.Next == xDstCell)
                                {
                                    orientation = LinkOrientation.StarighConnect;
                                }
                                else
                                {
                                    orientation = LinkOrientation.JumpConnect;
                                }
                            }
                            else if (xDstCell.Vertex.Column - xSrcCell.Vertex.Column < 1)
                            {
                                orientation = LinkOrientation.LoopConnect;
                            }
                        }
                        else if (xSrcCell.Vertex.Row > xDstCell.Vertex.Row)
                        {
                            if (xDstCell.Vertex.Column > xSrcCell.Vertex.Column)
                            {
                                orientation = LinkOrientation.UpConnect;
                            }
                            else
                            {
                                orientation = LinkOrientation.ReverseUpConnect;
                            }
                        }
                        else
                        {
                            if (xDstCell.Vertex.Column > xSrcCell.Vertex.Column)
                            {
                                orientation = LinkOrientation.DownConnect;
                            }
                            else
                            {
                                orientation = LinkOrientation.ReverseDownConnect;
                            }
                        }

                        return orientation;
                    };

            // Create a dictionary that can reference a GridCellLink based on the GraphNodeLink that defined the connecting GridCellLink.
            Dictionary<GraphNodeLink, GridCellLink> linksDictionary = new Dictionary<GraphNodeLink, GridCellLink>();

            // The graph visualizer can have inline filter for node links to not repeat the same inline content over and over again. In any link
            // that either does not pass the inline filter test both above and below the link, we can go ahead and handle the link connections and
            // link orientation determinations. 
            IEnumerable<GraphNodeLink> preFilteredNodeLinks = (inlineNodeFilter == null) ? nodeLinks : nodeLinks.Where(x => (!inlineNodeFilter.Test(x.Source.Node.NodeData) || !inlineNodeFilter.Test(x.Destination.Node.NodeData)));

            // Iterate forward through the links that have their source node cell group in the same source cell.
            foreach (IGrouping<GraphNode, GraphNodeLink> linkGroup in preFilteredNodeLinks.GroupBy(x => x.Source.Node))
            {
                // Does the grouping have any links.
                if (linkGroup.Count() == 0)
                {
                    continue;
                }

                // Pick the top link from the grouping. If the link arrow relative to the jump filter.
                GraphNodeLink diagramServicesAsSourceLink = linkGroup.First();
                // The filter is tested on the group's first link, but all links in the group share
                // the same source node, so this skips every output of an inline source.
                if (inlineNodeFilter != null && inlineNodeFilter.Test(diagramServicesAsSourceLink.Source.Node.NodeData))
                {
                    continue;
                }

                // Find the grid cell for the source node of the link using the graph's cell arrangement collection.
                GridCell sourceGridCell = grid.Find(diagramServicesAsSourceLink.Source.Node);

                // We expect outputs to be handled by the source cell, between links that have their source cells assigned
                // to the cell the order will increment in iterating. Thus the iteration of the node links will determine 
                // the current link order in the source cell's node link collections.
                sourceGridCell.ResizeOutputLinkArray(linkGroup.Count());

                // Initiate a link count for the links in the group that qualify
                var linkNumber = 0;

                // Iterate thru the links defining the source cell to destination cell of the link being output. 
                foreach (GraphNodeLink grpLink in linkGroup)
                {
                    // Instantiate a GridCellLink for a output link.
                    GridCellLink retGridCellLink = new GridCellLink();

                    // Set the link and cell connectivity of the output link. The source cell link order and the
                    // destination cell link order can be populated based on assignment of each cell's input and output link
                    // memberss. The link orientation value is an indicator used to determine the general
                    // layout of the GridCellLink relative to its source and destination cells. 
                    retGridCellLink.NodeLink = grpLink;
                    retGridCellLink.SourceCell = sourceGridCell;

                    // If the graph visualizer has a filter and the filter of this output link's destination node is true (the destination node is an inline node for the 
                    //  source cell). Allow the diagram management services visualizer to show the partial node link. This avoids error logging when the client tries to 
                    //  connect the inline output link.
                    if (inlineNodeFilter != null && inlineNodeFilter.Test(grpLink.Destination.Node.NodeData))
                    {
                        // Set the output link to be partially connected.
                        retGridCellLink.Orientation = LinkOrientation.PartialConnect;
                    }
                    else
                    {
                        // Find the destination grid cell for any normally connected non-inline output link. 
                        GridCell rightGridCell = grid.Find(grpLink.Destination.Node);
                        retGridCellLink.DestinationCell = rightGridCell;

                        // Determine which direction this link will connect from and to. The LinkOrientation value will indicate 
                        // a value of up, down or same level for where the source GridCell is located and where the destinationGridCell
                        // is located. Since the grid.Cells instances are sparsley populated, the orientation value is the only value 
                        // to distinguish if the connection passes for or is inside a row. The source cell and destination cell will 
                        // connect to the horizontal GridPaths from the source cell and destination cell connections. 
                        retGridCellLink.Orientation = identifyConnectorOrientation(sourceGridCell, rightGridCell);
                    }

                    // Reference the source and destination node by dictionary link for fast query of input cells on forward cells.
                    linksDictionary.Add(grpLink, retGridCellLink);

                    // Assign the grid link reference to the source grid cell legacy output link array. This array can 
                    // be resized to fit the count of reachable links from the cell.
                    sourceGridCell.OutputLinkArray[linkNumber] = retGridCellLink;

                    // Increment the current link order for this output cell.
                    linkNumber++;
                }

                // Once the output links on a cell have been reached, the cell output links need to be assigned a link order.
                OrganizeCellOutputLinks(sourceGridCell, secondaryLinkFilter);
            }

            // Iterate forward through the links that have their destination node cell group in the same destination cell.
            foreach (IGrouping<GraphNode, GraphNodeLink> linkGroup in preFilteredNodeLinks.GroupBy(x => x.Destination.Node))
            {
                // Does the grouping have any links.
                if (linkGroup.Count() == 0)
                {
                    continue;
                }

                // Pick the top link from the set of links that terminate on this left cell.
                GraphNodeLink diagramServicesAsDestinationLink = linkGroup.First();
                if (inlineNodeFilter != null && inlineNodeFilter.Test(diagramServicesAsDestinationLink.Destination.Node.NodeData))
                {
                    continue;
                }

                // Find the grid cell that contains the right cell of this link tho this left cell. xlinkNode.
                GridCell rightGridCell = grid.Find(diagramServicesAsDestinationLink.Destination.Node);

                // This condition applies when the source connector of the output is in the destination cell of the link.
                rightGridCell.ResizeInputLinkArray(linkGroup.Count());

                // Initiate a link count for the links in the group that qualify.
                var linkNumber = 0;

                // Iterate thru the links defining the source cell to destination cell of the link being output. 
                foreach (GraphNodeLink grpLink in linkGroup)
                {
                    // Find the input connector from the GraphNodeLink and the GridCellLink dictionary.
                    GridCellLink diagramServicesAsInputLink = null;

                    // If the link arrow relative to the jump filter.
                    if (inlineNodeFilter != null && inlineNodeFilter.Test(grpLink.Source.Node.NodeData))
                    {
                        diagramServicesAsInputLink = new GridCellLink();
                        diagramServicesAsInputLink.NodeLink = grpLink;
                        diagramServicesAsInputLink.DestinationCell = rightGridCell;
                        diagramServicesAsInputLink.Orientation = LinkOrientation.PartialConnect;
                        linksDictionary.Add(grpLink, diagramServicesAsInputLink);
                    }
                    else
                    {
                        diagramServicesAsInputLink = linksDictionary[grpLink];
                    }

                    // Assign the grid link reference to the source grid cell legacy output link array.
                    rightGridCell.InputLinkArray[linkNumber] = diagramServicesAsInputLink;

                    linkNumber++;
                }

                // Input ordering runs after every output order has been set, because some input
                // sorts break ties on SourceLinkOrder.
                OrganizeCellInputLinks(rightGridCell, secondaryLinkFilter);
            }

            // Transform the node link dictionary into a list and return the list to the caller. 
            return linksDictionary.Values.ToList();
        }
        #endregion

        #region Sorting Method

        // Select ouput links in the source cell with same orient up and have destination column > source column - will number last
        // above the primary links in the set row diagonally to the element of the link's input link. 
        // Select - order by destination row descending, destination column ascending, source column descending, reversing cell order to 
        //  verticall align the input links that reach that next element of the next rows' input channel vertical path lane count.
        //  handle any edge cases for particular orientation of up links.
        private static void OrganizeCellOutputLinks(GridCell srcCell, IVisualizerSecondaryLinkFilter secondaryLinkFilter)
        {
            GridCellLink[] outputLinks = new GridCellLink[srcCell.OutputLinkArray.Length];
            // Sorting reads a copy so the original array can be overwritten in place while the
            // query over the copy is still being enumerated.
            Array.Copy(srcCell.OutputLinkArray, outputLinks, srcCell.OutputLinkArray.Length);

            // Set up the sort order for each link set in the node. This should start in the order of up connecting dst but going the lowest horizontal 
            // link first. 
            var validLinks = outputLinks.Where(x => (x != null));
            var reverseUpLinks = validLinks.Where(x => x.Orientation == LinkOrientation.ReverseUpConnect);
            var upLinks = validLinks.Where(x => x.Orientation == LinkOrientation.UpConnect);
            var jumpLinks = validLinks.Where(x => x.Orientation == LinkOrientation.JumpConnect);
            var straightLinks = validLinks.Where(x => x.Orientation == LinkOrientation.StarighConnect);
            var partialLinks = validLinks.Where(x => x.Orientation == LinkOrientation.PartialConnect);
            var downLinks = validLinks.Where(x => x.Orientation == LinkOrientation.DownConnect);
            var reverseDownLinks = validLinks.Where(x => x.Orientation == LinkOrientation.ReverseDownConnect);
            var loopLinks = validLinks.Where(x => x.Orientation == LinkOrientation.LoopConnect);
            var selfLoopLinks = validLinks.Where(x => x.Orientation == LinkOrientation.SelfLoopConnect);

            // The reverse up links that climb the most rows come first; further ties go to the
            // link reaching furthest left.
            var reverseUpSort = reverseUpLinks.OrderByDescending(x => x.SourceCell.Vertex.Row - x.DestinationCell.Vertex.Row).ThenByDescending(x => x.SourceCell.Vertex.Column - x.DestinationCell.Vertex.Column);
            var upSort = upLinks.OrderBy(x => x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column).ThenByDescending(x => x.SourceCell.Vertex.Row - x.DestinationCell.Vertex.Row);
            var jumpSort = jumpLinks.OrderByDescending(x => x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column);
            var straightSort = straightLinks;
            var downSort = downLinks.OrderBy(x => x.DestinationCell.Vertex.Row - x.SourceCell.Vertex.Row).ThenByDescending(x => x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column);
            var reverseDownSort = reverseDownLinks.OrderByDescending(x => x.SourceCell.Vertex.Row - x.DestinationCell.Vertex.Row).ThenByDescending(x => x.SourceCell.Vertex.Column - x.DestinationCell.Vertex.Column);

            // Output order from the top of the cell: reverse up, up, jump, straight, partial,
            // down, reverse down, loop, self loop. Orientations missing from this list, such as
            // None, are dropped and leave null slots at the end of the array.
            var master = reverseUpSort.Concat(upSort).Concat(jumpSort).Concat(straightSort).Concat(partialLinks).Concat(downSort).Concat(reverseDownSort).Concat(loopLinks).Concat(selfLoopLinks);

            var linkOrder = 0;
            foreach (GridCellLink value in master)
            {
                // SourceLinkOrder is 1-based: the first link in the master order gets 1, the fifth
                // gets 5.
                value.SourceLinkOrder = (linkOrder + 1);
                srcCell.OutputLinkArray[linkOrder++] = value;
            }
        }
        #endregion

        #region Sorting Method

        // Select ouput links in the source cell with same orient up and have destination column > source column - will number last
        // above the primary links in the set row diagonally to the element of the link's input link. 
        // Select - order by destination row descending, destination column ascending, source column descending, reversing cell order to 
        //  verticall align the input links that reach that next element of the next rows' input channel vertical path lane count.
        //  handle any edge cases for particular orientation of up links.
        private static void OrganizeCellInputLinks(GridCell dstCell, IVisualizerSecondaryLinkFilter secondaryLinkFilter)
        {
            GridCellLink[] inputLinks = new GridCellLink[dstCell.InputLinkArray.Length];
            // As with outputs, sorting reads a copy so the array can be rewritten in place.
            Array.Copy(dstCell.InputLinkArray, inputLinks, dstCell.InputLinkArray.Length);

            // Set up the sort order for each link set in the node. This should start in the order of up connecting dst but going the lowest horizontal 
            // link first. 
            var validLinks = inputLinks.Where(x => (x != null));
            var reverseDownLinks = validLinks.Where(x => x.Orientation == LinkOrientation.ReverseDownConnect);
            var downLinks = validLinks.Where(x => x.Orientation == LinkOrientation.DownConnect);
            var jumpLinks = validLinks.Where(x => x.Orientation == LinkOrientation.JumpConnect);
            var straightLinks = validLinks.Where(x => x.Orientation == LinkOrientation.StarighConnect);
            var partialLinks = validLinks.Where(x => x.Orientation == LinkOrientation.PartialConnect);
            var upLinks = validLinks.Where(x => x.Orientation == LinkOrientation.UpConnect);
            var reverseUpLinks = validLinks.Where(x => x.Orientation == LinkOrientation.ReverseUpConnect);
            var loopLinks = validLinks.Where(x => x.Orientation == LinkOrientation.LoopConnect);
            var selfLoopLinks = validLinks.Where(x => x.Orientation == LinkOrientation.SelfLoopConnect);

            // Ties among reverse down inputs fall back to SourceLinkOrder, which CreateGridLinks
            // sets in its first pass before this runs.
            var reverseDownSort = reverseDownLinks.OrderByDescending(x => x.SourceCell.Vertex.Row - x.DestinationCell.Vertex.Row).ThenBy(x => x.SourceCell.Vertex.Column - x.DestinationCell.Vertex.Column).ThenBy(x => x.SourceLinkOrder);
            var downSort = downLinks.OrderByDescending(x => x.DestinationCell.Vertex.Row - x.SourceCell.Vertex.Row).ThenBy(x => x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column);
            var jumpSort = jumpLinks.OrderByDescending(x => x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column);
            var straightSort = straightLinks;
            var upSort = upLinks.OrderBy(x => x.SourceCell.Vertex.Row - x.DestinationCell.Vertex.Row).ThenByDescending(x => x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column);
            var reverseUpSort = reverseUpLinks.OrderBy(x => x.SourceCell.Vertex.Row - x.DestinationCell.Vertex.Row).ThenBy(x => x.SourceCell.Vertex.Column - x.DestinationCell.Vertex.Column).ThenBy(x => x.SourceLinkOrder);
            var loopSort = loopLinks.OrderByDescending(x => x.SourceCell.Vertex.Column - x.DestinationCell.Vertex.Column).ThenBy(x => x.SourceLinkOrder);
            var selfLoopSort = selfLoopLinks.OrderBy(x => x.SourceLinkOrder);

            // Input order is the mirror of the output order, with down links at the top and up
            // links below, so a link leaving low on its source tends to arrive low on its
            // destination.
            var master = reverseDownSort.Concat(downSort).Concat(jumpSort).Concat(straightSort).Concat(partialLinks).Concat(upSort).Concat(reverseUpSort).Concat(loopSort).Concat(selfLoopSort);

            var linkOrder = 0;
            foreach (GridCellLink value in master)
            {
                // DestinationLinkOrder is 1-based in the same way as SourceLinkOrder.
                value.DestinationLinkOrder = (linkOrder + 1);
                dstCell.InputLinkArray[linkOrder++] = value;
            }
        }
        #endregion

        #region Grid Path Link Methods

        /// <summary>
        /// Loop vertical connectors that will connect at the end of a GridCell Zone will be routed on a cell's left side through the last 
        ///     lane available. This will reserve the end of the cell for these self loop connectors.
        ///
        /// This handles the GridCellLink lane assignment for input vertical connectors for the end cell connector routing. This will
        ///     assign any self loop connectors for routing through a path pushed to the end of the cell's zone. This will optimize 
        ///     the cell layout because self loop connectors will be aligned at the end of the cell, this utilizing a uniform vertical 
        ///     plane between four connecting links next to a cell.
        /// </summary>
        /// <param name="cell">The cell that will assigned lanes for all its LoopConnect output links.
        ///     They are numbered from bottom to top.</param>
        /// <param name="verticalPath">The vertical path that contains lane reservations for all the GraphNodeLinks that 
        ///     have passed thru.
        /// The vertical path are the vertical regions between each column.</param>
        private static void AssignLoopInputVerticalLanes(GridCell cell, GridPath verticalPath)
        {
            if (cell == null)
            {
                return;
            }

            // Configure the self links first to reserve the last lanes.
            var selfLinks = cell.InputLinkArray.Where(x => x != null && (x.Orientation == LinkOrientation.SelfLoopConnect || x.Orientation == LinkOrientation.LoopConnect)).OrderByDescending(x => x.DestinationLinkOrder);

            // Loop input links fill the path from the far end: with 5 lanes and two loop links,
            // array indexes 4 and 3 are marked and lanes 5 and 4 are stored. More loop links than
            // lanes would drive the index below zero and throw.
            var lane = verticalPath.Lanes.Length;
            foreach (GridCellLink link in selfLinks)
            {
                // The lane is marked directly rather than through GetAvailableLane, so these links
                // always take the last lanes whether or not they were already taken.
                verticalPath.Lanes[lane - 1] = LaneAvailablity.Occupied;
                link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                lane--;
            }

            // Assign self loop links lowest to highest - this remsembles a self loop connected up cell.
            foreach (GridCellLink link in cell.InputLinkArray.Where(x => x.Orientation == LinkOrientation.ReverseUpConnect).OrderByDescending(x => x.DestinationLinkOrder))
            {
                // Reverse up inputs take the highest free lane left after the loop links above, so
                // they sit just inside the loop lanes.
                var walkingLane = GetAvailableLane(verticalPath, LanePreference.BottomRight, link);


                link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, walkingLane));
            }

            // Assign any the self loop highest to lowest - this remsembles a self loop connected down cell.
            foreach (GridCellLink link in cell.InputLinkArray.Where(x => x.Orientation == LinkOrientation.ReverseDownConnect))
            {
                var walkingLane = GetAvailableLane(verticalPath, LanePreference.BottomRight, link);
                link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, walkingLane));
            }
        }

        /// <summary>
        /// This handles the GridCellLink lane assignment for input vertical connectors for the end cell connector routing. This will
        /// assign any self loop connectors for routing through a path pushed to the end of the cell's zone. This will optimize 
        /// the cell layout because self loop connectors will be aligned at the end of the cell, this utilizing a uniform vertical 
        /// plane between four connecting links next to a cell.
        /// </summary>
        /// <param name="cell">The cell that will assigned lanes for all its LoopConnect output links.
        /// They are numbered from bottom to top.</param>
        /// <param name="verticalPath">The vertical path that contains lane reservations for all the GraphNodeLinks that 
        /// have passed thru.
        /// The vertical path are the vertical regions between each column.</param>
        private static void AssignLoopOutputVerticalLanes(GridCell cell, GridPath verticalPath)
        {
            if (cell == null)
            {
                return;
            }

            int lane;

            // Configure the self links first to reserve the last lanes.
            IEnumerable<GridCellLink> reverseUpLinks = cell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.ReverseUpConnect);
            // Output-side reservations count up from index 0, the opposite end to the input loops
            // in AssignLoopInputVerticalLanes, so the two groups meet in the middle of the same
            // vertical path only when it is full.
            lane = 0;

            // Assign self loop links lowest to highest - this remsembles a self loop connected from up cell.
            foreach (GridCellLink link in reverseUpLinks)
            {
                // Lanes are marked by index without checking their state, so this method must run
                // before any GetAvailableLane call on the same vertical path or it may overlap an
                // earlier reservation.
                verticalPath.Lanes[lane] = LaneAvailablity.Occupied;
                link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane + 1));
                lane++;
            }

            IOrderedEnumerable<GridCellLink> selfLinks = cell.OutputLinkArray.Where(x => x != null && (x.Orientation == LinkOrientation.SelfLoopConnect || x.Orientation == LinkOrientation.LoopConnect)).OrderByDescending(x => x.SourceLinkOrder);

            // Assign self loop links lowest to highest - this remsembles a self loop coming from below up connected cell.
            // They take the lanes after the reverse up links, as the reverse down links after them.
            foreach (GridCellLink selfLink in selfLinks)
            {
                verticalPath.Lanes[lane] = LaneAvailablity.Occupied;
                selfLink.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane + 1));
                lane++;
            }

            // Assign the output links on a zero cell link out region from the zero position of the path with an occupied value. 
            // These links should stay in cell sides and not route into the vertical route lane boxes. 
            foreach (GridCellLink link in cell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.ReverseDownConnect).OrderByDescending(x => x.SourceLinkOrder))
            {
                verticalPath.Lanes[lane] = LaneAvailablity.Occupied;
                link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane + 1));
                lane++;
            }
        }

        /// <summary>
        /// Handle up connect - source cell is lower than destination cell, and source cell row dominates over destination cell column. Up routing
        /// to route around other link lanes at the normal up placement. 
        /// 
        /// Assign this GridCellLink the vertical path based on (leftCell.Row - rightCell.Row)-1. Gain access to the last used lane
        /// in the vertical route to plot an overlaping connect. Assign the vertical lane using the ability to grab the highest value 
        /// lane from this vertical route. This lane will not conflict with last lane jump or last lane loop because UpConnect only 
        /// drops 1/2 of the cell's height after the route to the right side of a left cell.
        /// </summary>
        /// <param name="leftCell"></param>
        /// <param name="rightCell"></param>
        /// <param name="verticalPath"></param>
        private static void AssignUpConnectVerticalLanes(GridCell leftCell, GridCell rightCell, GridPath verticalPath)
        {
            // Up connect links and jump up connect links have the right endpoint as their destination cell and left endpoint as their
            // source cell. The right cell can be null when the left cell is the last column. 
            if (leftCell != null)
            {
                // An up or jump link that already has a route and spans one column, or whose
                // source has no nearer next cell before the destination, gets no lane in this
                // path.
                foreach (GridCellLink link in leftCell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.UpConnect || x.Orientation == LinkOrientation.JumpConnect))
                {
                    // When a straight link is entering from straight, it only passes through 1/2 of the zone and only has alignment concerns. 
                    // A edge case for a cell following an up connect with a link going straight is the cell might plot in a different 
                    // link_order index. 
                    //     straight links route through the end link of the vertical path. This requires a test for those links to set the correct
                    //     expectation of that reservation lane gouging on the path at the source cell. 
                    var checkLink = true;
                    if (link.RouteList.Count() != 0)
                    {
                        if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column == 1)
                        {
                            checkLink = false;
                        }
                    }

                    // When the next cell of the source is at or past the destination column there
                    // is nothing in between, so the link needs no lane here.
                    if (link.SourceCell.Next == null || (link.SourceCell.Next.Vertex.Column >= link.DestinationCell.Vertex.Column))
                    {
                        checkLink = false;
                    }

                    if (checkLink)
                    {
                        var lane = GetAvailableLane(verticalPath, LanePreference.TopLeft, link);
                        link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                    }
                }

                var straightEdgeLinks = leftCell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.StarighConnect);
                foreach (GridCellLink link in straightEdgeLinks)
                {
                    // Assign up connect lanes on the same row cell 
                    if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column == 1)
                    {
                        // Link order plus offset gives the row slot where the link leaves or
                        // enters the cell; a straight link only needs a vertical lane when the two
                        // slots differ.
                        var sourceLinkOuputPosY = (link.SourceLinkOrder + link.SourceCell.OutputLinksOffset);
                        var destinationLinkInputPosY = (link.DestinationLinkOrder + link.DestinationCell.InputLinksOffset);
                        // Leaving from a lower slot than it arrives means the link rises, so it
                        // takes the low-index lanes like the other up links; the opposite case is
                        // handled in AssignDownConnectVerticalLanes.
                        if (sourceLinkOuputPosY > destinationLinkInputPosY)
                        {
                            var lane = GetAvailableLane(verticalPath, LanePreference.TopLeft, link);
                            link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                        }
                    }
                }
            }

            // Inline up connect links and inline jump up connect links have the left endpoint as their destination cell and right endpoint as their
            // source cell.
            if (rightCell != null)
            {
                var straightEdgeLinks = rightCell.InputLinkArray.Where(x => x.Orientation == LinkOrientation.StarighConnect);
                foreach (GridCellLink link in straightEdgeLinks)
                {
                    // Assign up connect lanes on the same row cell 
                    if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column > 1)
                    {
                        var sourceLinkOuputPosY = (link.SourceLinkOrder + link.SourceCell.OutputLinksOffset);
                        var destinationLinkInputPosY = (link.DestinationLinkOrder + link.DestinationCell.InputLinksOffset);
                        if (sourceLinkOuputPosY > destinationLinkInputPosY)
                        {
                            var lane = GetAvailableLane(verticalPath, LanePreference.TopLeft, link);
                            link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                        }
                    }
                }

                // Up links arriving at the right cell also take a lane in this path, so an up link
                // can hold lanes in both its source's and its destination's vertical paths.
                foreach (GridCellLink link in rightCell.InputLinkArray.Where(x => x.Orientation == LinkOrientation.UpConnect))
                {
                    var lane = GetAvailableLane(verticalPath, LanePreference.TopLeft, link);
                    link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                }
            }
        }

        /// <summary>
        /// Similar to the GridLinkGenerator.UpConnect for handling connecting links that will route to their end cell and via an unused lane
        /// in a lane reservation path. These links do not need to occupy to the end of the cell zone, they will not conflict with
        /// LinkHorizontalPath jumping loops because the jumps go before or after these link connections. 
        /// </summary>
        /// <param name="leftCell"></param>
        /// <param name="rightCell"></param>
        /// <param name="verticalPath"></param>
        private static void AssignDownConnectVerticalLanes(GridCell leftCell, GridCell rightCell, GridPath verticalPath)
        {
            if (rightCell != null)
            {
                // Down and jump links are taken from the right cell's inputs and reserve from the
                // high end (BottomRight), away from the up links placed earlier.
                foreach (GridCellLink link in rightCell.InputLinkArray.Where(x => x.Orientation == LinkOrientation.DownConnect || x.Orientation == LinkOrientation.JumpConnect))
                {
                    var checkLink = true;
                    if (link.RouteList.Count() != 0)
                    {
                        if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column == 1)
                        {
                            checkLink = false;
                        }
                    }

                    if (checkLink)
                    {
                        var lane = GetAvailableLane(verticalPath, LanePreference.BottomRight, link);
                        link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                    }
                }

                // Inline up connect links and inline jump up connect links have the left endpoint as their destination cell and right endpoint as their
                // source cell.
                var straightEdgeLinks = rightCell.InputLinkArray.Where(x => x.Orientation == LinkOrientation.StarighConnect);
                foreach (GridCellLink link in straightEdgeLinks)
                {
                    // Assign up connect lanes on the same row cell 
                    if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column > 1)
                    {
                        var sourceLinkOuputPosY = (link.SourceLinkOrder + link.SourceCell.OutputLinksOffset);
                        var destinationLinkInputPosY = (link.DestinationLinkOrder + link.DestinationCell.InputLinksOffset);
                        // Here the source slot is above the destination slot, the reverse of the
                        // up case, so the link descends.
                        if (sourceLinkOuputPosY < destinationLinkInputPosY)
                        {
                            var lane = GetAvailableLane(verticalPath, LanePreference.BottomRight, link);
                            link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                        }
                    }
                }
            }

            // Up connect links and jump up connect links have the right endpoint as their destination cell and left endpoint as their
            // source cell. The right cell can be null when the left cell is the last column. 
            if (leftCell != null)
            {
                var straightEdgeLinks = leftCell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.StarighConnect);
                foreach (GridCellLink link in straightEdgeLinks)
                {
                    // Assign up connect lanes on the same row cell 
                    if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column == 1)
                    {
                        var sourceLinkOuputPosY = (link.SourceLinkOrder + link.SourceCell.OutputLinksOffset);
                        var destinationLinkInputPosY = (link.DestinationLinkOrder + link.DestinationCell.InputLinksOffset);
                        if (sourceLinkOuputPosY < destinationLinkInputPosY)
                        {
                            var lane = GetAvailableLane(verticalPath, LanePreference.BottomRight, link);
                            link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                        }
                    }
                }

                foreach (GridCellLink link in leftCell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.DownConnect))
                {
                    // When a jump link in same row, it routes through the end link of the vertical path. A edge case for
                    // a jump routing down in the same row is the destination cell sets the link in its proper link order. In this
                    // scenario, we need to validate that the value is valid and proceed reassigning in the proper order - otherwise
                    // the links are not routed correct.
                    //
                    // Disable the path plot. When a connect is from when there are no cells between the jump down row, and the 
                    // destination cell is two or more cells away, the path gets entered below the jump cell twice. 
                    var checkLink = true;

                    // A down link spanning more than one column gets no lane here when its source
                    // has no next cell or that next cell lies past the destination column.
                    if ((link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column) > 1)
                    {
                        if (link.SourceCell.Next == null || link.SourceCell.Next.Vertex.Column > link.DestinationCell.Vertex.Column)
                        {
                            checkLink = false;
                        }
                    }

                    if (checkLink)
                    {
                        var lane = GetAvailableLane(verticalPath, LanePreference.BottomRight, link);
                        link.RouteList.Add(new Tuple<GridPath, int>(verticalPath, lane));
                    }
                }
            }
        }

        /// <summary>
        /// Assign a lane in the horizontal path above the cell to each of the cell's reverse up connect output links.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="aboveHorizontalPath"></param>
        private static void AssignReverseUpConnectHorizontalLanes(GridCell cell, GridPath aboveHorizontalPath)
        {
            if (cell == null)
            {
                return;
            }

            foreach (GridCellLink link in cell.OutputLinkArray.Where(x => x != null && x.Orientation == LinkOrientation.ReverseUpConnect))
            {
                // In a sequence of Node jump links, these links will be routed on top on the path will use the 
                // unused bottom lane to avoid being remotely cock-eyed from their need for sequencing and crossing
                // of the link - this is when the source Row is smaller than the destination Row.
                var lane = GetAvailableLane(aboveHorizontalPath, LanePreference.BottomRight, link);
                link.RouteList.Add(new Tuple<GridPath, int>(aboveHorizontalPath, lane));
            }
        }

        /// <summary>
        /// Assign any GridCell input loop links to the last lane of the horizontal path above the row. 
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="horizontalPath"></param>
        private static void AssignLoopHorizontalLanes(GridCell cell, GridPath horizontalPath)
        {
            if (cell == null)
            {
                return;
            }

            // Handle self loops plotting highest to lowest routes.
            // Configure the self links first to reserve the last lanes. Call this validation to reserve
            // lane #2 first by starting from lane #1 and going lower lanes for further cell self loop links.
            IOrderedEnumerable<GridCellLink> selfLinks = cell.OutputLinkArray.Where(x => x != null && x.Orientation == LinkOrientation.SelfLoopConnect).OrderByDescending(x => x.SourceLinkOrder);

            var lane = 0;
            foreach (GridCellLink link in selfLinks)
            {
                // Self loops take indexes 0, 1, ... by direct assignment, over any reverse up
                // lanes already taken in this path from the row below; the loop links that follow
                // then take the next free low lane through GetAvailableLane.
                horizontalPath.Lanes[lane] = LaneAvailablity.Occupied;
                link.RouteList.Add(new Tuple<GridPath, int>(horizontalPath, lane + 1));
                lane++;
            }

            foreach (GridCellLink link in cell.OutputLinkArray.Where(x => x != null && x.Orientation == LinkOrientation.LoopConnect).OrderByDescending(x => x.SourceLinkOrder))
            {
                var walkingLane = GetAvailableLane(horizontalPath, LanePreference.TopLeft, link);
                link.RouteList.Add(new Tuple<GridPath, int>(horizontalPath, walkingLane));
            }
        }

        /// <summary>
        /// Handle reverse down connect cells by routing the reverse down link to a lane in the lane routing horizontal path.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="horizontalPath"></param>
        private static void AssignReverseDownConnectHorizontalLanes(GridCell cell, GridPath horizontalPath)
        {
            if (cell == null)
            {
                return;
            }

            foreach (GridCellLink link in cell.OutputLinkArray.Where(x => x != null && x.Orientation == LinkOrientation.ReverseDownConnect).OrderByDescending(x => x.SourceLinkOrder))
            {
                // Reverse down links take the lowest free lane in their own row's path, after self
                // loops and loop links have been placed.
                var walkingLane = GetAvailableLane(horizontalPath, LanePreference.TopLeft, link);
                link.RouteList.Add(new Tuple<GridPath, int>(horizontalPath, walkingLane));
            }
        }


        /// <summary>
        /// Assigns the lane to be used in the above horizontal path to the jump links and down connect links.
        /// </summary>
        /// <param name="aboveCell">The 2D grid cell above the bottom cell and its output links will be assigned lanes 
        /// on the bottom horizontal path.</param>        
        /// <param name="belowCell">The 2D grid cell below the bottom cell and its input links will be assigned lanes on the bottom 
        /// horizontal path.</param>
        /// <param name="horizontalPath">The horizontal path that contains lane reservations</param>
        private static void AssignHorizontalLanes(GridCell aboveCell, GridCell belowCell, GridPath horizontalPath)
        {
            if (aboveCell != null)
            {
                foreach (GridCellLink link in
                    aboveCell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.DownConnect))
                {
                    // Jump cells have to be jumping multiple cells from source to destination, this is when the source Row is smaller
                    // than the destination Row and the source and destination columns values are the same or in an ascending row. This 
                    // is when the cell count of the Row of the source cell() + the Row's Column of the destination cell is greater or 
                    // equal to two.
                    if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column != 1)
                    {
                        if (link.SourceCell.Next != null && (link.SourceCell.Next.Vertex.Column < link.DestinationCell.Vertex.Column))
                        {
                            var lane = GetAvailableLane(horizontalPath, LanePreference.TopLeft, link);
                            link.RouteList.Add(new Tuple<GridPath, int>(horizontalPath, lane));
                        }
                    }
                }
            }

            if (belowCell != null)
            {
                // Up and jump outputs of the cell below also route through this row's horizontal
                // path, sharing its lanes with the down links of the cell above.
                foreach (GridCellLink link in belowCell.OutputLinkArray.Where(x => x.Orientation == LinkOrientation.UpConnect || x.Orientation == LinkOrientation.JumpConnect))
                {
                    // Jump cells have to be jumping multiple cells from source to destination, this is when the source Row is smaller
                    // than the destination Row and the source and destination columns values are the same or in an ascending row. This 
                    // is when the cell count of the Row of the source cell() + the Row's Column of the destination cell is greater or 
                    // equal to two.    
                    if (link.DestinationCell.Vertex.Column - link.SourceCell.Vertex.Column != 1)
                    {
                        if (link.SourceCell.Next != null && (link.SourceCell.Next.Vertex.Column < link.DestinationCell.Vertex.Column))
                        {
                            var lane = GetAvailableLane(horizontalPath, LanePreference.TopLeft, link);
                            link.RouteList.Add(new Tuple<GridPath, int>(horizontalPath, lane));
                        }
                    }
                }
            }
        }
        #endregion

        #region Assign Offsets to Cell Output and Input Links and Handle Overlapping Vertical Links
        /// <summary>
        /// This will determine an offset between out input and output links to align link connectors to the center of the 
        /// rendering space.
        /// </summary>
        /// <param name="cell">The cell to identify output vs input link offset needs to center.</param>
        private static void OffsetCellLinkOrders(GridCell cell)
        {
            if (cell == null)
            {
                return;
            }

            // The cell minimum might not be the minimum when considering the relationship of the input and output links of a cell.
            var minLinks = Defaults.CellSize.MinimumLinks;

            // Increase the max value of left or right to align the connectors paths. 
            // This keeps straight links from looking tilted by a perceived lack of connection space. 
            if (cell.InputLinkArray.Length > minLinks)
            {
                minLinks = cell.InputLinkArray.Length;
            }

            if (cell.OutputLinkArray.Length > minLinks)
            {
                minLinks = cell.OutputLinkArray.Length;
            }

            // It is necessary to determine inherent cell layout offset issues when links are unevenly distributed to a cell. By offsetting
            // the output and input links only a half increment of a connector path pitch, this brings cell connector outlines to match the
            // same vertical centerline of its sibling input or output connectors.
            if (cell.InputLinkArray.Length != 0)
            {
                // Each side is shifted down by half its shortfall: 2 inputs against 5 outputs
                // gives 3 / 2 = 1 slot of offset, since integer division drops the half.
                var leftOffset = (minLinks - cell.InputLinkArray.Length);
                // A shortfall of exactly 1 would give 0 by halving, so it is forced to 1, except
                // when the first input enters from above (down, reverse down or jump), where the
                // link stays at the top slot.
                if (leftOffset == 1)
                {
                    var singleitem = cell.InputLinkArray.First();
                    if (singleitem.Orientation != LinkOrientation.ReverseDownConnect && singleitem.Orientation != LinkOrientation.DownConnect && singleitem.Orientation != LinkOrientation.JumpConnect)
                    {
                        cell.InputLinksOffset = 1;
                    }
                }
                else
                {
                    cell.InputLinksOffset = (leftOffset / 2);
                }
            }

            if (cell.OutputLinkArray.Length != 0)
            {
                var rightOffset = (minLinks - cell.OutputLinkArray.Length);
                if (rightOffset == 1)
                {
                    var singleitem = cell.OutputLinkArray.First();
                    // Mirror of the input rule: the output side drops by one slot unless its first
                    // link leaves upward.
                    if (singleitem.Orientation != LinkOrientation.ReverseUpConnect && singleitem.Orientation != LinkOrientation.UpConnect && singleitem.Orientation != LinkOrientation.JumpConnect)
                    {
                        cell.OutputLinksOffset = 1;
                    }
                }
                else
                {
                    cell.OutputLinksOffset = (rightOffset / 2);
                }
            }
        }

        /// <summary>
        /// This is not possible to trap the down connect and up connect links conditions prior routing the up connect links. 
        /// Once the up connect links have been routed, the down connect links can be evaluated for edge condition where the 
        /// down link is to the same linkOrder as the up link. This is a perceived conflict. In this situation, the up link
        /// is generally undisturbed and follows the LH plane, this will route the down link connector to the RH plane of the
        /// left cell for 1/2 of the path height in of the down link. This will change the bend on the down link so it 
        /// turns 1/4 of its input path side instead of 1/2 of its input path side.
        /// </summary>
        /// <param name="leftCell"></param>
        /// <param name="rightCell"></param>
        private static void SpaceOverlappingUpDownLink(GridCell leftCell, GridCell rightCell)
        {
            if (leftCell == null || rightCell == null)
            {
                return;
            }

            IEnumerable<GridCellLink> downLinks = leftCell.OutputLinkArray.Where(
                x => x.Orientation == LinkOrientation.DownConnect);
            IEnumerable<GridCellLink> upLinks = rightCell.InputLinkArray.Where(x => x.Orientation == LinkOrientation.UpConnect);

            if ((downLinks.Count() == 0) || (upLinks.Count() == 0))
            {
                return;
            }

            foreach (GridCellLink link in downLinks)
            {
                var linkOrder = (link.SourceLinkOrder + link.SourceCell.OutputLinksOffset);

                // A down link leaving and an up link arriving at the same slot would share a
                // vertical line, so they are found by comparing order plus offset on both sides.
                GridCellLink upLink = upLinks.Where(x => ((x.DestinationLinkOrder + x.DestinationCell.InputLinksOffset) == linkOrder)).FirstOrDefault();

                if (upLink != null)
                {
                    // The two links are pushed in opposite directions by the same amount so their
                    // vertical runs separate.
                    link.PlotHint = -2;
                    upLink.PlotHint = 2;
                }
            }
        }
        #endregion

        #region GridCell Link Count and Lane Usage
        /// <summary>
        /// This will count the number of source output links being routed through the vertical path between a pair of grid cell columns. 
        /// </summary>
        /// <param name="cell">The left cell of the pair of GridCell columns that will be considered in the counting of available vertical lanes.</param>
        /// <returns>The count of vertical lanes available for routing input links between two columns.</returns>
        private static int CountOutputLinksVerticalLaneUse(GridCell cell)
        {
            if (cell == null)
            {
                return 0;
            }

            var count = 0;

            // Count all the normal up, down, and jump connecting links.
            var upDownJumpLinks = cell.OutputLinkArray.Where(x => x.Orientation != LinkOrientation.StarighConnect && (x.Orientation != LinkOrientation.PartialConnect));
            count += upDownJumpLinks.Count();

            // Count all the connecting links with the same row direction that need to hop-scotch a cell. 
            var vSameRowJumpLinks = cell.OutputLinkArray.Where(x => (x.Orientation == LinkOrientation.StarighConnect) && (x.SourceLinkOrder + x.SourceCell.OutputLinksOffset) != (x.DestinationLinkOrder + x.DestinationCell.InputLinksOffset)
                                                                        && (x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column == 1));
            count += vSameRowJumpLinks.Count();

            return count;
        }


        /// <summary>
        /// This will count the number of input links being routed through the vertical path between a pair of grid cell columns. 
        /// </summary>
        /// <param name="cell">The right cell of the pair of GridCell columns that will be considered in the counting of available vertical lanes.</param>
        /// <returns>The count of input links available for routing input links between two columns.</returns>
        private static int CountInputLinksVerticalLaneUse(GridCell cell)
        {
            if (cell == null)
            {
                return 0;
            }

            var count = 0;
            // Count all the normal up, down, and jump connecting links.
            var upDownJumpLinks = cell.InputLinkArray.Where(
                x => (x.Orientation == LinkOrientation.UpConnect || x.Orientation == LinkOrientation.DownConnect
                      || x.Orientation == LinkOrientation.JumpConnect) && x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column > 1);
            count += upDownJumpLinks.Count();

            // Count all the self looping links or connecting loop links.
            var selfLoopLinks = cell.InputLinkArray.Where(x => (x.Orientation == LinkOrientation.SelfLoopConnect || 
                    x.Orientation == LinkOrientation.LoopConnect || x.Orientation == LinkOrientation.ReverseUpConnect || 
                    x.Orientation == LinkOrientation.ReverseDownConnect));
            count += selfLoopLinks.Count();

            // Count all the connecting links with the same row direction that need to hop-scotch a cell. 
            var vSameRowJumpLinks = cell.InputLinkArray.Where(x => (x.Orientation == LinkOrientation.StarighConnect) && (x.SourceLinkOrder + x.SourceCell.OutputLinksOffset) != (x.DestinationLinkOrder + x.DestinationCell.InputLinksOffset) && (x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column > 1));
            count += vSameRowJumpLinks.Count();

            return count;
        }

        /// <summary>
        /// This will count the number of link lanes being routed through the horizontal path below the aboveCell and above the belowCell.
        /// </summary>
        /// <param name="aboveCell">Cell above the vertical spacing path to be considered.</param>
        /// <param name="belowCell">Cell below the vertical spacing path to be considered.</param>
        /// <returns>The count of links that will route through the horizontal path.</returns>
        private static int CountLinksHorizontalLaneUse(GridCell aboveCell, GridCell belowCell)
        {
            var answer = 0;

            if (aboveCell != null)
            {
                IEnumerable<GridCellLink> outputRouteLinks = aboveCell.OutputLinkArray.Where(
                    x => (x.Orientation == LinkOrientation.DownConnect && (x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column > 1)));
                answer += outputRouteLinks.Count();

                IEnumerable<GridCellLink> aboveCellLoopConnectLinks = aboveCell.OutputLinkArray.Where(
                    x => (x.Orientation == LinkOrientation.LoopConnect || x.Orientation == LinkOrientation.ReverseDownConnect));
                answer += aboveCellLoopConnectLinks.Count();
            }

            if (belowCell != null)
            {
                IEnumerable<GridCellLink> lowerInputRouteLinks = belowCell.OutputLinkArray.Where(
                    x => (((x.Orientation == LinkOrientation.UpConnect) || (x.Orientation == LinkOrientation.JumpConnect)) && (x.DestinationCell.Vertex.Column - x.SourceCell.Vertex.Column > 1)));
                answer += lowerInputRouteLinks.Count();

                IEnumerable<GridCellLink> belowCellReverseUpConnectLinks = belowCell.InputLinkArray.Where(
                    x => (x.Orientation == LinkOrientation.ReverseUpConnect));

                answer += belowCellReverseUpConnectLinks.Count();

                IEnumerable<GridCellLink> belowCellReverseDownConnectLinks = belowCell.OutputLinkArray.Where(
                    x => (x.Orientation == LinkOrientation.ReverseUpConnect));
                answer += belowCellReverseDownConnectLinks.Count();
            }

            return answer;
        }

        /// <summary>
        /// This will count the number of link lanes being routed through that self loop from the same row. 
        /// 
        /// A cell has either a source or destinationlink order as zero or after link processing an inline self loop connected cell will
        /// have a self loop link order. It may also have input links, output links or both associated to other cells in the grid sparse array.
        /// </summary>
        /// <param name="cell">Member can be null.</param>
        /// <returns>The count of links that are inline self looping on the cell.</returns>
        private static int CountSelfLoopLinksHorizontalLaneUse(GridCell cell)
        {
            if (cell == null)
            {
                return 0;
            }

            // Only outputs are counted, so each self loop is counted once although it also sits in
            // the same cell's input array.
            return cell.OutputLinkArray.Where(x => (x.Orientation == LinkOrientation.SelfLoopConnect)).Count();
        }

        /// <summary>
        /// Query for an available lane on a GridPath.
        /// </summary>
        /// <param name="path">The horizontal path to evaluate for reserving a lane.</param>
        /// <param name="pref">The preference direction parameter to prioritize the lane use. 
        /// LanePreference.TopLeft means the query must start from the lowest lane index and move upward.
        /// LanePreference.BottomRight means the query must start from the highest lane index and move downward.</param>
        /// <param name="link">The current GridCellLink being assigned a lane.</param>
        /// <returns>The result of the query is an integer that describes the lane assigned to the given link on the given path. 
        /// Zero will never be a valid return value; -1 is returned when no lane is available.</returns>
        private static int GetAvailableLane(GridPath path, LanePreference pref, GridCellLink link)
        {
            if (pref == LanePreference.TopLeft)
            {
                // TopLeft scans from index 0 upward and BottomRight from the last index downward;
                // the first Available lane found is marked Occupied before it is returned, so
                // each call reserves exactly one lane.
                for (var lane = 0; lane < path.Lanes.Length; lane++)
                {
                    if (path.Lanes[lane] == LaneAvailablity.Available)
                    {
                        path.Lanes[lane] = LaneAvailablity.Occupied;
                        // Lanes are reported 1-based: array index 0 is lane 1. With four lanes
                        // where index 0 is already occupied, a TopLeft request returns 2.
                        return lane + 1;
                    }
                }
            }

            if (pref == LanePreference.BottomRight)
            {
                for (var lane = path.Lanes.Length - 1; lane >= 0; lane--)
                {
                    if (path.Lanes[lane] == LaneAvailablity.Available)
                    {
                        path.Lanes[lane] = LaneAvailablity.Occupied;
                        return lane + 1;
                    }
                }
            }

            // Reached when every lane in the path is Occupied, or when pref is neither TopLeft nor
            // BottomRight; no lane is marked in that case.
            return -1;
        }
        #endregion
    }
}
