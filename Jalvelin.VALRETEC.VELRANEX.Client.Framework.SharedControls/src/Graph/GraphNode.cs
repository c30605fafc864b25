/*
 * Graph vertex that wraps one caller node data object, with an Id and the neighbour lists that
 * GraphMapGenerator fills without duplicates.
 */
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class GraphNode
    {
        /// <summary>
        /// Shared by every GraphNode. It starts at -1 and is incremented before use, so the first
        /// node gets Id 0. Ids keep rising across builds because the counter is never reset.
        /// </summary>
        private static int _idCounter = -1;

        #region Properties

        public int Id
        {
            get;
            private set;
        }

        public object NodeData
        {
            get;
            private set;
        }

        public List<GraphNode> Inputs
        {
            get;
            private set;
        }
        public List<GraphNode> Outputs
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public GraphNode(object nodeData)
        {
            _idCounter++;
            
            this.Id = _idCounter;
            this.NodeData = nodeData;
            this.Inputs = new List<GraphNode>();
            this.Outputs = new List<GraphNode>();
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Id({0}) {1}", Id, NodeData);
        }
    }
}
