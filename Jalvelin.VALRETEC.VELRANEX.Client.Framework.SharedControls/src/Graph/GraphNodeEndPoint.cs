/*
 * One side of a link on a node: its direction, its owning GraphNode and optional endpoint data,
 * plus an Id taken from a counter shared by all endpoints.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GraphNodeEndPoint
    {
        /// <summary>
        /// Starts at -1 and is incremented before use, so ids begin at 0. It is separate from
        /// GraphNode's counter, so a node and an endpoint can carry the same id value.
        /// </summary>
        private static int _idCounter = -1;

        #region Properties

        public int Id
        {
            get;
            private set;
        }
        public EndPointDirection Direction
        {
            get;
            private set;
        }
        public GraphNode Node
        {
            get;
            private set;
        }
        public object EndPointData
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public GraphNodeEndPoint(EndPointDirection direction, GraphNode node, object endPointData)
        {
            _idCounter++;

            this.Id = _idCounter;
            this.Direction = direction;
            this.Node = node;
            this.EndPointData = endPointData;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Id({0}:{1}) {2}:{3}", Id, Direction, Node, EndPointData);
        }
    }
}
