/*
 * Sets up the shared starting state for the sync tests, on both the test server's side and the
 * app's side. WriteForm serializes a form definition and an icon PNG into the server's data
 * folder. Start stores an approved device, writes the form, asks the server for metadata and runs
 * the app's form-definition update, then checks that the form reached the local cache. NewRecord
 * and AddPhoto build records and photo files through the app's own managers, while ServerRecord,
 * OtherDevice and OnServer act on the Web API as a second field device with its own token.
 * WaitDeclining and Declining poll for a result and answer each new alert with "no" until it
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.Bericht;
using LanraVel.Common.Model.FormDefinition.Layout;
using LanraVel.Common.Model.Metadata;
using LanraVel.Common.Model.Workflow;
using LanraVel.Common.WebApi;
using Refit;
using Selvedex.Tests.Support;
using SkiaSharp;

namespace Selvedex.Tests.Jobs.Sync
{
    /// <summary>
    /// What the sync tests start from: a survey form in the server's data folder (title, photo,
    /// a sub-form of itself, a two-step workflow), an approved device stored locally, records made
    /// through the app's FormDataManager, and a second field device that changes records on the
    /// server as another user would.
    /// </summary>
    internal static class SyncSetup
    {
        /// <summary>
        /// Fixed ids let the form file, local records and server records refer to the same form,
        /// fields, workflow statuses and report variant in every test run.
        /// </summary>
        public static readonly Guid FormId = Guid.Parse("5e1f0000-0000-4000-8000-000000000001");
        public static readonly Guid TitleId = Guid.Parse("5e1f0000-0000-4000-8000-000000000002");
        public static readonly Guid PhotoId = Guid.Parse("5e1f0000-0000-4000-8000-000000000003");
        public static readonly Guid ChildrenId = Guid.Parse("5e1f0000-0000-4000-8000-000000000004");
        public static readonly Guid OpenId = Guid.Parse("5e1f0000-0000-4000-8000-000000000005");
        public static readonly Guid DoneId = Guid.Parse("5e1f0000-0000-4000-8000-000000000006");
        public static readonly Guid WorkflowId = Guid.Parse("5e1f0000-0000-4000-8000-000000000008");
        public static readonly Guid ReportId = Guid.Parse("5e1f0000-0000-4000-8000-000000000007");

        /// <summary>
        /// Refit's default System.Text.Json options are used to write the form file.
        /// </summary>
        private static readonly JsonSerializerOptions Json = SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions();

        /// <summary>
        /// Media files are kept in one folder per form id and field id under the app's media
        /// directory, and AddPhoto writes its files there.
        /// </summary>
        public static string MediaDir(Guid fieldId) =>
            Path.Combine(IoCHelper.Instance.GetInstance<IFileAccessService>().MediaDirectoryPath, FormId.ToString(), fieldId.ToString());

        /// <summary>
        /// Writes the form (in the given version) and its icon to the server's data folder.
        /// </summary>
        public static FormDefinitionModel WriteForm(AppFixture app, short version = 1, string icon = "tree.png")
        {
            // The same title instance is placed both in Fields and as TitleField, so both refer to
            // one field definition.
            var title = new FormFieldDefinitionModel { Id = TitleId, FormDefinitionId = FormId, FieldType = FormFieldType.TextField, NameEn = "Tree", NameDe = "Baum", DefaultOrder = "1" };
            // The sub-form field links back to FormId itself, so a child record uses the same form
            // as its parent. The workflow bar names the title field in ExtraParameter as the field
            // it requires.
            var form = new FormDefinitionModel
            {
                Id = FormId,
                Version = version,
                NameEn = "Tree survey",
                NameDe = "Baumkontrolle",
                IsCreateAllowed = true,
                IsDeleteAllowed = true,
                IconDefault = icon,
                TitleField = title,
                Fields =
                {
                    title,
                    new FormFieldDefinitionModel { Id = PhotoId, FormDefinitionId = FormId, FieldType = FormFieldType.Photo, NameEn = "Photo", NameDe = "Foto", DefaultOrder = "2" },
                    new FormFieldDefinitionModel
                    {
                        Id = ChildrenId, FormDefinitionId = FormId, FieldType = FormFieldType.SubForm, NameEn = "Branches", NameDe = "Äste", DefaultOrder = "3",
                        SubFormLinks = new List<SubFormLinkModel> { new SubFormLinkModel { SubFormId = FormId } },
                    },
                    new FormFieldDefinitionModel
                    {
                        Id = WorkflowId, FormDefinitionId = FormId, FieldType = FormFieldType.WorkflowBar,
                        NameEn = "Status", DefaultOrder = "4", ExtraParameter = "workflowRequiredFieldId=" + TitleId,
                    },
                },
                Layout = new LayoutFormModel
                {
                    FormDefinitionId = FormId,
                    TabsLayout =
                    {
                        new LayoutTabModel
                        {
                            // Only the title and the workflow bar appear in the tab layout. The
                            // photo and sub-form fields exist only in Fields.
                            Order = 1, NameEn = "Tree", NameDe = "Baum",
                            FieldsLayout =
                            {
                                new LayoutFieldModel { FormFieldDefinitionId = TitleId, Row = 0, RowSpan = 1, ColumnSpan = 1 },
                                new LayoutFieldModel { FormFieldDefinitionId = WorkflowId, Row = 1, RowSpan = 1, ColumnSpan = 1 },
                            },
                        },
                    },
                },
                ReportConfig = { new ReportConfigModel { Variants = { new ReportVariantModel { Id = ReportId, NameEn = "Inspection report" } } } },
                Workflow = new WorkflowModel(new List<WorkflowStatusModel>
                {
                    new WorkflowStatusModel { Id = OpenId, StatusCode = "OPEN", Order = 1, StatusName = { new LocalizedItem("en", "Open") } },
                    new WorkflowStatusModel { Id = DoneId, StatusCode = "DONE", Order = 2, IsEndStatus = true, StatusName = { new LocalizedItem("en", "Checked") } },
                }),
            };
            // The form is assigned to the current user's first mandant. If there is no user or no
            // mandant, Guid.Empty is used instead.
            form.FormMandants.Add(new FormMandantModel { MandantId = UserManager.Instance.MyUser?.Mandants?.FirstOrDefault()?.Id ?? Guid.Empty });
            // The form ends up at forms/<FormId>.json in the server data folder, and its icon at
            // formmedia/<FormId>/<icon>.
            Directory.CreateDirectory(Path.Combine(app.ServerDataDir, "forms"));
            File.WriteAllText(Path.Combine(app.ServerDataDir, "forms", FormId + ".json"), JsonSerializer.Serialize(form, Json));
            Directory.CreateDirectory(Path.Combine(app.ServerDataDir, "formmedia", FormId.ToString()));
            // The icon content is an 8×8 PNG generated by Photo, so any icon file name passed in
            // gets a valid image.
            File.WriteAllBytes(Path.Combine(app.ServerDataDir, "formmedia", FormId.ToString(), icon), Photo(8, 8, SKEncodedImageFormat.Png));
            return form;
        }

        /// <summary>
        /// The device approved locally and the form on the device, fetched through the form
        /// definition update from the metadata the server gives now.
        /// </summary>
        public static async Task Start(AppFixture app)
        {
            // The form is written before Metadata is called, so the server's answer can already
            // include it.
            await app.StoreApprovedDevice();
            WriteForm(app);
            var metadata = await Metadata();
            // The update runs on the app's main thread through OnMain. Success is checked twice:
            // the status must not be UpdateFailed, and the form must then be found in
            // FormDefinitionCacheManager.
            var status = await app.OnMain(() => FormDefinitionUpdater.Instance.CheckFormDefinitionUpToDate(metadata.FormMetadataList));
            if (status == UpdateStatus.UpdateFailed || await FormDefinitionCacheManager.Instance.GetById(FormId) == null)
                throw new InvalidOperationException($"The form did not reach the device ({status})");
        }

        /// <summary>
        /// Waits for the condition, answering "no" to each alert shown meanwhile (the metadata
        /// check asks about new import packages that other tests left on the server).
        /// </summary>
        public static async Task<bool> WaitDeclining(AppFixture app, Func<bool> condition, double seconds = 30)
        {
            // Counting starts at the alerts already present, so alerts raised before this call
            // stay untouched and only later ones are declined.
            var seen = app.Alerts.Count;
            // The condition is polled about every 100 ms until the deadline. With seconds = 30
            // there are at most about 300 rounds, plus the time each check takes. When the time
            // runs out, the method returns false rather than throwing.
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(100))
            {
                foreach (var alert in app.Alerts.Skip(seen))
                {
                    // Each new alert is answered false (the "no" button) before the condition is
                    // checked, so a pending question cannot block the work being waited on.
                    alert.SetResult(false);
                    seen++;
                }
                if (await app.OnMain(condition))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The method waits up to 60 s for the task while declining alerts, and throws
        /// TimeoutException if it has not finished. The final await passes on the task's own result
        /// or exception.
        /// </summary>
        public static async Task<T> Declining<T>(AppFixture app, Task<T> task)
        {
            if (!await WaitDeclining(app, () => task.IsCompleted, 60))
                throw new TimeoutException("the app's work did not end within 60 s");
            return await task;
        }

        /// <summary>The metadata the server gives the device now, asked through the app's own API client.</summary>
        public static Task<MobileMetadataResponse> Metadata(DateTimeOffset? since = null) =>
            ApiService.GetFor<IUserApi>().GetUserMetadata(new MobileMetadataRequest(since ?? DateTimeOffset.MinValue, DateTimeOffset.MinValue, new List<Guid>()));

        /// <summary>A new record made as the creation wizard makes it, with its title set and saved locally (ToSync).</summary>
        public static Task<SelvedexObjectModel> NewRecord(AppFixture app, string title, SelvedexObjectModel parent = null) => app.OnMain(async () =>
        {
            // Runs inside OnMain and uses the user's first mandant. First throws if the user has
            // no mandant.
            var record = await FormDataManager.Instance.InitializeNewSelvedexObject(new ObjectCreationContext
            {
                SelectedFormDefId = FormId,
                SelectedMandantId = UserManager.Instance.MyUser.Mandants.First().Id,
            });
            // Only the title is set. A parent makes this a sub-record by setting ParentId before
            // the local save.
            record.GetStandardFieldByDefId(TitleId).ValueStr = title;
            if (parent != null)
                record.ParentId = parent.Id;
            // The record is saved locally, so it is in the ToSync state that the sync tests start
            // from.
            await FormDataManager.Instance.UpdateLocal(record);
            return record;
        });

        /// <summary>Adds a photo value to the record; with content, the photo file is written where the camera puts it.</summary>
        public static ListItemValueModel AddPhoto(SelvedexObjectModel record, string fileName, bool withFile = true)
        {
            // The value is added to the record in memory only. The caller must save the record,
            // for example with UpdateLocal, for the photo to persist. With withFile = false, the
            // value names a file that does not exist.
            var value = record.GetStandardFieldByDefId(PhotoId).AddNewValue(ListItemValueModel.NewMediaItemValue(fileName));
            if (withFile)
            {
                Directory.CreateDirectory(MediaDir(PhotoId));
                // The photo is a 64×48 JPEG written into MediaDir(PhotoId) under the given file
                // name.
                File.WriteAllBytes(Path.Combine(MediaDir(PhotoId), fileName), Photo(64, 48, SKEncodedImageFormat.Jpeg));
            }
            return value;
        }

        /// <summary>
        /// Encodes a bitmap filled with one solid colour, passing quality 80, and returns the
        /// encoded bytes.
        /// </summary>
        public static byte[] Photo(int width, int height, SKEncodedImageFormat format)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(new SKColor(40, 120, 60));
            using var data = bitmap.Encode(format, 80);
            return data.ToArray();
        }

        /// <summary>The record as the server stores it (read back by the second device).</summary>
        public static async Task<SelvedexObjectModel> OnServer(AppFixture app, Guid id) =>
            (await OtherDevice<IFormDataApi>(app).GetByIds(new List<Guid> { id })).SingleOrDefault();

        /// <summary>A record of the form, as another field device sends it to the server.</summary>
        public static SelvedexObjectModel ServerRecord(string title, params (Guid valueId, string fileName)[] photos)
        {
            // FormDefVersion 1 matches the default version that WriteForm writes. RootId is set to
            // the record's own Id, as for a record with no parent.
            var record = new SelvedexObjectModel { FormDefinitionId = FormId, FormDefVersion = 1, Name = title, UserPermissions = UserPermission.Full };
            record.RootId = record.Id;
            var titleField = new SelvedexObjectFieldModel { FormFieldDefinitionId = TitleId };
            titleField.ValueStr = title;
            record.Fields.Add(titleField);
            var photoField = new SelvedexObjectFieldModel { FormFieldDefinitionId = PhotoId };
            // Each photo value is marked IsMediaUploaded with the given id and file name. No file
            // is written for it.
            foreach (var (valueId, fileName) in photos)
                photoField.Values.Add(new ListItemValueModel { Id = valueId, ValueStr = fileName, IsMediaUploaded = true });
            record.Fields.Add(photoField);
            return record;
        }

        /// <summary>The Web API as a second field device reaches it, with its own token.</summary>
        public static T OtherDevice<T>(AppFixture app)
        {
            // A fresh token is fetched on every call by blocking on .Result. It is requested with
            // Guid.Empty and a fixed device name, so that the server sees a device other than the
            // app's.
            var baseAddress = new Uri(app.ServerUrl + "/LanraVel.Server.WebApi.Mobile/api");
            var token = RestService.For<IAuthenticationApi>(new HttpClient { BaseAddress = baseAddress })
                .GetMobileToken(new MobileTokenRequest(Guid.Empty, "second-field-device", "en-US", "1.0")).Result;
            // A second HttpClient carries the bearer token on every request, and the returned
            // Refit client of type T uses it.
            var client = new HttpClient { BaseAddress = baseAddress };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            return RestService.For<T>(client);
        }
    }
}
