namespace LanraVel.Client.Common.Models.Common
{
    /// <summary>
    /// Says why a position is being placed on the map.
    /// </summary>
    public enum PlacementType
    {
        Bezugspunkt,
        EditObject,
        NewObject
    }
}
