/*
 * Lists the forms the current user may create, grouped per mandant, and publishes them through
 * MandantsForms for binding. FillCreateFormList takes its candidates from the creation context's
 * PossibleForms, or from every cached form definition when that list is absent. It then gives each
 * of the user's mandants the candidates linked to it and drops mandants left empty. A
 * form-definition-changed message refills the list without a context.
 */
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.ViewModels.List;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Common.Model.FormDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Domain.Manager;

namespace LanraVel.Client.Common.ViewModels.Form
{
    public class CreateFormListViewModel : BaseViewModel
    {
        #region Fields

        private readonly IDeviceService _deviceService;
        #endregion

        #region Properties
        public ObjectCreationContext CurrentObjectCreationContext { get; set; }
        public List<MandantFormList> MandantsForms { get; private set; }

        #endregion

        #region Constructor

        public CreateFormListViewModel(IDeviceService deviceService)
        {
            _deviceService = deviceService;
#pragma warning disable 4014
            // The handler ignores the message and passes no context, so a refresh also resets
            // CurrentObjectCreationContext to null and falls back to all cached forms.
            MessageHelper.FormDefinitionMessageHelper.RegisterFormDefinitionChanged(this, async (o) => await FillCreateFormList());
#pragma warning restore 4014
        }

        public async System.Threading.Tasks.Task FillCreateFormList(ObjectCreationContext objectCreationContext = null)
        {
            CurrentObjectCreationContext = objectCreationContext;

            IList<FormDefinitionModel> possibleForms = new List<FormDefinitionModel>();

            // A parent field on the context marks sub-form creation, which lifts the
            // IsCreateAllowed restriction in both branches below.
            bool isCreatingSubForm = objectCreationContext?.ParentObjectField != null;

            if (objectCreationContext?.PossibleForms != null)
            {
                foreach (FormMandantModel formMandant in objectCreationContext.PossibleForms.OrderBy(p => p.FormDefinition.Prefix))
                {
                    // The same form definition can appear once per mandant in PossibleForms, so
                    // only its first entry, in prefix order, is loaded from the cache.
                    if (possibleForms.Any(f => f.Id == formMandant.FormDefinitionId)) continue;

                    if (isCreatingSubForm || formMandant.FormDefinition.IsCreateAllowed)
                        possibleForms.Add(await FormDefinitionCacheManager.Instance.GetById(formMandant.FormDefinitionId));
                }
            }
            else
            {
                IList<FormDefinitionModel> forms = await FormDefinitionCacheManager.Instance.GetAll();
                possibleForms = forms.Where(f => isCreatingSubForm || f.IsCreateAllowed).ToList();
            }

            MandantsForms = new List<MandantFormList>();
            foreach (var mandant in MyUser.Mandants.OrderBy(m => m.Name))
            {
                // A form linked to two mandants ends up in both lists. Forms with null
                // FormMandants match no mandant and are left out.
                MandantsForms.Add(new MandantFormList(CodeLanguage, mandant, possibleForms.Where(f => f.FormMandants != null &&
                                                                                         f.FormMandants.Any(m => m.MandantId == mandant.Id))
                                                                                  .OrderBy(d => d.Order).ToList()));
            }

            MandantsForms.RemoveAll(o => !o.Any()); // löscht alle Mandanten, welche nichts zu erstellen haben

            RaisePropertyChanged(nameof(MandantsForms));
        }

        public int CountPossibleForms()
        {
            // Sums across mandants, so a form listed under two mandants counts twice.
            // MandantsForms is null until FillCreateFormList has finished, and Sum then throws.
            return MandantsForms.Sum((f) => f.Count);
        }

        #endregion
    }
}
