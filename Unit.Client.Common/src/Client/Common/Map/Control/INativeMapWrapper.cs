namespace Unit.Client.Common.Map.Control
{
    /// <summary>
    /// The platform side of a UnitMapControl, which relays the native map to the control.
    /// </summary>
    public interface INativeMapWrapper
    {
        double GetZoomLevel();
    }
}
