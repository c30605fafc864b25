/*
 * Turns a set of node-link records into a graph drawn on a fresh Canvas, which is exposed as View.
 * Execute runs a fixed pipeline: GraphMapGenerator builds a node map and node links,
 * GraphPathGenerator and GraphPathSelector derive and choose paths, GridGenerator lays them on a
 * grid, GridLinkGenerator routes the links, and Plotter draws the result. Initialize must supply
 * the symbol and link providers before Execute, or Execute throws. Each Execute first discards the
 * previous drawing and plotter handle, and after Dispose every public call does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph;
using Defaults = Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph.Defaults;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public class GraphVisualizer : IDisposable
    {
        #region Read Only Obsorbers

        private IVisualizerInlineNodeFilter _inlineNodeFilter;
        private IVisualizerSymbolProvider _symbolProvider;
        private IVisualizerLinkBindingProvider _linkBindingProvider;
        private IVisualizerSecondaryLinkFilter _secondaryLinkFilter;
        /// <summary>
        /// Holds the disposable returned by Plotter.Execute; CleanUp disposes and clears it before
        /// each redraw and on Dispose.
        /// </summary>
        private IDisposable _uiCleanUp;
        private bool _disposed;
        
        /// <summary>
        /// Null until an Execute reaches the plotter; any early return leaves it null because
        /// CleanUp has already cleared it.
        /// </summary>
        public Canvas View { get; private set; }
        #endregion

        #region Public Methods

        public void Initialize(IVisualizerInlineNodeFilter inlineNodeFilter,
                                IVisualizerSecondaryLinkFilter secondaryLinkFilter,
                               IVisualizerSymbolProvider symbolProvider,
                               IVisualizerLinkBindingProvider linkBindingProvider)
        {
            #region Parameter Evaluations
            // After Dispose the new filters and providers are ignored.
            if (_disposed)
                return;
            #endregion

            #region Perpare
            _inlineNodeFilter = inlineNodeFilter;
            _secondaryLinkFilter = secondaryLinkFilter;
            _symbolProvider = symbolProvider;
            _linkBindingProvider = linkBindingProvider;
            #endregion
        }

        public void Execute(IEnumerable<VisualizerNodeLinkData> links)
        {
            #region Parameter Evaluations
            if (_disposed)
                return;

            // Runs before the input checks, so passing null or empty links still clears the
            // previous drawing.
            CleanUp();

            if (links == null || links.Count() == 0)
                return;

            // Only these two are checked; the inline and secondary filters are passed on as given.
            if (_symbolProvider == null || _linkBindingProvider == null)
                throw new Exception("Symbol or Link provider is not initialized");
            #endregion

            #region GenerateNodeMap
            var nodemapGen = new GraphMapGenerator();
            // The node map feeds path generation, and the node links are used again later by
            // GridLinkGenerator.
            nodemapGen.Execute(links);
            #endregion

            #region Generate Graph Path Groups
            var graphPathGen = new GraphPathGenerator();
            graphPathGen.Execute(nodemapGen.GeneratedNodeMap, _inlineNodeFilter);
            #endregion

            #region Select Graph Paths
            var pathSelector = new GraphPathSelector();
            pathSelector.Execute(graphPathGen.GeneratedGraphPaths);

            // No selected paths means nothing to draw, so View stays null.
            if (pathSelector.SelectedGraphPaths.Count() == 0)
                return;
            #endregion

            #region Generate Grid
            var gridGen = new GridGenerator();
            gridGen.Execute(pathSelector.SelectedGraphPaths);

            // A grid with zero rows or zero columns has no cells to plot.
            if (gridGen.GeneratedGraphGrid.MaxRows == 0 || gridGen.GeneratedGraphGrid.MaxColums == 0)
                return;
            #endregion

            #region Generate Grid Links

            var linkGen = new GridLinkGenerator();
            linkGen.Execute(gridGen.GeneratedGraphGrid, nodemapGen.GeneratedNodeLinks, _inlineNodeFilter, _secondaryLinkFilter);
            #endregion

            #region Prepare Data For Plotter
            var plotSettings = new PlotterSettings();
            plotSettings.Grid = gridGen.GeneratedGraphGrid;
            plotSettings.GridLinks = linkGen.GridLinks;
            plotSettings.HorizontalPaths = linkGen.HorizontalPaths;
            plotSettings.VerticalPaths = linkGen.VerticalPaths;
            plotSettings.InlineNode = _inlineNodeFilter;
            plotSettings.SecondaryLinkFilter = _secondaryLinkFilter;
            plotSettings.SymbolProvider = _symbolProvider;
            plotSettings.LinkBindingProvider = _linkBindingProvider;
            #endregion

            IDisposable obsorber;
            // View and the cleanup handle are assigned only after Plotter.Execute returns, so if
            // plotting throws, neither is set.
            plotSettings.PlotSufrace = new Canvas { Background = Defaults.Palette.TransparentBrush };
            obsorber = Plotter.Execute(plotSettings);
            View = plotSettings.PlotSufrace;
            _uiCleanUp = obsorber;
        }

        void CleanUp()
        {
            if (_uiCleanUp != null)
            {
                _uiCleanUp.Dispose();
                _uiCleanUp = null;
            }

            if (View != null)
            {
                // Removes the drawn elements from the old canvas before the reference is dropped.
                View.Children.Clear();
                View = null;
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // Set before CleanUp so a second Dispose returns at once.
            _disposed = true;
            CleanUp();
        }

        #endregion
    }
}
