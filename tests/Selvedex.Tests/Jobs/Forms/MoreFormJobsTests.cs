using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// F18 copy wizards, and further jobs of the record forms.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MoreFormJobsTests
    {
        private static readonly Guid Roof = new Guid("7e000000-0000-0000-0000-00000000000a");
        private static readonly Guid Slope = new Guid("7e000000-0000-0000-0000-00000000000b");
        private static readonly Guid Poor = new Guid("1c100000-0000-0000-0000-000000000003");
        private static readonly JsonSerializerOptions Json = Refit.SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions();
        private readonly AppFixture _app;

        public MoreFormJobsTests(AppFixture app) => _app = app;

        private static Guid WizardField(int n) => new Guid($"f2000000-0000-0000-0000-0000000000{n:00}");

        private static string Wizard([CallerFilePath] string file = null) => Path.Combine(Path.GetDirectoryName(file), "Data", "wizard");

        /// <summary>The roof inspection of Data/wizard stored as FormsData stores the others.</summary>
        private async Task LoadRoof()
        {
            await Load(_app);
            await _app.OnMain(async () =>
            {
                var mandantId = UserManager.Instance.MyUser.Mandants[0].Id;
                foreach (var form in JsonSerializer.Deserialize<List<FormDefinitionModel>>(File.ReadAllText(Path.Combine(Wizard(), "forms.json")), Json))
                {
                    form.FormMandants.ForEach(m => m.MandantId = mandantId);
                    await LocalStoreHandler.Instance.PutObject(form);
                }
                await FormDefinitionCacheManager.Instance.ReloadCaches();
                foreach (var record in JsonSerializer.Deserialize<List<SelvedexObjectModel>>(File.ReadAllText(Path.Combine(Wizard(), "records.json")), Json))
                {
                    record.MandantId = mandantId;
                    FormDataManager.Instance.Dispose(record.Id);
                    await FormDataManager.Instance.PrepareUsage(record, false);
                    await FormDataManager.Instance.UpdateLocal(record, true);
                }
                return true;
            });
        }

        [Fact]
        public async Task Copy_wizard_copies_the_condition_to_the_parts_once_confirmed()
        {
            await LoadRoof();
            var page = Assert.IsType<FormPage>(await Open(_app, Roof));
            var button = AllControls(page).OfType<UnitButton>().Single(c => c.Source.FormFieldDefinitionId == WizardField(3)).FindByName<Button>("Button");
            Assert.True(await _app.WaitUntil(() => button.IsEnabled), "the wizard button stays disabled");

            // Cancelled: nothing is copied.
            var alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { ((IButtonController)button).SendClicked(); return true; });
            await Answer(_app, alertsBefore, ResStrings.Wizard_Awn_Confirmation_Msg, false);
            await Task.Delay(300);
            Assert.Empty((await Stored(Slope)).Fields.Single(f => f.FormFieldDefinitionId == WizardField(5)).Values);

            alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { ((IButtonController)button).SendClicked(); return true; });
            await Answer(_app, alertsBefore, ResStrings.Wizard_Awn_Confirmation_Msg, true);
            Assert.True(await _app.WaitUntil(async () => (await Stored(Slope)).Fields.Single(f => f.FormFieldDefinitionId == WizardField(5)).Values.SingleOrDefault()?.ValueListItemId == Poor),
                string.Join("\n", _app.Alerts.Skip(alertsBefore).Select(a => a.Title + ": " + a.Message)));
            Assert.DoesNotContain(_app.Alerts.Skip(alertsBefore), a => a.Title == "Wizard error");
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
