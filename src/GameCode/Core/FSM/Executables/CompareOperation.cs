/*
 * Kinds of comparison between two values, such as greater-or-equal.
 */
namespace JalroRen.MathSpace
{
    public enum CompareOperation
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }
}
