/*
 * Lists which keyboard event, key down or key up, a KeyTrigger listens to.
 */
namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Interactions
{
    public enum KeyTriggerFiredOn
    { 
        KeyDown,
        KeyUp
    }
}
