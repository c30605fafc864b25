namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    /// <summary>
    /// The kinds of work the FlexShell shows in its initialization area.
    /// </summary>
    public enum TaskType
    {
        Connect
    }

    public enum TaskState
    {
        Running,
        Done,
        Failed
    }
}
