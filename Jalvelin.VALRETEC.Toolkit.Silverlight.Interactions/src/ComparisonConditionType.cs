/*
 * Lists the two comparison modes the conditional selection behaviors evaluate.
 */
namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Interactions
{
    public enum ComparisonConditionType
    { 
        Equal,
        NotEqual
    }
}
