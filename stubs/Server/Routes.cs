// Stands in for the backend's mobile Web API: one route for each method of the Refit interfaces
// in LanraVel.Common.WebApi (same verb, path and parameters), under the path base that
// EnvironmentModel builds ("/LanraVel.Server.WebApi.Mobile" + "/api").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Common.Messaging;
using LanraVel.Common.Model.Authentication;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormData.History;
using LanraVel.Common.Model.FormDefinition.Metadata;
using LanraVel.Common.Model.Media;
using LanraVel.Common.Model.Metadata;
using LanraVel.Common.Tools.Files;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;

namespace Selvedex.Server
{
    /// <summary>
    /// Mapped routes fall into two groups under the same prefix: an open group and a token-checked
    /// group. Handlers in the checked group read their caller through Who. Changes a device makes
    /// are pushed through the hub to the other devices' connections, so those devices reload the
    /// records.
    /// </summary>
    public static class Routes
    {
        public const string MobileApi = "/LanraVel.Server.WebApi.Mobile/api";

        /// <summary>
        /// Valid only inside the token-checked group, because the filter there is what puts the
        /// Caller into Items before the handler runs.
        /// </summary>
        private static Caller Who(HttpContext context) => (Caller)context.Items[nameof(Caller)];

        public static void Map(WebApplication app, Store store, IHubContext<MobileHub, IMobileHubClient> hub)
        {
            // This group has no filter, so CheckIsAlive and GetMobileToken answer without a token.
            // A device needs GetMobileToken's reply before it can reach any route of the checked
            // group.
            var open = app.MapGroup(MobileApi);
            // Every other call names its device and user by the bearer token.
            var api = app.MapGroup(MobileApi).AddEndpointFilter(async (context, next) =>
            {
                // The token comes from the Authorization header or, failing that, from
                // access_token in the query. A token that ReadToken does not know gives 401, and
                // the handler never runs.
                var caller = store.ReadToken(MobileHub.Token(context.HttpContext));
                if (caller == null)
                    return Results.Unauthorized();
                // Stored under the key "Caller" (nameof), which is the key Who reads back.
                context.HttpContext.Items[nameof(Caller)] = caller;
                return await next(context);
            });

            // IAppApi
            open.MapGet("/App/CheckIsAlive", () => true);
            // Only recorded in the store together with the caller; nothing is forwarded.
            api.MapPost("/App/SendMessageToSupport", (HttpContext c, ApiStringRequest request) =>
            {
                store.Record("support", Who(c), request);
                return Results.Ok();
            });

            // IAuthenticationApi
            open.MapPost("/Authentication/GetMobileToken", (MobileTokenRequest request) =>
                string.IsNullOrWhiteSpace(request?.UniqueDeviceIdentifier)
                    ? Results.BadRequest()
                    : Results.Json(store.IssueToken(request.UniqueDeviceIdentifier, store.TokenUser(request.UniqueDeviceIdentifier, request.UserId)), Store.Json));
            // An invalid request is rejected before anything is recorded. A valid one is kept raw
            // by Record, then applied by Register. The device groups that Register puts in
            // otherDevices get DeviceRegistrationUpdated.
            api.MapPost("/Authentication/RegisterOrUpdate", (HttpContext c, RegistrationRequest request) =>
            {
                if (request == null || !request.IsValid())
                    return Results.BadRequest();
                store.Record("registrations", Who(c), request);
                var result = store.Register(Who(c), request, out var otherDevices);
                hub.Clients.Groups(otherDevices.Select(MobileHub.DeviceGroup).ToList()).DeviceRegistrationUpdated();
                return Results.Json(result, Store.Json);
            });
            // The mail parameter is a simple string, so minimal APIs bind it from the query
            // string, not from the body. Whatever SwitchUser returns becomes the response.
            api.MapPost("/Authentication/SwitchUserDevice", (HttpContext c, string mail) => store.SwitchUser(Who(c), mail));
            api.MapPost("/Authentication/DetachDevice", (HttpContext c) => store.Detach(Who(c)));
            api.MapGet("/Authentication/RestoreDevice", (HttpContext c) => Results.Json(store.GetDevice(Who(c)), Store.Json));

            // IUserApi
            api.MapPost("/User/GetUserMetadata", (HttpContext c, MobileMetadataRequest request) => Results.Json(Metadata(store, Who(c), request), Store.Json));
            // The caller's own device is filtered out of the devices DeleteUser returns. The
            // user's other devices are told to reload their registration; the caller is not.
            api.MapDelete("/User/DeleteMyUser", (HttpContext c) =>
            {
                var devices = store.DeleteUser(Who(c)).Where(d => d != Who(c).DeviceUid);
                hub.Clients.Groups(devices.Select(MobileHub.DeviceGroup).ToList()).DeviceRegistrationUpdated();
                return Results.Ok();
            });

            // IFormDefinitionApi
            api.MapPost("/FormDefinition/GetLists", (HttpContext c, List<Guid> listIds) =>
            {
                // Ids with no stored list are dropped silently, so the reply may hold fewer lists
                // than were asked for.
                var lists = listIds.Select(store.GetList).Where(l => l != null).ToList();
                foreach (var list in lists.Where(l => l.SourceUrl != null))
                    list.SourceUrl = list.SourceUrl.Replace("{SERVER_URL}", $"{c.Request.Scheme}://{c.Request.Host}");
                return Results.Json(lists, Store.Json);
            });
            // Unknown form ids are left out, as in GetLists.
            api.MapPost("/FormDefinition/GetForms", (List<Guid> formIds, double height, double width, double density) =>
                Results.Json(formIds.Select(store.GetForm).Where(f => f != null).ToList(), Store.Json));
            // External and WFS items are served from the same listitems file. A list without a
            // file gives 404.
            api.MapGet("/FormDefinition/GetExternalListItems", (Guid listId, double latitude, double longitude) => ListItems(store, listId, latitude, longitude));
            api.MapGet("/FormDefinition/GetWfsListItems", (Guid listId, double latitude, double longitude) => ListItems(store, listId, latitude, longitude));

            // IFormDataApi
            api.MapPost("/FormData/UpdateObject", (HttpContext c, SelvedexObjectModel record) =>
            {
                // The record the store returns is what gets announced and sent back.
                var stored = store.Update(record);
                // Every connection except those of the calling device is told. ConnectionsOf reads
                // the map that MobileHub fills as connections open, so a device that has not
                // connected yet gets no message.
                hub.Clients.AllExcept(MobileHub.ConnectionsOf(Who(c).DeviceUid)).FormDataUpdated(new List<Guid> { stored.Id });
                return Results.Json(stored, Store.Json);
            });
            // Ids with no record are left out of the reply.
            api.MapPost("/FormData/GetByIds", (List<Guid> objectIds) =>
                Results.Json(objectIds.Select(store.GetRecord).Where(r => r != null).ToList(), Store.Json));
            // An unknown package gives 404. A known package gives its records that are not
            // deleted, possibly an empty list.
            api.MapGet("/FormData/GetByPackageId", (Guid packageId) =>
                store.GetPackages().Any(p => p.Id == packageId)
                    ? Results.Json(store.GetRecords(r => r.DeleteDate == null && store.PackageOf(r.Id) == packageId), Store.Json)
                    : Results.NotFound());
            // Deleted gets the ids the store reports as deleted and announces them only when there
            // is at least one.
            api.MapDelete("/FormData/DeleteObject", (HttpContext c, Guid objectId) => Deleted(hub, c, store.Delete(new[] { objectId })));
            // Deletes the form's records of every user, not just the caller's.
            api.MapDelete("/FormData/DeleteAllForForm", (HttpContext c, Guid formId) =>
                Deleted(hub, c, store.Delete(store.GetRecords(r => r.FormDefinitionId == formId).Select(r => r.Id))));
            api.MapDelete("/FormData/DeleteAllForUserAndForm", (HttpContext c, Guid formId) =>
            {
                // TokenUser resolves the user from the token's device and user. Because the
                // Guid.Empty check sits inside the predicate, a caller without a user deletes
                // nothing; records whose CreateUserId is also empty are not matched.
                var userId = store.TokenUser(Who(c).DeviceUid, Who(c).UserId);
                return Deleted(hub, c, store.Delete(store.GetRecords(r => userId != Guid.Empty && r.FormDefinitionId == formId && r.CreateUserId == userId).Select(r => r.Id)));
            });
            api.MapPost("/FormData/UpdateWorkflowStatus", (HttpContext c, Guid objectId, Guid statusId) =>
            {
                // Null when the store refuses the move or knows no such record; either way the
                // reply is 404.
                var record = store.MoveToStatus(Who(c), objectId, statusId);
                if (record == null)
                    return Results.NotFound();
                hub.Clients.AllExcept(MobileHub.ConnectionsOf(Who(c).DeviceUid)).FormDataUpdated(new List<Guid> { record.Id });
                // The one changed record goes back wrapped in a list.
                return Results.Json(new List<SelvedexObjectModel> { record }, Store.Json);
            });

            // IFileApi
            api.MapPost("/File/GetFormMedias", (List<Guid> formIds, double density, OsType os) =>
            {
                // Files are taken from formmedia/<formId> in the data folder. A null path or a
                // missing folder just contributes nothing for that form.
                var medias = new List<MediaFile>();
                foreach (var formId in formIds)
                {
                    var dir = store.DataPath("formmedia", formId.ToString());
                    // Ordinal sorting keeps the file order the same on every platform.
                    foreach (var file in dir != null && Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
                    {
                        // Every file is reported as a picture, whatever its kind.
                        medias.Add(new MediaFile
                        {
                            MetadataInfo = new MediaFileMetadata { FormDefinitionId = formId, FileName = Path.GetFileName(file), Type = MediaFileType.Picture },
                            Content = File.ReadAllBytes(file),
                        });
                    }
                }
                return Results.Json(medias, Store.Json);
            });
            // Field files and backup files are kept by SaveFile in separate folders, "files" and
            // "backups".
            api.MapPost("/File/UploadFieldFile", (HttpContext c, FileUpload upload) =>
            {
                store.SaveFile("files", Who(c), upload);
                return Results.Ok();
            });
            api.MapPost("/File/UploadBackupFile", (HttpContext c, FileUpload upload) =>
            {
                store.SaveFile("backups", Who(c), upload);
                return Results.Ok();
            });
            api.MapGet("/File/GetMissingMediaFiles", (HttpContext c) =>
            {
                // Only records the caller's user created or last changed, and that are not
                // deleted, are checked. A caller without a user gets an empty list.
                var userId = store.TokenUser(Who(c).DeviceUid, Who(c).UserId);
                var missing = new List<MediaFile>();
                foreach (var record in store.GetRecords(r => userId != Guid.Empty && r.DeleteDate == null && (r.CreateUserId == userId || r.ChangeUserId == userId)))
                {
                    // A media value counts as missing when ReadMedia finds no content for it.
                    // MediaValues always sets FormDataFieldId, so .Value is safe to take here.
                    foreach (var item in MediaValues(store, record).Where(m => store.ReadMedia(m.FormDataFieldId.Value, record.Id, m.FormFieldDefinitionId, m.FileName) == null))
                    {
                        item.IsMissingServerSide = true;
                        // MissingSince gives the time this value was first seen missing, so
                        // repeated calls report the same time.
                        item.IsMissingSince = store.MissingSince(item.FormDataFieldId.Value);
                        missing.Add(new MediaFile { MetadataInfo = item });
                    }
                }
                return Results.Json(missing, Store.Json);
            });
            api.MapPost("/File/DownloadMediaFiles", (List<Guid> valueIds) =>
            {
                // The set removes duplicates. Remove returns true only the first time an id is
                // met, so each requested value is served once even if several records hold it.
                // Values nobody asked for are skipped.
                var wanted = valueIds.ToHashSet();
                var files = new List<MediaFile>();
                // All records are scanned, deleted ones included, with no check of who the caller
                // is.
                foreach (var record in store.GetRecords(r => true))
                {
                    foreach (var item in MediaValues(store, record).Where(m => wanted.Remove(m.FormDataFieldId.Value)))
                        files.Add(Media(store, item, item.FormDataFieldId.Value));
                }
                // Values that no record holds are reported missing too.
                files.AddRange(wanted.Select(id => Media(store, new MediaFileMetadata { FormDataFieldId = id }, id)));
                // Byte arrays in the reply are written by System.Text.Json as base64 strings.
                return Results.Json(files, Store.Json);
            });
            api.MapPost("/File/DownloadHistoryMediaFiles", (List<DownloadHistoryMediaItem> historyMediaItems) =>
            {
                // The history field id serves as the file id. The form definition is taken from
                // the record as it is now, or Guid.Empty when the record is gone.
                var files = historyMediaItems.Select(item => Media(store, new MediaFileMetadata
                {
                    FormDefinitionId = store.GetRecord(item.FormDataId)?.FormDefinitionId ?? Guid.Empty,
                    FormFieldDefinitionId = item.FormFieldDefinitionId,
                    FormDataFieldHistId = item.HistoryFieldId,
                    FormDataId = item.FormDataId,
                    FileName = item.Filename,
                }, item.HistoryFieldId)).ToList();
                return Results.Json(files, Store.Json);
            });
            // A package's media zip lives at packages/<packageId>/media.zip and is handed out in
            // parts. A null from ReadPart gives 404.
            api.MapGet("/File/DownloadZipPackagePart", (Guid packageId, int partIndex, int partSize) =>
                Part(store.DataPath("packages", packageId.ToString(), "media.zip"), partIndex, partSize));
            // Offline map material is read from maps/<materialId>.zip in the same part-by-part
            // way.
            api.MapGet("/File/DownloadZipOfflineMapMaterialPart", (Guid materialId, int partIndex, int partSize) =>
                Part(store.DataPath("maps", materialId + ".zip"), partIndex, partSize));

            // IReportingApi
            api.MapPost("/Reporting/GenerateReport", (HttpContext c, Guid rootId, Guid variantId, string lang) =>
            {
                // No report is generated: the request is only recorded, and only when the root
                // record exists.
                if (store.GetRecord(rootId) == null)
                    return Results.NotFound();
                store.Record("reports", Who(c), new { rootId, variantId, lang });
                return Results.Ok();
            });

            // IInfKubaRbbsApi
            api.MapGet("/InfKubaRbbs/TransformXyToLinearPoint", (double x, double y, Guid axisId) =>
                Results.Json(Outside.ToLinearPoint(store, x, y, axisId), Store.Json));
            // Boxes are in LV95 metres. As with TransformXyToLinearPoint, the result goes out as
            // JSON with status 200, even when a transform gives null.
            api.MapGet("/InfKubaRbbs/GetAllAxisInBoundingBox", (double minX, double minY, double maxX, double maxY) =>
                Results.Json(Outside.AxesInBox(store, minX, minY, maxX, maxY), Store.Json));
        }

        /// <summary>
        /// What the device needs to know at each sync. The device is reported as the server holds
        /// it: a registration never gets past the activation request.
        /// </summary>
        private static MobileMetadataResponse Metadata(Store store, Caller caller, MobileMetadataRequest request)
        {
            // The update asked of the app: SuggestUpdate / ForceUpdate as the data folder's update.json sets them.
            var update = Store.ReadJson<MobileMetadataResponse>(Path.Combine(store.DataDir, "update.json"));
            // Without update.json both flags are false. The timestamp fixed here is the upper
            // bound of the change window below, so a record changed after it is left for the next
            // sync.
            var response = new MobileMetadataResponse { Timestamp = store.Stamp(), Device = store.GetDevice(caller), SuggestUpdate = update?.SuggestUpdate == true, ForceUpdate = update?.ForceUpdate == true };
            foreach (var form in store.GetForms())
            {
                // A list used by several fields of the form is reported once. Lists the store does
                // not know are skipped.
                var metadata = new FormMetadata { Id = form.Id, Version = form.Version, MandantIds = form.FormMandants.Select(m => m.MandantId).ToList() };
                foreach (var listId in form.Fields.Where(f => f.LstId != null).Select(f => f.LstId.Value).Distinct())
                {
                    var list = store.GetList(listId);
                    if (list != null)
                        metadata.Lists.Add(new ListMetadata { Id = list.Id, Version = list.Version });
                }
                response.FormMetadataList.Add(metadata);
            }
            response.PackagesMetadata = store.GetPackages();

            // With no LocalPackages, records that belong to packages are never reported.
            var localPackages = (request.LocalPackages ?? new List<Guid>()).ToHashSet();
            // The window excludes LastSyncDate and includes Timestamp. With LastSyncDate 100 and
            // Timestamp 105, a change at 100 is skipped because the last sync already delivered
            // it, and a change at 105 is sent.
            foreach (var record in store.GetRecords(r => r.ServerChangeDateOffset > request.LastSyncDate && r.ServerChangeDateOffset <= response.Timestamp))
            {
                // A record in no package is role related. A record in a package the device holds
                // is package related. A record in any other package is left out.
                var packageId = store.PackageOf(record.Id);
                if (packageId == null)
                    response.RoleRelatedObjectIds.Add(record.Id);
                else if (localPackages.Contains(packageId.Value))
                    response.PackageRelatedObjectIds.Add(record.Id);
            }
            return response;
        }

        /// <summary>
        /// The hub is sent nothing for an empty delete, but the reply is OK either way.
        /// </summary>
        private static IResult Deleted(IHubContext<MobileHub, IMobileHubClient> hub, HttpContext c, List<Guid> ids)
        {
            if (ids.Count > 0)
                hub.Clients.AllExcept(MobileHub.ConnectionsOf(Who(c).DeviceUid)).FormDataDeleted(ids);
            return Results.Ok();
        }

        private static IResult Part(string path, int partIndex, int partSize)
        {
            var bytes = Store.ReadPart(path, partIndex, partSize);
            return bytes == null ? Results.NotFound() : Results.Json(bytes, Store.Json);
        }

        /// <summary>
        /// Outside returns null only when the list has no listitems file, and that becomes 404. A
        /// file with no items nearby gives an empty list.
        /// </summary>
        private static IResult ListItems(Store store, Guid listId, double latitude, double longitude)
        {
            var items = Outside.ListItems(store, listId, latitude, longitude);
            return items == null ? Results.NotFound() : Results.Json(items, Store.Json);
        }

        /// <summary>
        /// The media values of a record (those of its media fields that name a file), one
        /// metadata each.
        /// </summary>
        private static IEnumerable<MediaFileMetadata> MediaValues(Store store, SelvedexObjectModel record)
        {
            // A record whose form is unknown yields no media values.
            var form = store.GetForm(record.FormDefinitionId);
            if (form == null)
                yield break;
            foreach (var field in Store.AllFields(record))
            {
                // Fields with no definition in the form, or whose definition is not a media field,
                // are skipped.
                var definition = form.Fields.FirstOrDefault(f => f.Id == field.FormFieldDefinitionId);
                if (definition == null || !definition.IsMedia())
                    continue;
                // Empty values are skipped, because only a value naming a file stands for a media
                // file.
                foreach (var value in field.Values.Where(v => !string.IsNullOrEmpty(v.ValueStr)))
                {
                    // The switch maps Photo, Voice and Signature to their media types. Any other
                    // media field type is reported as Pdf.
                    yield return new MediaFileMetadata
                    {
                        FormDefinitionId = record.FormDefinitionId,
                        FormFieldDefinitionId = field.FormFieldDefinitionId,
                        FormDataFieldId = value.Id,
                        FormDataId = record.Id,
                        FileName = value.ValueStr,
                        MediaType = definition.FieldType,
                        Type = definition.FieldType switch
                        {
                            FormFieldType.Photo => MediaFileType.Picture,
                            FormFieldType.Voice => MediaFileType.Voice,
                            FormFieldType.Signature => MediaFileType.Signature,
                            _ => MediaFileType.Pdf,
                        },
                    };
                }
            }
        }

        /// <summary>
        /// The file with its content, or marked missing (with the time it was first seen missing).
        /// </summary>
        private static MediaFile Media(Store store, MediaFileMetadata metadata, Guid fileId)
        {
            // ReadMedia looks the file up by this id together with the record, field and file name
            // in the metadata. Leftover ids from DownloadMediaFiles carry only the id.
            var content = store.ReadMedia(fileId, metadata.FormDataId, metadata.FormFieldDefinitionId, metadata.FileName);
            if (content == null)
            {
                // The caller's metadata object is changed in place, so the flags also appear in
                // the MediaFile built below.
                metadata.IsMissingServerSide = true;
                metadata.IsMissingSince = store.MissingSince(fileId);
            }
            return new MediaFile { MetadataInfo = metadata, Content = content };
        }
    }
}
