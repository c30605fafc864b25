/*
 * Internal enumerations for the graph builder: lane availability, link orientation, grid path
 * direction, lane preference and endpoint direction. Four of the five start with None, so a
 * default-valued field of those types reads as None, while LaneAvailablity defaults to Available.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    //Graph Builder

    internal enum LaneAvailablity
    {
        Available,      //Can Connect
        Occupied,       //Blocks Connection
        Reserved        //Blocks but Can Connect At Connectors
    }

    internal enum LinkOrientation
    {
        None,
        UpConnect,
        DownConnect,
        StarighConnect,
        PartialConnect,
        JumpConnect,
        ReverseUpConnect,
        LoopConnect,
        SelfLoopConnect,
        ReverseDownConnect,
    };

    internal enum GridPathDirection
    {
        None,
        Horizontal,
        Vertical,

    }

    internal enum LanePreference
    {
        None,
        TopLeft,
        BottomRight,
    }

    internal enum EndPointDirection
    {
        None,
        Source,
        Destination,
    }
}
