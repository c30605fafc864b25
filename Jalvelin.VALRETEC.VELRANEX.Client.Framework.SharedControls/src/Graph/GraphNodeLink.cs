/*
 * Edge between a source endpoint and a destination endpoint. It keeps the input record it was
 * built from, so later stages can reach the caller's link data.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GraphNodeLink
    {
        #region Properties

        public GraphNodeEndPoint Source
        {
            get;
            private set;
        }
        public GraphNodeEndPoint Destination
        {
            get;
            private set;
        }
        public VisualizerNodeLinkData VisualizerNodeLinkRefernce
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public GraphNodeLink(GraphNodeEndPoint source, GraphNodeEndPoint destination, VisualizerNodeLinkData vizNodeLink)
        {
            this.Source = source;
            this.Destination = destination;
            this.VisualizerNodeLinkRefernce = vizNodeLink;
        }

        #endregion

        /// <summary>
        /// Formats both endpoints, and each endpoint in turn formats its node, so the whole chain
        /// appears in one string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", Source, Destination);
        }
    }
}
