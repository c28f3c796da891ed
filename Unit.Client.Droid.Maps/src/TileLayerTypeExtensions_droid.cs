using Android.Gms.Maps;
using Unit.Common.Model.Map.Layers.Tile;

namespace Unit.Client.Droid.Maps
{
    public static class TileLayerTypeExtensions_droid
    {
        /// <summary>
        /// The device's own base maps: Native1 plan, Native2 satellite, Native3 hybrid, Native4
        /// relief, Google the plan; any other type has no base map.
        /// </summary>
        public static int ToAndroidMapType(this TileLayerType tileLayerType)
        {
            switch (tileLayerType)
            {
                case TileLayerType.Native1:
                case TileLayerType.Google:
                    return GoogleMap.MapTypeNormal;
                case TileLayerType.Native2:
                    return GoogleMap.MapTypeSatellite;
                case TileLayerType.Native3:
                    return GoogleMap.MapTypeHybrid;
                case TileLayerType.Native4:
                    return GoogleMap.MapTypeTerrain;
                default:
                    return GoogleMap.MapTypeNone;
            }
        }
    }
}
