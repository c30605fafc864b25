namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// The direction of a spin-button press. The values are what an adjust command takes: 0 steps
    /// up, 1 steps down.
    /// </summary>
    public enum VelranexAdjustDirection
    {
        Increment = 0,
        Decrement = 1
    }
}
