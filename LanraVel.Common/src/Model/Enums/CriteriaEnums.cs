/*
 * Comparison operators in numbered groups (equality 0s, ordering 10s, text matching 20s), and the
 * And/Or link between criteria.
 */
namespace LanraVel.Common.Model.Enums
{
    public enum Comparison
    {
        Equals = 0,
        NotEquals = 1,
        GreaterThan = 10,
        LessThan = 11,
        Contains = 20,
        NotContains = 21,
        BeginsWith = 22,
        EndsWith = 23,
        NotBeginsWith = 24,
        NotEndsWith = 25
    }

    public enum CriteriumOperand
    {
        And = 1,
        Or = 2
    }
}
