/*
 * Groups a report's variants under one short name; Variants starts as an empty list rather than
 * null.
 */
using System.Collections.Generic;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormDefinition.Bericht
{

    public class ReportConfigModel : BaseModel
    {
        public string ShortName { get; set; }

        public List<ReportVariantModel> Variants { get; set; } = new List<ReportVariantModel>();

    }

}
