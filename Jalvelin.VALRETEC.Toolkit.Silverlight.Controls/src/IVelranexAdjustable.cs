namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// A control whose presses adjust a value step by step (VelranexAdjustDirection).
    /// </summary>
    public interface IVelranexAdjustable
    {
    }
}
