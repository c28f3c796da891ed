/*
 * Builds the list of forms a mandant can pick, with the recipient text for each one. For each form
 * definition, MandantFormList makes one MandantFormChoice. It starts with that form's own
 * recipients for this mandant and then appends the mandant's default recipients. Title and Version
 * are read from the form each time and are null while Form is unset.
 */
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.User;
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Client.Common.ViewModels.Form
{
    public class MandantFormChoice
    {
        /// <summary>
        /// The title is resolved in CodeLanguage, so CodeLanguage must be set for the right text.
        /// </summary>
        public string Title => Form?.GetName(CodeLanguage);
        public string Version => Form?.Version.ToString();
        public string Recipients { get; set; }
        public FormDefinitionModel Form { get; set; }
        public MandantModel Mandant { get; set; }
        public string CodeLanguage { get; set; }
    }

    public class MandantFormList : List<MandantFormChoice>
    {
        public MandantModel Mandant { get; }

        /// <summary>
        /// Throws if mandant or forms is null; an empty forms list gives an empty list.
        /// </summary>
        public MandantFormList(string codeLanguage, MandantModel mandant, List<FormDefinitionModel> forms)
        {
            Mandant = mandant;
            foreach (var formDefinition in forms)
            {
                var formMandant = new MandantFormChoice
                {
                    Form = formDefinition,
                    Mandant = mandant,
                    CodeLanguage = codeLanguage
                };
                // Finds this mandant's settings for the form by Id; if there are none, only the
                // defaults below are used.
                var formDefMandant = formDefinition.FormMandants.FirstOrDefault(f => f.MandantId == mandant.Id);
                if (!string.IsNullOrEmpty(formDefMandant?.Recipients))
                {
                    formMandant.Recipients = formDefMandant.Recipients;
                }

                // Defaults are appended, not used as a fallback. Form recipients "A" and defaults
                // "B" give "A, B". If only one is set, no separator is added. If neither is set,
                // Recipients stays null.
                if (!string.IsNullOrEmpty(mandant.DefaultRecipients))
                {
                    if (!string.IsNullOrEmpty(formMandant.Recipients))
                    {
                        formMandant.Recipients += ", ";
                    }

                    formMandant.Recipients += mandant.DefaultRecipients;
                }

                Add(formMandant);
            }
        }
    }
}
