/*
 * Two license kinds numbered from 1, so the default 0 matches neither.
 */
namespace LanraVel.Common.Model.Enums
{
    public enum LicenseType
    {
        Unlimited = 1,
        Individual = 2
    }
}
