using System;
namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// Enums<see cref="UserPermission"/> flags defining permissions on a form.
    /// </summary>
    [Flags]
    public enum UserPermission
    {
        /// <summary>
        /// Flags: combine with bitwise OR and test with HasFlag.
        /// </summary>
        None = 0,
        Non = None,
        // no per-user permissions: the form definition decides
        Unset = None,
        Read = 1,
        Write = 2,
        WRITE = Write,
        Update = Write,
        Add = 4,
        Remove = 8,
        Delete = Remove,
        ObservationDelete = Remove,

        WorkflowStepValidation = 0x0020,

        AddChildren = 0x400,
        RemoveChildren = 0x800,
        DeleteChildren = RemoveChildren,

        /// <summary>
        /// 0x7FFF sets bits 0 to 14, covering every named bit as well as unused ones.
        /// </summary>
        All = 0x7FFF,
        Full = All
    }
}
