namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService
{
    /// <summary>
    /// A part of the client that can dump its inner state into the log on request.
    /// </summary>
    public interface IProbe
    {
        void Dump();
        void DumpData();
    }
}
