/*
 * Key and value string pair stored as a BaseModel with an id and timestamps.
 */
namespace LanraVel.Common.Framework.Model
{
    public class KeyValueModel : BaseModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
