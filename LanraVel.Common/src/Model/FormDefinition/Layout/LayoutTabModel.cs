/*
 * Describes one tab of a form layout: its position by Order, four localized names with GetName
 * choosing one by language code, and the field placements shown inside it.
 */
using System;
using System.Collections.Generic;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormDefinition.Layout
{
    public class LayoutTabModel : BaseModel
    {
        /// <summary>
        /// Gets or sets the order used in form of the tabs
        /// </summary>
        public int Order { get; set; }

        public string NameDe { get; set; }

        public string NameFr { get; set; }

        public string NameEn { get; set; }

        public string NameIt { get; set; }

        public string GetName(string codeLanguage)
        {
            // Case is ignored. Any code besides de, fr and it, for example 'es', falls back to
            // NameEn, and a null code throws.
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

        public List<LayoutFieldModel> FieldsLayout { get; set; } = new List<LayoutFieldModel>();
    }
}
