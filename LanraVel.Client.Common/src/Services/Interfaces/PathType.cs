
/*
 * Two path kinds: Relative (value 0) and Absolute (value 1).
 */
namespace LanraVel.Client.Common.Services.Interfaces
{
    public enum PathType
    {
        Relative,
        Absolute
    }
}
