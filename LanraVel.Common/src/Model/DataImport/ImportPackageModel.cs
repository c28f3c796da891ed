/*
 * Import state of a form's data package, with derived flags for the imported, processing and error
 * states. The flags and the form definition are excluded from JSON.
 */
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition;
using System;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Model.DataImport
{
    public class ImportPackageModel : BaseModel
    {
        public Guid FormId { get; set; }
        public string Name { get; set; }
        public short Version { get; set; }
        public int ItemsCount { get; set; }
        public long ZipSize { get; set; }
        public ImportPackageStatus? State { get; set; }
        public string ErrorMessage { get; set; }
        public DateTimeOffset LastSyncDate { get; set; } = DateTimeOffset.MinValue;

        [JsonIgnore]
        public FormDefinitionModel FormDefinition { get; set; }
        [JsonIgnore]
        public bool IsImported => State > ImportPackageStatus.ImportDataFailed;
        [JsonIgnore]
        public bool IsProcessing => !IsInError && State != ImportPackageStatus.ReadyForStart && State != ImportPackageStatus.NewVersionAvailable && State != ImportPackageStatus.UpToDate;
        [JsonIgnore]
        public bool IsInError => State == ImportPackageStatus.DownloadDataFailed || State == ImportPackageStatus.ImportDataFailed || State == ImportPackageStatus.DownloadMediaFailed || State == ImportPackageStatus.UnzippingMediaFailed || State == ImportPackageStatus.BuildingMiniaturesFailed;
    }
}
