namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Result handler delegate type
    /// </summary>
    /// <param name="result">The result.</param>
    public delegate void ResultHandler(OutputResult result);
}
