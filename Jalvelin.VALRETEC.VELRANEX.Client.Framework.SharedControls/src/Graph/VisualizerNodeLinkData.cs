/*
 * Public input types. VisualizerNodeLinkData describes one link between two caller node objects,
 * optionally through endpoint objects and with link data, and GraphMapGenerator turns a sequence
 * of these into the graph. VisualizerInlineLinkedNode pairs a node data object with a WPF element
 * used as its icon.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    public class VisualizerNodeLinkData
    {
        public object SrcNodeData
        {
            get;
            private set;
        }
        public object SrcEndPointData
        {
            get;
            private set;
        }
        public object DstNodeData
        {
            get;
            private set;
        }
        public object DstEndPointData
        {
            get;
            private set;
        }
        public object LinkData
        {
            get;
            private set;
        }

        /// <summary>
        /// Leaves endpoint data and link data null, so GraphMapGenerator gives each such link fresh
        /// endpoints and never merges it with another. A null node data argument makes the
        /// generator skip the record.
        /// </summary>
        public VisualizerNodeLinkData(object srcNodeData, object dstNodeData)
        {
            this.SrcNodeData = srcNodeData;
            this.DstNodeData = dstNodeData;
        }

        public VisualizerNodeLinkData(object srcNodeData, object dstNodeData, object srcEndPointData, object dstEndPointData, object linkData)
            : this(srcNodeData, dstNodeData)
        {
            this.SrcEndPointData = srcEndPointData;
            this.DstEndPointData = dstEndPointData;
            this.LinkData = linkData;
        }

        public override string ToString()
        {
            // Shows both nodes with their endpoint data, followed by the link data; null values
            // appear as empty text.
            return string.Format("{0}:{1} - {2}:{3}, Link data:{4}", SrcNodeData, SrcEndPointData, DstNodeData, DstEndPointData, LinkData);
        }
    }

    public class VisualizerInlineLinkedNode
    {
        public object NodeData
        {
            get;
            private set;
        }
        public UIElement Icon
        {
            get;
            private set;
        }

        public VisualizerInlineLinkedNode(object nodeData, UIElement icon)
        {
            this.NodeData = nodeData;
            this.Icon = icon;
        }
    }
}
