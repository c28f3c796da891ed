/*
 * Roles are bit flags, so one value can combine several: Author | Reader is 3, and MandantAdmin |
 * GlobalAdministrator is 0x180.
 */
using System;
namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// <see cref="UserRole"/>
    /// </summary>
    [Flags]
    public enum UserRole
    {
        None                  = 0,

        Author                = 0x0001,
        Reader                = 0x0002,
        InfRecipient          = 0x0004,
        InfSupervisor         = 0x0008,
        MandantAdmin          = 0x0080,
        GlobalAdministrator   = 0x0100
    }
}
