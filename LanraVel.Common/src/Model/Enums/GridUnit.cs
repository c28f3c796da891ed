/*
 * Three grid sizing units, numbered implicitly 0 to 2: Pixels, Stars, Auto.
 */
namespace LanraVel.Common.Model.Enums
{
    public enum GridUnit
    {
        Pixels,
        Stars,
        Auto
    }
}
