using System;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// A reference point on an axis; AbsoluteCalibratedU is its distance from the axis start.
    /// </summary>
    public class ReferencePoint
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public double AbsoluteCalibratedU { get; set; }
    }
}
