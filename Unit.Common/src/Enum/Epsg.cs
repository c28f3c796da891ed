namespace Unit.Common.Enum
{
    /// <summary>
    /// Coordinate reference systems; each value is its EPSG code.
    /// </summary>
    public enum Epsg
    {
        Null = 0,
        Wgs84 = 4326,
        WGS84 = Wgs84,
        Lv95 = 2056,
        LV95 = Lv95,
        SwitzLv95 = Lv95,
        CH1903Plus = Lv95,
        Ch1903 = 21781,
        Lambert93 = 2154,
        WebMercator = 3857
    }
}
