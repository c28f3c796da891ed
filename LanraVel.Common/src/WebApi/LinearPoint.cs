namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// A point given relative to a reference point: U along the axis, V across it, W in height.
    /// </summary>
    public class LinearPoint
    {
        public ReferencePoint RefPoint { get; set; }
        public decimal U { get; set; }
        public decimal V { get; set; }
        public decimal W { get; set; }
    }
}
