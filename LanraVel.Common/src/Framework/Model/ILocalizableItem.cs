/*
 * Contract for items that carry a name in four languages and render text for a language code.
 */
namespace LanraVel.Common.Framework.Model
{
    public interface ILocalizableItem
    {
        string NameDe { get; set; }
        string NameFr { get; set; }
        string NameIt { get; set; }
        string NameEn { get; set; }
        string ToString(string languageCode);
    }
}
