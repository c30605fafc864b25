/*
 * Lays out small graphs by chaining the layout stages by hand: node map, path generation, path
 * selection, grid and grid links. Each stage takes the previous stage's generated output. The
 * tests then check node cells, link orientations and lane routes. Describe folds a whole layout
 * into one string, so each InlineData case compares the complete result.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    // The layout stages as GraphVisualizer.Execute chains them, up to the plot (which draws WPF).
    public class GraphLayoutTests
    {
        private static GridLinkGenerator Layout(string links, out GraphGrid grid, out Dictionary<string, GraphNode> nodes)
        {
            var data = new Dictionary<string, object>();
            // Each token is two letters, a source and a destination: "AB BC" gives A→B and B→C.
            // The data dictionary hands back the first string made for each letter, so every link
            // naming that node passes the same object instance.
            var vizLinks = links.Split(' ').Select(l => new VisualizerNodeLinkData(
                data.TryGetValue(l.Substring(0, 1), out var s) ? s : data[l.Substring(0, 1)] = l.Substring(0, 1),
                data.TryGetValue(l.Substring(1, 1), out var d) ? d : data[l.Substring(1, 1)] = l.Substring(1, 1))).ToList();
            var map = new GraphMapGenerator();
            map.Execute(vizLinks);
            var paths = new GraphPathGenerator();
            paths.Execute(map.GeneratedNodeMap, null);
            var selector = new GraphPathSelector();
            selector.Execute(paths.GeneratedGraphPaths);
            var gridGen = new GridGenerator();
            gridGen.Execute(selector.SelectedGraphPaths);
            var linkGen = new GridLinkGenerator();
            linkGen.Execute(gridGen.GeneratedGraphGrid, map.GeneratedNodeLinks, null, null);
            grid = gridGen.GeneratedGraphGrid;
            // ToDictionary needs each node's NodeData to be a distinct string; one node per letter
            // satisfies that.
            nodes = map.GeneratedNodeMap.Values.ToDictionary(n => (string)n.NodeData);
            return linkGen;
        }

        // Each node as "name(row,column)", each link as "from>to:Orientation".
        private static string Describe(string links)
        {
            var linkGen = Layout(links, out var grid, out var nodes);
            // Nodes are sorted by name, and each cell's Vertex is appended as text, giving entries
            // such as "A(1,1)".
            return string.Join(" ", nodes.OrderBy(n => n.Key).Select(n => n.Key + grid.Find(n.Value).Vertex)) + " | " +
                string.Join(" ", linkGen.GridLinks.Select(l => l.NodeLink.Source.Node.NodeData + ">" + l.NodeLink.Destination.Node.NodeData + ":" + l.Orientation));
        }

        [Theory]
        [InlineData("AB BC", "A(1,1) B(1,2) C(1,3) | A>B:StarighConnect B>C:StarighConnect")]
        [InlineData("AB AC", "A(1,1) B(1,2) C(2,2) | A>B:StarighConnect A>C:DownConnect")]
        [InlineData("AB AC BD CD", "A(1,1) B(1,2) C(2,2) D(1,3) | A>B:StarighConnect A>C:DownConnect B>D:StarighConnect C>D:UpConnect")]
        [InlineData("AB BC CA", "A(1,1) B(1,2) C(1,3) | A>B:StarighConnect B>C:StarighConnect C>A:LoopConnect")]
        [InlineData("AB BB", "A(1,1) B(1,2) | A>B:StarighConnect B>B:SelfLoopConnect")]
        [InlineData("AB BC AC", "A(1,1) B(1,2) C(1,3) | A>B:StarighConnect A>C:JumpConnect B>C:StarighConnect")]
        public void LaysOutCellsAndOrientations(string links, string expected)
        {
            // For "AB AC", A takes row 1 column 1, and B and C share column 2 in rows 1 and 2, so
            // A>C is a DownConnect. Orientation names are compared exactly as the enum spells
            // them.
            Assert.Equal(expected, Describe(links));
        }

        [Fact]
        public void LoopsRouteRoundTheRowBelow()
        {
            var loop = Layout("AB BC CA", out _, out _).GridLinks.Single(l => l.Orientation == LinkOrientation.LoopConnect);
            // Each route step is the first letter of the path direction, the path index and, after
            // a colon, the lane. The loop C>A runs down V3, across V0 in lane 5, and back in
            // through H1.
            Assert.Equal("V3:1 V0:5 H1:1", string.Join(" ", loop.RouteList.Select(r => r.Item1.Direction.ToString()[0] + "" + r.Item1.Index + ":" + r.Item2)));
            var self = Layout("AB BB", out _, out _).GridLinks.Single(l => l.Orientation == LinkOrientation.SelfLoopConnect);
            Assert.Equal("V2:1 V1:5 H1:1", string.Join(" ", self.RouteList.Select(r => r.Item1.Direction.ToString()[0] + "" + r.Item1.Index + ":" + r.Item2)));
        }

        // A cell's reverse up and self loop outputs leave through the same vertical path, each in a lane of its own.
        [Fact]
        public void ACellsLoopOutputsTakeLanesOfTheirOwn()
        {
            // B's outputs are B>C and B>B. Their first steps share vertical path V3 but sit in
            // lanes 1 and 2.
            var fromB = Layout("EC AC CE CA CD BC CB BB", out _, out _).GridLinks.Where(l => (string)l.NodeLink.Source.Node.NodeData == "B");
            Assert.Equal(new[] { "V3:1", "V3:2" }, fromB.Select(l => l.RouteList.First()).Select(r => r.Item1.Direction.ToString()[0] + "" + r.Item1.Index + ":" + r.Item2).OrderBy(r => r));
        }

        // Paths are sized by the links that route through them, so every lane a link takes exists.
        [Fact]
        public void BusyGraphsRouteEveryLinkInsideItsPaths()
        {
            var linkGen = Layout("CI IG DE ED CF DF DC IF CG CD GC", out _, out _);
            // Every lane a route uses must lie between 1 and the lane count of the path it
            // crosses.
            Assert.All(linkGen.GridLinks.SelectMany(l => l.RouteList), r => Assert.InRange(r.Item2, 1, r.Item1.Lanes.Length));
        }
    }
}
