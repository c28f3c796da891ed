/*
 * Five priority levels ordered 1 to 5, lowest to highest; 0 means unknown.
 */
namespace LanraVel.Common.Model.Enums
{
    public enum Priority
    {
        Unknown = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Highest = 5
    }
}
