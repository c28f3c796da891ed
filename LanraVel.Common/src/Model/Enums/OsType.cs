 /*
  * Device operating systems; Unknown is 0, the default of an unset field.
  */
 namespace LanraVel.Common.Model.Enums
{
    public enum OsType
    {
        Unknown = 0,
        iOS = 1,
        Android = 2,
        Windows = 3,
        Other = 4
    }
}
