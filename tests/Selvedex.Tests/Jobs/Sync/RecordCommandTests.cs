/*
 * Runs the server-bound commands of a record's form page. Each test opens the page through
 * NavigationManager, takes the FormViewModel bound to it, executes commands on the main thread,
 * and answers the confirmation dialogs by resolving the alerts the fixture recorded. Results are
 * checked in the server's data directory, through SyncSetup.OnServer, and in the local store.
 * Tests that switch App.IsRemoteReachable off switch it back on in finally blocks. Each test
 * except the delete test returns to the map page at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Sync
{
    /// <summary>
    /// A record's page, opened as the lists open it, and the commands of its radial menu and
    /// workflow bar that reach the server (sync, report, delete, workflow step).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RecordCommandTests
    {
        private readonly AppFixture _app;

        public RecordCommandTests(AppFixture app) => _app = app;

        /// <summary>Opens the record's page as the lists do, and gives its view model.</summary>
        private async Task<FormViewModel> Open(SelvedexObjectModel record)
        {
            await _app.OnMain(() => NavigationManager.NavigateToFormPage(record.Id));
            FormViewModel viewModel = null;
            // The assignment inside the condition keeps the last view model read. The wait passes
            // only when the page's BindingContext is a FormViewModel whose Source has the record's
            // id.
            Assert.True(await _app.WaitUntil(() => (viewModel = _app.CurrentPage?.BindingContext as FormViewModel)?.Source?.Id == record.Id), "the record page is not shown");
            return viewModel;
        }

        /// <summary>
        /// Waits for the first alert after shownBefore whose text contains the given text, then
        /// answers it. If none comes, the failure lists the title and message of every alert shown
        /// since shownBefore.
        /// </summary>
        private async Task Answer(int shownBefore, string text, bool accept)
        {
            var alert = await _app.WaitForAlert(shownBefore, text);
            Assert.True(alert != null, $"no alert with '{text}' among: " + string.Join(" | ", _app.Alerts.Skip(shownBefore).Select(a => a.Title + ": " + a.Message)));
            alert.SetResult(accept);
        }

        /// <summary>
        /// Makes a record and saves it through FormDataManager.Update. It returns once the record's
        /// summary is no longer marked ToSync, that is, once the save has sent it.
        /// </summary>
        private async Task<SelvedexObjectModel> SentRecord(string title)
        {
            var record = await SyncSetup.NewRecord(_app, title);
            await _app.OnMain(() => FormDataManager.Instance.Update(record));
            Assert.True(await _app.WaitUntil(async () => !(await FormDataManager.Instance.LoadObjectSummaryById(record.Id)).ToSync), "the record was not sent");
            return record;
        }

        [Fact]
        public async Task Sync_then_send_report_reaches_the_server_and_a_second_report_asks_again()
        {
            await SyncSetup.Start(_app);
            var record = await SyncSetup.NewRecord(_app, "Walnut 2");
            var viewModel = await Open(record);

            await _app.OnMain(() => { viewModel.SyncObservationCommand.Execute(null); return true; });
            // The sync command has done its work once the server holds the record, within 20 s.
            Assert.True(await _app.WaitUntil(async () => (await SyncSetup.OnServer(_app, record.Id)) != null, 20), "the sync did not send the record");

            var reports = Path.Combine(_app.ServerDataDir, "store", "reports");
            // Counts the report request files on the server that mention the record's id. The
            // count is 0 while the folder does not exist.
            int Reports() => Directory.Exists(reports) ? Directory.GetFiles(reports).Count(f => File.ReadAllText(f).Contains(record.Id.ToString())) : 0;
            var shown = _app.Alerts.Count;
            await _app.OnMain(() => { viewModel.SendReportCommand.Execute(null); return true; });
            await Answer(shown, ResStrings.SendObservation_Msg, true);
            Assert.True(await _app.WaitUntil(() => Reports() == 1, 20), "no report request reached the server");
            // The report request must name SyncSetup.ReportId.
            Assert.Contains(SyncSetup.ReportId.ToString(), File.ReadAllText(Directory.GetFiles(reports).Single(f => File.ReadAllText(f).Contains(record.Id.ToString()))));
            // A sent report sets LastMailingDate. The "send again" dialog below shows this date.
            Assert.NotNull(viewModel.Source.LastMailingDate);

            // Sent before: the app asks whether to send again, and a no sends nothing.
            shown = _app.Alerts.Count;
            await _app.OnMain(() => { viewModel.SendReportCommand.Execute(null); return true; });
            // The expected text is the date formatted in local time with the current culture, as
            // the dialog must show it. A no must leave the report count at 1.
            await Answer(shown, string.Format(ResStrings.SendObservationAgain_Msg, viewModel.Source.LastMailingDate.Value.LocalDateTime.ToString(System.Globalization.CultureInfo.CurrentCulture)), false);
            await Task.Delay(1000);
            Assert.Equal(1, Reports());

            // Offline, a yes sends nothing and tells of no success.
            App.IsRemoteReachable = false;
            try
            {
                shown = _app.Alerts.Count;
                // Output lines after this count are the only ones searched for the success toast.
                var output = _app.Output.Count;
                await _app.OnMain(() => { viewModel.SendReportCommand.Execute(null); return true; });
                await Answer(shown, string.Format(ResStrings.SendObservationAgain_Msg, viewModel.Source.LastMailingDate.Value.LocalDateTime.ToString(System.Globalization.CultureInfo.CurrentCulture)), true);
                await Task.Delay(1000);
                Assert.DoesNotContain("[toast] " + ResStrings.ObservationSentMsg, _app.Output.Skip(output));
            }
            finally
            {
                App.IsRemoteReachable = true;
            }
            // Neither the no nor the offline yes sent a second report.
            Assert.Equal(1, Reports());
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Delete_is_refused_offline_and_otherwise_deletes_on_the_server_and_locally()
        {
            await SyncSetup.Start(_app);
            var record = await SentRecord("Hazel 6");
            var viewModel = await Open(record);

            App.IsRemoteReachable = false;
            try
            {
                var shown = _app.Alerts.Count;
                await _app.OnMain(() => { viewModel.DeleteObservationCommand.Execute(null); return true; });
                // A yes while the server counts as unreachable must leave the record on the
                // device.
                await Answer(shown, ResStrings.DeleteObservation_Msg, true);
                await Task.Delay(1000);
                Assert.NotNull(await FormDataManager.Instance.LoadObjectSummaryById(record.Id));
            }
            finally
            {
                App.IsRemoteReachable = true;
            }

            var confirm = _app.Alerts.Count;
            await _app.OnMain(() => { viewModel.DeleteObservationCommand.Execute(null); return true; });
            await Answer(confirm, ResStrings.DeleteObservation_Msg, true);
            // Online, the same yes removes the record's summary within 20 s.
            Assert.True(await _app.WaitUntil(async () => await FormDataManager.Instance.LoadObjectSummaryById(record.Id) == null, 20), "the record is still on the device");
            // The server keeps the record and marks it with a DeleteDate.
            Assert.NotNull((await SyncSetup.OnServer(_app, record.Id)).DeleteDate);
            Assert.Null(await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(record.Id));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Workflow_step_needs_its_required_field_and_a_yes_then_the_server_moves_the_record()
        {
            await SyncSetup.Start(_app);
            // The "Done" workflow step, taken from the cached definition of the test form.
            var done = (await LanraVel.Client.Common.Domain.Manager.FormDefinition.FormDefinitionCacheManager.Instance.GetById(SyncSetup.FormId)).Workflow.Items.Single(i => i.Id == SyncSetup.DoneId);

            // Without the required title the step is refused.
            var untitled = await SyncSetup.NewRecord(_app, null);
            var viewModel = await Open(untitled);
            var shown = _app.Alerts.Count;
            await _app.OnMain(() => { viewModel.WorkflowGoToStatusCommand.Execute(done); return true; });
            await Answer(shown, ResStrings.WorkflowStepRequiredFailed_Ttl, true);
            // After the refusal the record keeps the open status.
            Assert.Equal(SyncSetup.OpenId, viewModel.Source.WorkflowStatusId);
            await _app.GoTo("///MapPage", "MapPage");

            var record = await SyncSetup.NewRecord(_app, "Rowan 1");
            viewModel = await Open(record);
            shown = _app.Alerts.Count;
            await _app.OnMain(() => { viewModel.WorkflowGoToStatusCommand.Execute(done); return true; });
            // The confirmation text is formatted with "Checked". A yes sends the step to the
            // server.
            await Answer(shown, string.Format(ResStrings.WorkflowStepValidation_Msg, "Checked"), true);
            // The new status reaches the page's record from the server within 20 s.
            Assert.True(await _app.WaitUntil(() => viewModel.Source.WorkflowStatusId == SyncSetup.DoneId, 20), "the new status did not come back from the server");
            var onServer = await SyncSetup.OnServer(_app, record.Id);
            Assert.Equal(SyncSetup.DoneId, onServer.WorkflowStatusId);
            // The server has logged the step as the last entry of the record's status history and
            // kept the title.
            Assert.Equal(SyncSetup.DoneId, onServer.WorkflowStatusHistory.Last().StatusId);
            Assert.Equal("Rowan 1", onServer.Fields.Single(f => f.FormFieldDefinitionId == SyncSetup.TitleId).ValueStr);
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
