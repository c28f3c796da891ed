namespace LanraVel.Client.Common.ViewModels
{
    /// <summary>
    /// Names of the stamps kept in the local store: LastVersion is the data version the stored
    /// data was last migrated to.
    /// </summary>
    public class DataTimeStampStorage
    {
        public int LastVersion { get; set; }
    }
}
