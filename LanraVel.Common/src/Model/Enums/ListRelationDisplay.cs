/*
 * Selects which part of a list entry is shown: id, code or text in one of four languages.
 */
namespace LanraVel.Common.Model.Enums
{
    public enum ListRelationDisplay
    {
        Id = 0,
        Code = 1,
        TextDe = 2,
        TextEn = 3,
        TextFr = 4,
        TextIt = 5
    }
}
