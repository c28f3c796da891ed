namespace LanraVel.Common.Model.Enums
{
    public enum ListSourceType
    {
        // Static, from database
        Static = 0,
        Local = Static,

        WassernetzUri = 1,

        // School subject - sub-subject for example
        Hierachical = 10,

        External = 20,
        Customized = External,
        UserGroup = 30,
        User = 31,
        Wfs = 32
    }
}
