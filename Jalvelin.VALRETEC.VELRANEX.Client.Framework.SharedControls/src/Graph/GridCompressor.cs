/*
 * Declares an internal class with no fields, methods or behavior.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    class GridCompressor
    {
    }
}
