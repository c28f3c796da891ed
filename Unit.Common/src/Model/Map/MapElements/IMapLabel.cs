using System;

namespace Unit.Common.Model.Map.MapElements
{
    /// <summary>
    /// The text shown beside a map shape; it carries the Id of its shape.
    /// </summary>
    public interface IMapLabel
    {
        Guid Id { get; }
        string Text { get; }
        double Latitude { get; }
        double Longitude { get; }
    }
}
