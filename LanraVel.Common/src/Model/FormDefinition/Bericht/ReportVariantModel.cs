/*
 * Describes one report variant, with a short name and four localized names, and GetName picks one
 * of those names by language code.
 */
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormDefinition.Bericht
{
    public class ReportVariantModel : BaseModel
    {
        public string ShortName { get; set; }

        public string NameDe { get; set; }

        public string NameEn { get; set; }

        public string NameIt { get; set; }

        public string NameFr { get; set; }

        public string GetName(string codeLanguage)
        {
            // Case is ignored, so 'DE' matches 'de'. Any code other than de, fr or it, such as
            // 'es', returns NameEn, and a null code throws.
            switch (codeLanguage.ToLower())
            {
                case "de":
                    return NameDe;

                case "fr":
                    return NameFr;

                case "it":
                    return NameIt;

                default:
                    return NameEn;
            }
        }
    }
}
