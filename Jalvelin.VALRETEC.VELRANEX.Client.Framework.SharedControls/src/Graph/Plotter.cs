/*
 * Lays out a graph grid on a WPF Canvas. It sizes the routing paths that run between rows and
 * columns, places one templated block for each occupied cell, and then draws each link as a set of
 * Path shapes with a label. Execute sets the order of work: path sizes first, then row heights
 * from each row's busiest cell, then running coordinates that alternate paths and cells, then
 * blocks, then links, and last the size of the surface. CreateBlocks builds a map from cell to
 * control, and CreateLink reads that map to find socket coordinates, so blocks must exist before
 * links. Only the link control sets go into the returned disposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal static class Plotter
    {
        /// <summary>
        /// Index 0 of rows and columns holds only the leading path. The cell loops start at 1, so
        /// rowDims and colDims need at least MaxRows and MaxColums entries, or the indexing below
        /// throws.
        /// </summary>
        public static IDisposable Execute(PlotterSettings ps)
        {
            //
            // On place the columns to have equal width, this is dependent
            // on the graph having no transposed vertex in the columns.
            //
            GridPath[] hPaths = ps.HorizontalPaths;
            GridPath[] vPaths = ps.VerticalPaths;

            RowDimension[] rowDims = new RowDimension[hPaths.Length];
            ColumnDimension[] colDims = new ColumnDimension[vPaths.Length];

            // A path's thickness is its lane count times one lane background width. For example,
            // with a lane width of 10 a three-lane path is 30 pixels thick.
            for (int r = 0; r < hPaths.Length; r++)
            {
                GridPath gp = hPaths[r];
                RowDimension rowDim = new RowDimension();
                gp.SizeInPixels = gp.Lanes.Length * Defaults.LaneSize.BackgroundWidth;
                rowDim.Path = gp;

                rowDims[r] = rowDim;
            }
            for (int c = 0; c < vPaths.Length; c++)
            {
                GridPath gp = vPaths[c];
                ColumnDimension columnDim = new ColumnDimension();
                gp.SizeInPixels = gp.Lanes.Length * Defaults.LaneSize.BackgroundWidth;
                columnDim.Path = gp;

                colDims[c] = columnDim;
            }

            GridCell[,] cells = ps.Grid.Cells;

            //
            // Pass 1, determine size
            //
            for (int y = 1; y < ps.Grid.MaxRows; y++)
            {
                // Row height follows the cell with the most links in that row, so every block in
                // the row has room for its sockets. A row with no cells keeps maxLinks at 0 and
                // gets the height DynamicBlockHeight gives for zero links.
                int maxLinks = 0;
                for (int x = 1; x < ps.Grid.MaxColums; x++)
                {
                    GridCell cel = cells[x, y];
                    if (cel != null)
                    {
                        int celLinks = Utility.CalculateMaxLinks(cel);
                        if (celLinks > maxLinks)
                        {
                            maxLinks = celLinks;
                        }
                    }
                }
                rowDims[y].MaxCellHeight = Defaults.CellSize.DynamicBlockHeight(maxLinks);
            }

            //
            // Column has fixed width
            //
            for (int x = 1; x < ps.Grid.MaxColums; x++)
            {
                colDims[x].MaxCellWidth = Defaults.CellSize.Width;
            }

            //
            // Pass 2
            //
            for (int y = 1; y < ps.Grid.MaxRows; y++)
            {
                RowDimension prevRow = rowDims[y - 1];
                RowDimension thisRow = rowDims[y];
                // Row 1 starts after the leading path 0. Each later row starts after the previous
                // row's cells, its bottom margin, the path below it and a top margin. Example:
                // path 0 is 20 thick and the top margin is 5, so row 1 starts at 25. With a height
                // of 40 and a bottom margin of 5, path 1 starts at 70. If path 1 is 30 thick, row
                // 2 starts at 25+40+5+30+5 = 105.
                if (y == 1)
                {
                    thisRow.Cell_Top_Coordinate = prevRow.Path.SizeInPixels + Defaults.CellSize.VerticalMarginTop;
                }
                else
                {
                    thisRow.Cell_Top_Coordinate = prevRow.Cell_Top_Coordinate + prevRow.MaxCellHeight + Defaults.CellSize.VerticalMarginBottom +
                                          prevRow.Path.SizeInPixels + Defaults.CellSize.VerticalMarginTop;
                }
                // Path y sits directly under the tallest cell of row y plus the bottom margin.
                // This is the TopLeftInPixels that CalculatePolySegments later uses to find lane
                // centres.
                thisRow.Path.TopLeftInPixels = thisRow.Cell_Top_Coordinate + thisRow.MaxCellHeight + Defaults.CellSize.VerticalMarginBottom;
            }
            for (int x = 1; x < ps.Grid.MaxColums; x++)
            {
                ColumnDimension prevCol = colDims[x - 1];
                ColumnDimension thisCol = colDims[x];
                // Columns follow the same running sum along X. Vertical path x lies to the right
                // of column x, and the fixed cell width replaces the row height.
                if (x == 1)
                {
                    thisCol.Cell_Left_Coordinate = prevCol.Path.SizeInPixels + Defaults.CellSize.HorizontalMarginLeft;
                }
                else
                {
                    thisCol.Cell_Left_Coordinate = prevCol.Cell_Left_Coordinate + prevCol.MaxCellWidth + Defaults.CellSize.HorizontalMarginRight +
                                          prevCol.Path.SizeInPixels + Defaults.CellSize.HorizontalMarginLeft;
                }
                thisCol.Path.TopLeftInPixels = thisCol.Cell_Left_Coordinate + thisCol.MaxCellWidth + Defaults.CellSize.HorizontalMarginRight;
            }

            //
            // Now we can place our cells
            //
            Dictionary<GridCell, FrameworkElement> cellTocontrolMap = CreateBlocks(ps, rowDims, colDims);

            //
            // Create Links
            //
            List<LinkControlSet> linkCtrlSets = CreateLinks(ps, cellTocontrolMap);


            // The canvas extends to the far edge of the last horizontal and vertical paths, using
            // the positions pass 2 gave them.
            GridPath colPath = ps.VerticalPaths.Last();
            GridPath rowPath = ps.HorizontalPaths.Last();

            ps.PlotSufrace.Height = rowPath.TopLeftInPixels + rowPath.SizeInPixels;
            ps.PlotSufrace.Width = colPath.TopLeftInPixels + colPath.SizeInPixels;

            return new UiCleanup(linkCtrlSets);
        }

        //
        // Create blocks
        //
        private static Dictionary<GridCell, FrameworkElement> CreateBlocks(PlotterSettings ps, RowDimension[] rowDims, ColumnDimension[] colDims)
        {
            // Maps each placed cell to its control so that CreateLink can read the block's Margin
            // and Width for socket positions. Dictionary.Add throws if the same cell object is met
            // twice.
            var cellToControlMap = new Dictionary<GridCell, FrameworkElement>();
            GraphGrid gg = ps.Grid;
            //
            // First pass create all blocks
            //
            for (int y = 1; y < gg.MaxRows; y++)
            {
                RowDimension rd = rowDims[y];
                for (int x = 1; x < gg.MaxColums; x++)
                {
                    GridCell cel = gg.Cells[x, y];
                    if (cel != null)
                    {
                        // The column comes from the cell's vertex, not from the loop index x,
                        // while the row comes from y.
                        ColumnDimension cd = colDims[cel.Vertex.Column];
                        ContentControl cc = new ContentControl();
                        cc.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        cc.VerticalContentAlignment = VerticalAlignment.Stretch;
                        cc.Width = Defaults.CellSize.Width;
                        int maxLinks = Utility.CalculateMaxLinks(cel);
                        // Height uses this cell's own link count rather than the row maximum.
                        // Shorter blocks in a row therefore stay aligned to the row's top
                        // coordinate.
                        cc.Height = Defaults.CellSize.DynamicBlockHeight(maxLinks);
                        // The left and top margins from pass 2 fully decide the position. The
                        // socket calculations later read these same margins back.
                        cc.Margin = new Thickness(cd.Cell_Left_Coordinate, rd.Cell_Top_Coordinate, 0, 0);
                        cc.ContentTemplate = ps.SymbolProvider.GetNodeTemplate();
                        cc.Content = cel.Node.NodeData;

                        cellToControlMap.Add(cel, cc);
                        // Blocks are added before any link shapes, so lines and labels added later
                        // sit above them in the canvas child order.
                        ps.PlotSufrace.Children.Add(cc);
                    }
                }
            }
            return cellToControlMap;
        }

        //
        // Create Links
        //
        private static List<LinkControlSet> CreateLinks(PlotterSettings ps, Dictionary<GridCell, FrameworkElement> cellToControlMap)
        {
            // A link whose route can't be built comes back as null. It is dropped without being
            // bound or added.
            List<LinkControlSet> linkCtrlSets = new List<LinkControlSet>();
            IEnumerable<GridCellLink> gridLinks = ps.GridLinks;
            Canvas finalSurface = ps.PlotSufrace;

            //
            // First create curves
            //
            foreach (GridCellLink link in gridLinks)
            {
                LinkControlSet linkCtrlSet = CreateLink(ps, cellToControlMap, link);
                if (linkCtrlSet != null)
                {
                    SetLinkBinding(ps, linkCtrlSet, link.NodeLink);
                    linkCtrlSets.Add(linkCtrlSet);
                }
            }

            //
            // Add to canvas
            //
            foreach (var controlSet in linkCtrlSets)
            {
                // The shapes of all links go in first, and every label container follows in a
                // second loop, so no line can cover any label.
                finalSurface.Children.Add(controlSet.BackgroundPath);
                finalSurface.Children.Add(controlSet.LinkPath);
                finalSurface.Children.Add(controlSet.ActiveLinkPath);
            }
            //
            // Add label clipping container on top of lines
            //
            foreach (var controlSet in linkCtrlSets)
            {
                finalSurface.Children.Add(controlSet.LabelClippingContainer);
            }

            return linkCtrlSets;

        }

        /// <summary>
        /// Picks a drawing routine by the link's orientation. For a secondary link it also works
        /// out the point where the link should merge into its main link.
        /// </summary>
        private static LinkControlSet CreateLink(PlotterSettings ps, Dictionary<GridCell, FrameworkElement> cellToControlMap, GridCellLink link)
        {
            LinkControlSet linkCtrlSet = null;

            // A value left at (0,0) means there is no merge. CreateLinkControlSet only bends
            // towards this point when X is greater than zero.
            Point endOfParallelLink = new Point();

            //
            // If this is a secondary link, determine the X,Y of the end of primary link
            //
            if (ps.SecondaryLinkFilter != null && ps.SecondaryLinkFilter.Test(link.NodeLink.VisualizerNodeLinkRefernce.LinkData))
            {
                // The first grid link that the filter accepts as the main link for this one is
                // used. If none matches, endOfParallelLink stays at (0,0).
                var mainLink = ps.GridLinks.FirstOrDefault(x => { return ps.SecondaryLinkFilter.IsMainLinkForSecondary(x.NodeLink.VisualizerNodeLinkRefernce.LinkData, link.NodeLink.VisualizerNodeLinkRefernce.LinkData); });
                // If the main link has a destination cell, the merge point is its input socket. If
                // it has only a source cell, the merge point is the tip of its stub,
                // PartialLinkLenght to the right of its output socket.
                if (mainLink != null && mainLink.DestinationCell != null)
                {
                    FrameworkElement ui = cellToControlMap[mainLink.DestinationCell];
                    endOfParallelLink = LinkEnd_XY(mainLink, ui);
                }
                else if (mainLink != null && mainLink.SourceCell != null)
                {
                    FrameworkElement ui = cellToControlMap[mainLink.SourceCell];
                    Point p = LinkStart_XY(mainLink, ui);
                    endOfParallelLink.X = p.X + Defaults.CellSize.PartialLinkLenght;
                    endOfParallelLink.Y = p.Y;
                }
            }

            // Every orientation other than partial and straight is drawn as a routed polyline
            // through grid lanes. Both cells must then be in the map, or the indexer throws.
            if (link.Orientation != LinkOrientation.PartialConnect && link.Orientation != LinkOrientation.StarighConnect)
            {
                FrameworkElement srcUI = cellToControlMap[link.SourceCell];
                FrameworkElement dstUI = cellToControlMap[link.DestinationCell];
                linkCtrlSet = CreateUpLinkPath(link, srcUI, dstUI, endOfParallelLink);
            }
            else if(link.Orientation == LinkOrientation.StarighConnect)
            {
                FrameworkElement srcUI = cellToControlMap[link.SourceCell];
                FrameworkElement dstUI = cellToControlMap[link.DestinationCell];
                linkCtrlSet = CreateStraightLinkPath(link, srcUI, dstUI, endOfParallelLink);
            }
            else if (link.Orientation == LinkOrientation.PartialConnect)
            {
                FrameworkElement srcUi = null;
                FrameworkElement dstUi = null;
                FrameworkElement partUi = null;

                // A partial link has only one end on the grid. The icon shows the node at the
                // missing end using its inline template. When that template is null, no icon is
                // made.
                if (link.SourceCell != null)
                {
                    srcUi = cellToControlMap[link.SourceCell];

                    DataTemplate partDataTemplate = ps.SymbolProvider.GetInlineNodeTemplate(link.NodeLink.Destination.Node.NodeData);
                    if (partDataTemplate != null)
                    {
                        partUi = new ContentControl
                        {
                            Width = Defaults.CellSize.PartialLinkIconMaxWidth,
                            Height = Defaults.CellSize.PartialLinkIconMaxHeight,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            ContentTemplate = partDataTemplate,
                            Content = link.NodeLink.Destination.Node.NodeData,
                        };
                    }
                }

                // When both cells are set, this branch runs second, and its icon replaces the one
                // built for the source side.
                if (link.DestinationCell != null)
                {
                    dstUi = cellToControlMap[link.DestinationCell];

                    DataTemplate partDataTemplate = ps.SymbolProvider.GetInlineNodeTemplate(link.NodeLink.Source.Node.NodeData);

                    if (partDataTemplate != null)
                    {
                        partUi = new ContentControl
                        {
                            Width = Defaults.CellSize.PartialLinkIconMaxWidth,
                            Height = Defaults.CellSize.PartialLinkIconMaxHeight,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            HorizontalContentAlignment = HorizontalAlignment.Right,
                            ContentTemplate = partDataTemplate,
                            Content = link.NodeLink.Source.Node.NodeData,
                        };
                    }
                }


                // The icon is added to the canvas here, ahead of this link's shapes. It is not
                // part of the returned control set.
                if (partUi != null)
                {
                    ps.PlotSufrace.Children.Add(partUi);
                }

                linkCtrlSet = CreatePartialLinkPath(link, srcUi, dstUi, partUi, endOfParallelLink);
            }

            return linkCtrlSet;
        }

        private static LinkControlSet CreateStraightLinkPath(GridCellLink link, FrameworkElement srcUI, FrameworkElement dstUI, Point derailEnd)
        {
            Point start = LinkStart_XY(link, srcUI);
            Point end = LinkEnd_XY(link, dstUI);

            // A straight link is drawn straight only when both sockets are at the same height.
            // Otherwise it falls back to the routed path, which returns null unless the route has
            // one or three entries.
            if (start.Y != end.Y)
            {
                return CreateUpLinkPath(link, srcUI, dstUI, derailEnd);
            }

            PolyLineSegment polySegments = new PolyLineSegment();
            polySegments.Points.Add(start);
            polySegments.Points.Add(end);

            return CreateLinkControlSet(start, polySegments, derailEnd);
        }

        private static LinkControlSet CreatePartialLinkPath(GridCellLink link, FrameworkElement srcUI, FrameworkElement dstUI, FrameworkElement icon, Point derailEnd)
        {
            bool arrowHead = true;

            Point start = default(Point);
            Point end = default(Point);

            // When the destination is known, the stub ends at its input socket and starts
            // PartialLinkLenght to the left of it. Otherwise the stub starts at the source output
            // and runs right. If neither cell is set, both points stay at (0,0).
            if (dstUI != null)
            {
                end = LinkEnd_XY(link, dstUI);
                start.X = end.X - Defaults.CellSize.PartialLinkLenght;
                start.Y = end.Y;
            }
            else if (srcUI != null)
            {
                start = LinkStart_XY(link, srcUI);
                end.X = start.X + Defaults.CellSize.PartialLinkLenght;
                end.Y = start.Y;
            }

            if (icon != null)
            {
                // For a destination stub the icon sits left of the stub's start; for a source stub
                // it sits right of the stub's end. In both cases it is centred on the line. Only a
                // source stub with an icon loses its arrow head, which also moves its label to the
                // stub's start.
                if (dstUI != null)
                {
                    double lt = start.X - icon.Width;
                    double tp = start.Y - icon.Height / 2;
                    icon.Margin = new Thickness(lt, tp, 0, 0);
                }
                else if (srcUI != null)
                {
                    double lt = end.X;
                    double tp = end.Y - icon.Height / 2;
                    icon.Margin = new Thickness(lt, tp, 0, 0);
                    arrowHead = false;
                }
            }

            PolyLineSegment polySegments = new PolyLineSegment();
            polySegments.Points.Add(start);
            polySegments.Points.Add(end);

            return CreateLinkControlSet(start, polySegments, derailEnd, arrowHead);
        }

        private static LinkControlSet CreateUpLinkPath(GridCellLink link, FrameworkElement srcUI, FrameworkElement dstUI, Point derailEnd)
        {
            Point start = LinkStart_XY(link, srcUI);
            Point end = LinkEnd_XY(link, dstUI);

            //
            // Adjust start and end incase hint is provided
            //
            if (link.PlotHint < 0)
            {
                // A negative hint raises the start socket by its size, and a positive hint lowers
                // the end socket. For example, a hint of -4 moves a start at Y 120 to 116. Any one
                // hint moves only one end.
                start.Y += link.PlotHint;
            }
            if (link.PlotHint > 0)
            {
                end.Y += link.PlotHint;
            }

            Point[] middlePoints = CalculatePolySegments(link.Orientation, link.RouteList, start, end);

            // A null route means the link can't be drawn. The null passes back through CreateLink
            // to CreateLinks, which skips the link.
            if (middlePoints == null)
            {
                return null;
            }

            PolyLineSegment polySegments = new PolyLineSegment();
            polySegments.Points.Add(start);
            foreach (var p in middlePoints)
            {
                polySegments.Points.Add(p);
            }
            polySegments.Points.Add(end);

            return CreateLinkControlSet(start, polySegments, derailEnd);
        }

        private static Point LinkStart_XY(GridCellLink link, FrameworkElement ui)
        {
            Point pt = new Point();
            // Output sockets are on the block's right edge. Socket slots stack down from the
            // block's top, one LinkSocketHeight each, with the order counted from 1 and shifted by
            // the cell's offset. Example: order 2, offset 1, socket height 12 and centre 6 give
            // top + 2*12 + 6 = top + 30.
            pt.X = ui.Margin.Left + ui.Width;
            pt.Y = ui.Margin.Top + (link.SourceLinkOrder + link.SourceCell.OutputLinksOffset - 1) * Defaults.CellSize.LinkSocketHeight;
            pt.Y += Defaults.CellSize.LinkSocketLengthCenter;
            return pt;
        }

        private static Point LinkEnd_XY(GridCellLink link, FrameworkElement ui)
        {
            Point pt = new Point();
            // Input sockets stack the same way as in LinkStart_XY, but on the block's left edge
            // and with the destination order and input offset.
            pt.X = ui.Margin.Left;
            pt.Y = ui.Margin.Top + (link.DestinationLinkOrder + link.DestinationCell.InputLinksOffset - 1) * Defaults.CellSize.LinkSocketHeight;
            pt.Y += Defaults.CellSize.LinkSocketLengthCenter;
            return pt;
        }

        private static Point[] CalculatePolySegments(LinkOrientation orientation, IEnumerable<Tuple<GridPath, int>> routeList, Point start, Point end)
        {
            // Only two route shapes are handled: one entry (a single vertical lane) or three
            // entries (vertical, horizontal, vertical). Any other count returns null. The result
            // holds count+1 bend points, which callers place between their own start and end
            // points.
            if (routeList.Count() != 1 && routeList.Count() != 3)
            {
                return null;
            }

            Point[] points = new Point[routeList.Count() + 1];

            IEnumerable<Tuple<GridPath, int>> verticalSegs = routeList.Where(x => { return x.Item1.Direction == GridPathDirection.Vertical; });
            //
            // Setting up lanes for self and loop link. Based on Index(col/row). Higher Column & Higher row get drawn first / near to link.
            // Lower column lower row gets drawn last / far from link.
            //
            if (orientation == LinkOrientation.SelfLoopConnect || orientation == LinkOrientation.LoopConnect)
            {
                verticalSegs = verticalSegs.OrderByDescending(x => { return x.Item1.Index; });
            }
            else
            {
                verticalSegs = verticalSegs.OrderBy(x => { return x.Item1.Index; });
            }

            // Loop and reverse orientations sort vertical entries by descending column index, so
            // the first leg, which leaves the source's right edge, uses the higher-indexed
            // vertical path. All other orientations sort ascending.
            if (orientation == LinkOrientation.SelfLoopConnect || orientation == LinkOrientation.LoopConnect ||
                orientation == LinkOrientation.ReverseUpConnect || orientation == LinkOrientation.ReverseDownConnect)
            {
                verticalSegs = verticalSegs.OrderByDescending(x => { return x.Item1.Index; });
            }
            else
            {
                verticalSegs = verticalSegs.OrderBy(x => { return x.Item1.Index; }); 
            }

            IEnumerable<Tuple<GridPath, int>> horizontalSegs = routeList.Where(x => { return x.Item1.Direction == GridPathDirection.Horizontal; });

            if (routeList.Count() == 1)
            {
                // The single entry must be a vertical path, because First throws on an empty
                // sequence. Lane numbers start at 1, so the lane centre is the path's start plus
                // (lane-1) lane widths plus the centre offset. Example: a path at 300, lane 2,
                // width 10 and centre 5 give 315.
                Tuple<GridPath, int> gp1Dir = verticalSegs.First();
                Point p1 = new Point();
                p1.X = gp1Dir.Item1.TopLeftInPixels + (gp1Dir.Item2 - 1) * Defaults.LaneSize.BackgroundWidth + Defaults.LaneSize.BackgroundWidthCenter;
                p1.Y = start.Y;

                Point p2 = new Point();
                p2.X = p1.X;
                p2.Y = end.Y;

                points[0] = p1;
                points[1] = p2;
            }
            else if (routeList.Count() == 3)
            {
                // With three legs, the line drops along the first vertical lane to a horizontal
                // lane, crosses along it, then runs along the last vertical lane to the end
                // height. A horizontal path's TopLeftInPixels is a Y value, so the same lane
                // formula gives p2.Y.
                Tuple<GridPath, int> gp1Dir = verticalSegs.First();
                Tuple<GridPath, int> gp2Dir = horizontalSegs.First();
                Tuple<GridPath, int> gp3Dir = verticalSegs.Last();

                Point p1 = new Point();
                p1.X = gp1Dir.Item1.TopLeftInPixels + (gp1Dir.Item2 - 1) * Defaults.LaneSize.BackgroundWidth + Defaults.LaneSize.BackgroundWidthCenter;
                p1.Y = start.Y;

                Point p2 = new Point();
                p2.X = p1.X;
                p2.Y = gp2Dir.Item1.TopLeftInPixels + (gp2Dir.Item2 - 1) * Defaults.LaneSize.BackgroundWidth + Defaults.LaneSize.BackgroundWidthCenter;

                Point p3 = new Point();
                p3.X = gp3Dir.Item1.TopLeftInPixels + (gp3Dir.Item2 - 1) * Defaults.LaneSize.BackgroundWidth + Defaults.LaneSize.BackgroundWidthCenter;
                p3.Y = p2.Y;

                Point p4 = new Point();
                p4.X = p3.X;
                p4.Y = end.Y;

                points[0] = p1;
                points[1] = p2;
                points[2] = p3;
                points[3] = p4;
            }

            return points;
        }

        private static void SetLinkBinding(PlotterSettings ps, LinkControlSet ctrlSet, GraphNodeLink link)
        {
            // The link data becomes the tooltip and the DataContext of the label and both bound
            // paths, so the provider's bindings resolve against it.
            VisualizerNodeLinkData linkData = link.VisualizerNodeLinkRefernce;
            ctrlSet.SetLinkData(ps.LinkBindingProvider.GetLinkBrushHint(linkData));

            DataTemplate linkTipTemplate = ps.LinkBindingProvider.GetLinkToolTipTemplate();
            // Without a template, the raw data object is the tooltip content. With a template, one
            // ToolTip instance is shared by all four elements.
            if (linkTipTemplate == null)
            {
                ToolTipService.SetToolTip(ctrlSet.BackgroundPath, linkData);
                ToolTipService.SetToolTip(ctrlSet.LinkPath, linkData);
                ToolTipService.SetToolTip(ctrlSet.ActiveLinkPath, linkData);
                ToolTipService.SetToolTip(ctrlSet.LinkLabel, linkData);
            }
            else
            {
                ToolTip tip = new ToolTip();
                tip.ContentTemplate = linkTipTemplate;
                tip.Content = linkData;
                ToolTipService.SetToolTip(ctrlSet.BackgroundPath, tip);
                ToolTipService.SetToolTip(ctrlSet.LinkPath, tip);
                ToolTipService.SetToolTip(ctrlSet.ActiveLinkPath, tip);
                ToolTipService.SetToolTip(ctrlSet.LinkLabel, tip);
            }

            ctrlSet.LinkLabel.DataContext = linkData;
            ctrlSet.LinkLabel.SetBinding(TextBlock.TextProperty, ps.LinkBindingProvider.GetLinkTextBinding());
            ctrlSet.LinkLabel.Foreground = ps.LinkBindingProvider.GetLinkTextBrush();

            ctrlSet.LinkPath.DataContext = linkData;
            ctrlSet.LinkPath.SetBinding(Shape.StrokeProperty, ps.LinkBindingProvider.GetLinkColorBinding());
            ctrlSet.LinkPath.SetBinding(Shape.FillProperty, ps.LinkBindingProvider.GetLinkColorBinding());
            ctrlSet.LinkPath.SetBinding(Shape.StrokeDashArrayProperty, ps.LinkBindingProvider.GetLinkDashBinding());

            ctrlSet.ActiveLinkPath.DataContext = linkData;
            ctrlSet.ActiveLinkPath.SetBinding(Shape.StrokeProperty, ps.LinkBindingProvider.GetLinkColorBinding());
            ctrlSet.ActiveLinkPath.SetBinding(Shape.FillProperty, ps.LinkBindingProvider.GetLinkColorBinding());
            // The visibility of the active path comes from the provider's binding, so it follows
            // the link data rather than being fixed here.
            ctrlSet.ActiveLinkPath.SetBinding(UIElement.VisibilityProperty, ps.LinkBindingProvider.GetLinkActiveBinding());
        }

        //
        // Create full set of GUI elements to draw line.
        //
        private static LinkControlSet CreateLinkControlSet(Point start, PolyLineSegment segments, Point derailEnd, bool arrowHead = true)
        {
            Path linkPath = null;
            Path backgroundPath;
            TextBlock linkLabel = null;
            ContentPresenter clippingContainer = null;

            //
            // Determine end of link
            //
            PolyLineSegment linkSegments = new PolyLineSegment();
            PolyLineSegment linkHeadSegs = new PolyLineSegment();

            // Every point except the last forms the line body. The last point is left out because
            // a separate short head path draws the end.
            for (int i = 0; i < segments.Points.Count() - 1; i++)
            {
                Point p = segments.Points[i];
                linkSegments.Points.Add(p);
            }

            Point end = segments.Points.Last();
            Point labelBase = end;
            // A merge point bends the end. 18 pixels before the socket, the line turns vertically
            // to the merge height and then runs to the merge point. The passed segments object is
            // rewritten the same way, so the full route it holds ends at the merge point too. The
            // label still uses the original end.
            if (derailEnd.X > 0)
            {
                linkSegments.Points.Add(new Point(end.X - 18, end.Y));
                linkSegments.Points.Add(new Point(end.X - 18, derailEnd.Y));
                segments.Points.RemoveAt(segments.Points.Count() - 1);
                segments.Points.Add(new Point(end.X - 18, end.Y));
                segments.Points.Add(new Point(end.X - 18, derailEnd.Y));
                segments.Points.Add(derailEnd);
                end = derailEnd;
            }
            // The body ends at end.X-17, while the head starts at end.X-18, so the two paths
            // overlap by one pixel. Example: an end at X 200 gives a body ending at 183, a head
            // from 182 to 190 and an arrow tip at 196.
            linkSegments.Points.Add(new Point(end.X - 18 + 1, end.Y));
            linkHeadSegs.Points.Add(new Point(end.X - 18, end.Y));

            if (arrowHead == true)
            {
                linkHeadSegs.Points.Add(new Point(end.X - 10, end.Y));
            }
            else
            {
                linkHeadSegs.Points.Add(end);
            }

            Point lstart = linkSegments.Points.First();
            Point lend = linkHeadSegs.Points.Last();

            PathFigure arrowPathFigure = null;
            //
            // Arrow curve / arrowHead
            //
            if (arrowHead == true)
            {
                // The arrow is a filled figure. It starts at the head's end, runs 6 pixels
                // forward, rises 3 pixels back at the start X, and closes on the head's end.
                arrowPathFigure = new PathFigure();
                PolyLineSegment arrowSegments = new PolyLineSegment();

                arrowPathFigure.StartPoint = lend;
                arrowSegments.Points.Add(new Point(lend.X + 6, lend.Y));
                arrowSegments.Points.Add(new Point(lend.X, lend.Y - 3));
                arrowSegments.Points.Add(new Point(lend.X, lend.Y));
                arrowPathFigure.Segments.Add(arrowSegments);
                arrowPathFigure.IsFilled = true;

                lend.X = lend.X + 10;
            }

            PathFigure linkHeadPathFigure = new PathFigure();

            linkHeadPathFigure.StartPoint = linkHeadSegs.Points.First();
            linkHeadPathFigure.Segments.Add(linkHeadSegs);
            linkHeadPathFigure.IsFilled = false;

            PathGeometry headPathGeometry = new PathGeometry();
            headPathGeometry.Figures.Add(linkHeadPathFigure);
            if (arrowPathFigure != null)
            {
                headPathGeometry.Figures.Add(arrowPathFigure);
            }

            // This path carries only the head and the arrow figure. The body from start goes into
            // backgroundPath below, and both use the lane stroke width.
            linkPath = new Path();
            linkPath.Data = headPathGeometry;

            linkPath.StrokeMiterLimit = 10;
            linkPath.StrokeLineJoin = PenLineJoin.Miter;
            linkPath.Stretch = Stretch.None;
            linkPath.StrokeThickness = Defaults.LaneSize.Width;
            linkPath.Fill = null;
            linkPath.UseLayoutRounding = false;

            PathFigure linkPathFigure = new PathFigure();

            linkPathFigure.StartPoint = start;
            linkPathFigure.Segments.Add(linkSegments);
            linkPathFigure.IsFilled = false;

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(linkPathFigure);

            backgroundPath = new Path();
            backgroundPath.Data = pathGeometry;
            backgroundPath.StrokeMiterLimit = 10;
            backgroundPath.StrokeLineJoin = PenLineJoin.Miter;
            backgroundPath.Stretch = Stretch.None;
            backgroundPath.StrokeThickness = Defaults.LaneSize.Width;
            backgroundPath.Fill = null;
            backgroundPath.UseLayoutRounding = false;

            //
            // Create label
            //
            linkLabel = new TextBlock();
            linkLabel.FontSize = Defaults.LabelSize.FontSize;
            linkLabel.TextWrapping = TextWrapping.NoWrap;
            linkLabel.MaxWidth = Defaults.LabelSize.Width;

            double labelLeft = 0;
            double labelTop = 0;

            // With an arrow, the label ends 2 pixels left of the original end, sits just below the
            // line and is right-aligned. Without an arrow, it starts 2 pixels right of, and just
            // below, the line's first point.
            if (arrowHead == true)
            {
                labelLeft = labelBase.X - (Defaults.LabelSize.Width + 2);
                labelTop = labelBase.Y + 2;
                linkLabel.TextAlignment = TextAlignment.Right;
                linkLabel.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else
            {
                labelLeft = lstart.X + 2;
                labelTop = lstart.Y + 2;
                linkLabel.TextAlignment = TextAlignment.Left;
                linkLabel.HorizontalAlignment = HorizontalAlignment.Left;
            }

            // The label sits in a presenter of fixed width LabelSize.Width. The text has the same
            // MaxWidth and no wrapping, so it stays on one line.
            clippingContainer = new ContentPresenter();
            clippingContainer.Margin = new Thickness(labelLeft, labelTop, 0, 0);
            clippingContainer.Width = Defaults.LabelSize.Width;
            clippingContainer.Content = linkLabel;

            //
            // Background path which is always visible
            //
            PathFigure backLightPathFigure = new PathFigure();

            backLightPathFigure.StartPoint = start;
            backLightPathFigure.Segments.Add(segments);

            PathGeometry backLightPathGeometry = new PathGeometry();
            backLightPathGeometry.Figures.Add(backLightPathFigure);

            // This wide path follows the whole route, including any merge bend, at the lane
            // background width using the palette's transparent brush.
            Path backgroundLightPath = new Path();
            backgroundLightPath.Data = backLightPathGeometry;
            backgroundLightPath.Stroke = Defaults.Palette.TransparentBrush;
            backgroundLightPath.StrokeThickness = Defaults.LaneSize.BackgroundWidth;
            backgroundLightPath.Fill = null;

            return new LinkControlSet(backgroundLightPath, backgroundPath, linkPath, linkLabel, clippingContainer);
        }

        /// <summary>
        /// Holds one row's layout from Execute: the horizontal path below the row, the tallest
        /// block height, and the top Y shared by the row's blocks.
        /// </summary>
        private class RowDimension
        {
            public int MaxCellHeight { get; set; }
            public GridPath Path { get; set; }
            public int Cell_Top_Coordinate { get; set; }
        }
        /// <summary>
        /// Holds one column's layout from Execute: the vertical path to its right, the fixed cell
        /// width, and the left X shared by the column's blocks.
        /// </summary>
        private class ColumnDimension
        {
            public int MaxCellWidth { get; set; }
            public int VerticalPathWidth { get; set; }
            public GridPath Path { get; set; }
            public int Cell_Left_Coordinate { get; set; }
        }
    }
}
