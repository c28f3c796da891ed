namespace LanraVel.Client.Common.Services.RestObjects.Waessernetz
{
    /// <summary>
    /// GeoJSON answer of the water network service (JSON names kept as sent).
    /// </summary>
    public class Rootobject
    {
        public Feature[] features { get; set; }
    }

    public class Feature
    {
        public Properties properties { get; set; }
    }

    public class Properties
    {
        public long routenr { get; set; }
        public string nameur { get; set; }
    }
}
