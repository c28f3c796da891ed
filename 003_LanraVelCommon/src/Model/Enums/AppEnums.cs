namespace LanraVel.Common.Model.Enums
{
    public enum AuthorizationStatus
    {
        Undefined,
        WaitingForUserApproval,
        Authorized,
        Blocked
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
        Conflict
    }

    public enum AppLogLevel
    {
        None,
        Info,
        Full
    }
}
