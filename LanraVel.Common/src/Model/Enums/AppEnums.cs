namespace LanraVel.Common.Model.Enums
{
    public enum AuthorizationStatus
    {
        Undefined,
        NotDefined = Undefined,
        // a device created locally, not yet known to the server
        New = Undefined,
        WaitingForUserApproval,
        Authorized,
        Authenticated = Authorized,
        Blocked,
        // the server knows the user but not this device
        NewDevice,
        NotLinked
    }

    /// <summary>
    /// The values are numbered by position, so adding a value in the middle shifts every stored
    /// number after it.
    /// </summary>
    public enum ChangeState
    {
        Unkwnown,
        New,
        Updated,
        UpToDate,
        Obsolete,
        ToDelete,
        Deleted,
        Conflict,
        Update = Updated,
        Delete = Deleted,
        Remove = Deleted
    }

    public enum AppLogLevel
    {
        None,
        Info,
        Full
    }
}
