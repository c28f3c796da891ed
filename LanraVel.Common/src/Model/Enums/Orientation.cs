/*
 * Two orientations numbered from 1, so the default 0 matches neither.
 */
namespace LanraVel.Common.Model.Enums
{
    public enum Orientation
    {
        Horizontal = 1,
        Vertical = 2
    }
}
