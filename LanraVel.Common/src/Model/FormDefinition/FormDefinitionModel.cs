using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition.Bericht;
using LanraVel.Common.Model.FormDefinition.Layout;
using LanraVel.Common.Model.Workflow;
using Unit.Common.Enum;
using Unit.Common.Model.Map.MapElements;

namespace LanraVel.Common.Model.FormDefinition
{
    /// <summary>
    /// Root of a form definition. Fields, layout, reports and client assignments hang off it, and
    /// the list properties start empty rather than null.
    /// </summary>
    public class FormDefinitionModel : BaseModel
    {
        public List<FormFieldDefinitionModel> Fields { get; set; } = new List<FormFieldDefinitionModel>();
        public List<FormMandantModel> FormMandants { get; set; } = new List<FormMandantModel>();
        public List<ReportConfigModel> ReportConfig { get; set; } = new List<ReportConfigModel>();

        public LayoutFormModel Layout { get; set; }

        public LocalizedItems MenuText { get; set; } = new LocalizedItems();
        public LocalizedItems ManualMenuText { get; set; } = new LocalizedItems();

        public FormFieldDefinitionModel TitleField { get; set; }
        public FormFieldDefinitionModel NumberField { get; set; }

        public string IconDefault { get; set; }
        public Guid? IconFieldId { get; set; }
        public Guid? IconExtensionFieldId { get; set; }

        public WktStyle DefaultWktStyleValue { get; set; }
        public Epsg WktEpsgSystem { get; set; }

        public WorkflowModel Workflow { get; set; }

        //General properties

        /// <summary>
        /// Determine the starting point (first status) of the currently assigned OOB workflow
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public WorkflowStatusModel WorkflowStartingStatus
        {

            get
            {
                // Returns null when no workflow is assigned or it has no items. Ties in Order keep
                // the stored sequence, because OrderBy is a stable sort.
                return Workflow?.Items.OrderBy(i => i.Order).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets or sets the form type
        /// </summary>
        public FormType Type { get; set; }

        /// <summary>
        /// Foreign key to higher level formDefinition
        /// </summary>
        public System.Guid ParentId { get; set; }

        /// <summary>
        /// Determines the root form of a structure of linked forms
        /// </summary>
        public System.Guid RootId { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates whether the form is positionable
        /// </summary>
        public bool IsGeolocated { get; set; }

        public bool IsCreateAllowed { get; set; }

        public bool IsDeleteAllowed { get; set; }

        public bool IsReadOnly { get; set; }

        public Guid? MenuTranslationId { get; set; }
        public Guid? ManualTranslationId { get; set; }
        public int? MenuIcon { get; set; }

        public string NameDe { get; set; }

        public string NameFr { get; set; }

        public string NameEn { get; set; }

        public string NameIt { get; set; }

        public string LongNameDe { get; set; }

        public string LongNameFr { get; set; }

        public string LongNameEn { get; set; }

        public string LongNameIt { get; set; }

        /// <summary>
        /// Obtains the long name localized in the indicated language
        /// </summary>
        /// <param name="codeLanguage">Language code 'de', 'fr', etc.</param>
        /// <returns>Long name of the form</returns>
        public string GetLongName(string codeLanguage)
        {
            // A null codeLanguage throws here. Any code other than de, fr or it, such as "rm",
            // falls back to the English long name.
            switch (codeLanguage.ToLower())
            {
                case "de":
                    return LongNameDe;

                case "fr":
                    return LongNameFr;

                case "it":
                    return LongNameIt;

                default:
                    return LongNameEn;
            }
        }

        /// <summary>
        /// Obtains the name localized in the indicated language
        /// </summary>
        /// <param name="codeLanguage">Language code 'de', 'fr', etc.</param>
        /// <returns>Name of the form</returns>
        public string GetName(string codeLanguage)
        {
            // Same fallback as GetLongName: a null code throws, and unknown codes return NameEn.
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

        /// <summary>
        /// Order of form in the menus
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Version of the form definition
        /// </summary>
        public short Version { get; set; }

        /// <summary>
        /// Preffix needed to create diferent forms
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Obtains a field definition of this form
        /// </summary>
        /// <param name="fieldId">Id of field</param>
        /// <returns>Definition of the field</returns>
        public FormFieldDefinitionModel GetFieldDefinition(Guid fieldId)
        {
            // Single throws when no field has this id or when two fields share it, so callers must
            // pass an id that is known to belong to this form.
            return Fields.Single(o => o.Id == fieldId);
        }

        /// <summary>
        /// Allow to modify the process when the object is shown
        /// </summary>
        /// <returns>Override String by default</returns>
        public override string ToString()
        {
            // Built only from Prefix, the German name and Version, for example "ABC - Baum - v3".
            return string.Format("{0} - {1} - v{2}", Prefix, NameDe, Version);
        }
    }
}
