namespace LanraVel.Client.Common.Domain.Manager.FormDefinition
{
    /// <summary>
    /// Status of the synchronisation of the form with the server
    /// </summary>
    public enum UpdateStatus
    {
        /// <summary>
        /// the status of the synchro is unknown  (just after the creation of app)
        /// </summary>
        Unknown,

        /// <summary>
        /// The Form in SQlite is already up to date with the one on the server
        /// </summary>
        AlreadyUpToDate,

        /// <summary>
        /// The Form contains new informations and has been updated successfully
        /// </summary>
        Updated,

        /// <summary>
        /// An error occurred while synchronising
        /// </summary>
        UpdateFailed,

        /// <summary>
        /// The synchronisation is over
        /// </summary>
        Done
    }
}
