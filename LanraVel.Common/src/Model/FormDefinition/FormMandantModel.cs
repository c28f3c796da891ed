/*
 * Links one form definition to one mandant by their ids and keeps a recipients string for that
 * pairing. The FormDefinition back-reference is excluded from both JSON serializers, so only
 * FormDefinitionId is written out.
 */
using System;
using System.Text.Json.Serialization;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormDefinition
{
    public class FormMandantModel : BaseModel
    {
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public FormDefinitionModel FormDefinition { get; set; }
        public Guid FormDefinitionId { get; set; }
        public Guid MandantId { get; set; }

        /// <summary>
        /// Liste de destinataire pour envoi automatique
        /// </summary>
        public string Recipients { get; set; }

    }
}
