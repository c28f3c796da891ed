namespace LanraVel.Client.Common.Services.RestObjects.GoogleResults
{
    /// <summary>
    /// Answer of the elevation service (JSON names kept as sent).
    /// </summary>
    public class Rootobject
    {
        public Result[] results { get; set; }
        public string status { get; set; }
    }

    public class Result
    {
        public double elevation { get; set; }
    }
}
