/*
 * Represents one form-data object: header data, a location or map shapes, field values in Fields
 * and nested DynamicFields, field history and workflow status history, with change tracking from
 * the base model. After deserialization FormDefinition is null until MapDefinition links each
 * top-level field to its definition, and the field queries below then read those definitions.
 * Merge folds a server copy into this instance inside a PropertyChangedLocker scope. Lifetime is
 * counted by usage: IncrementCounterUsage adds a holder, and Dispose removes one and, once none
 * are left after a five-second wait, raises UsageDisposed once.
 */
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData.Metadata;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.User;
using LanraVel.Common.Model.Workflow;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools;
using Newtonsoft.Json;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormData
{
    public class SelvedexObjectModel : NotifyPropertyChangedBaseModel, IDisposable
    {
        private double _latitude;
        private double _longitude;
        private Guid _rootId;
        private Guid? _parentId;
        private Guid? _campaignId;
        private bool _isNew;
        /// <summary>
        /// Keeps UsageDisposed from being raised twice when several delayed Dispose calls all find
        /// the counter at 0.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Starts at 1 for the first holder, so the counter reaches 0 only after one more Dispose
        /// call than IncrementCounterUsage calls.
        /// </summary>
        private int _usageCounter = 1;
        private readonly object _lockUsageCounter = new object();

        /// <summary>
        /// Static, so one value is shared by every instance.
        /// </summary>
        public static string MediaDirectoryPath { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public override bool EnablePropertyChanged { get; set; }

        public Guid FormDefinitionId { get; set; }

        /// <summary>
        /// Ignored by both JSON serializers, so a deserialized instance has no definition until
        /// MapDefinition is called.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public FormDefinitionModel FormDefinition { get; set; }
        /// <summary>
        /// Raised with null event args when Dispose finds no holder left after its wait.
        /// </summary>
        public event EventHandler UsageDisposed;

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsUsagePrepared { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsFormulaInitialized { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Number "A1" and Name "Pump" give "A1 - Pump"; a null or empty Number gives just Name.
        /// </summary>
        public string Title => string.IsNullOrEmpty(Number) ? Name : Number + " - " + Name;
        public int Order { get; set; }
        public string FormName { get; set; }
        public Priority? Priority { get; set; }
        public double Latitude
        {
            get => _latitude;
            set
            {
                Set(ref _latitude, value);
                // HasCoordinates depends on both coordinates, so each setter also raises its
                // change notification.
                NotifyPropertyChanged(nameof(HasCoordinates));
            }
        }
        public double Longitude
        {
            get => _longitude;
            set
            {
                Set(ref _longitude, value);
                NotifyPropertyChanged(nameof(HasCoordinates));
            }
        }
        /// <summary>
        /// A zero on either axis counts as no location: Latitude 0 with Longitude 12 gives false.
        /// </summary>
        public bool HasCoordinates => Latitude != 0.0 && Longitude != 0.0;
        public List<UnitPolygon> Polygons { get; set; } = new List<UnitPolygon>();
        public List<UnitPolyline> Polylines { get; set; } = new List<UnitPolyline>();
        public short FormDefVersion { get; set; }
        public string LanguageCode { get; set; }

        public Guid RootId
        {
            get => _rootId;
            set => Set(ref _rootId, value);
        }

        public Guid? ParentId
        {
            get => _parentId;
            set => Set(ref _parentId, value);
        }

        public Guid? CampaignId
        {
            get => _campaignId;
            set { Set(ref _campaignId, value); }
        }
        public Guid? MandantId { get; set; }

        public Guid? CreateUserId { get; set; }
        public Guid? ChangeUserId { get; set; }
        /// <summary>
        /// Any object that has a creator id counts as a user object.
        /// </summary>
        public bool IsUserObject => CreateUserId != null;

        public DateTimeOffset? LastMailingDate { get; set; }

        public DateTimeOffset? DeleteDate { get; set; }

        /// <summary>
        /// Set to the same value as ChangeDate after each sync, thus allowing to check if version is up to date in the UI.
        /// </summary>
        public DateTimeOffset? ServerChangeDateOffset { get; set; }

        /// <summary>
        /// Local list of deleted FCFields Ids.
        /// </summary>
        public List<Guid> ClientDeletedFields { get; set; } = new List<Guid>();

        /// <summary>
        /// List of deleted FCFields Ids, updated by the server.
        /// </summary>
        public List<Guid> ServerDeletedFields { get; set; } = new List<Guid>();

        public Guid? WorkflowStatusId { get; set; }
        public UserPermission UserPermissions { get; set; }

        /// <summary>
        /// Only Newtonsoft.Json ignores this; System.Text.Json still writes it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public WorkflowStatusModel WorkflowStatus { get; set; }

        public bool IsNew { get => _isNew; set => Set(ref _isNew, value); }
        public List<SelvedexObjectFieldModel> Fields { get; set; } = new List<SelvedexObjectFieldModel>();
        public DynamicFieldList DynamicFields { get; set; } = new DynamicFieldList();

        public List<SelvedexObjectFieldHistoryModel> History { get; set; } = new List<SelvedexObjectFieldHistoryModel>();

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public override bool HasChanged
        {
            // Reports true if the object itself, any top-level field or any dynamic field changed;
            // the setter only touches the object's own flag, so MarkAsUnchanged has to clear the
            // fields one by one.
            get => base.HasChanged || Fields.Any(f => f.HasChanged)  || DynamicFields.Any(d => d.HasChanged);
            set => base.HasChanged = value;
        }


        /// <summary>
        /// Set when the object has been edited, to be synchronized with the server.
        /// </summary>
        public bool ToSync { get; set; }

        /// <summary>
        /// History of the workflow status changes.
        /// </summary>
        public ObservableCollection<WorkflowStatusHistoryModel> WorkflowStatusHistory { get; set; } = new ObservableCollection<WorkflowStatusHistoryModel>();

        public override string ToString() => $"{Number} - {Name} - {Id}";

        /// <summary>
        /// UnitPoint takes longitude first, then latitude.
        /// </summary>
        public UnitPoint GetCoordinates() => new UnitPoint(Longitude, Latitude);

        public MapShapeType GetShapeType()
        {
            // With no shapes at all, the object is represented by its single point.
            if (Polygons.Count == 0
                && Polylines.Count == 0)
                return MapShapeType.Marker;

            // MapShapeType is combined as flags: an object with both kinds yields Polyline |
            // Polygon, which matches neither single-kind case in the switches below.
            MapShapeType shapeType = 0;
            if (Polylines.Count > 0)
                shapeType |= MapShapeType.Polyline;
            if (Polygons.Count > 0)
                shapeType |= MapShapeType.Polygon;
            return shapeType;
        }

        /// <summary>
        /// When both flags are set, the combined value falls to the default branch, which returns
        /// both polygons and polylines.
        /// </summary>
        public List<IShape> GetShapes()
        {
            var shapes = new List<IShape>();
            switch (GetShapeType())
            {
                case MapShapeType.Marker: shapes.Add(new UnitPoint(Longitude, Latitude)); break;
                case MapShapeType.Polygon: shapes.AddRange(Polygons); break;
                case MapShapeType.Polyline: shapes.AddRange(Polylines); break;
                default: shapes.AddRange(Polygons); shapes.AddRange(Polylines); break;
            }
            return shapes;
        }

        /// <summary>
        /// With both shape kinds present, the combined type falls to the default branch and the
        /// vertices of all polygons and polylines are returned.
        /// </summary>
        public List<UnitPoint> GetShapeCoordinatesList()
        {
            var points = new List<UnitPoint>();
            var shapeType = GetShapeType();
            switch (shapeType)
            {
                case MapShapeType.Polygon:
                    foreach (var polygon in Polygons)
                        points.AddRange(polygon.Geopath);
                    return points;
                case MapShapeType.Polyline:
                    foreach (var line in Polylines)
                        points.AddRange(line.Geopath);
                    return points;
                default:
                    if (Polygons.Count > 0 && Polylines.Count > 0)
                    {
                        foreach (var polygon in Polygons)
                            points.AddRange(polygon.Geopath);
                        foreach (var line in Polylines)
                            points.AddRange(line.Geopath);
                        return points;
                    }
                    // Reached for Marker, where there are no shapes, so the object's own point is
                    // returned.
                    points.Add(new UnitPoint(Longitude, Latitude));
                    return points;
            }
        }

        /// <summary>
        /// Returns the first Coordinates field or null; call MapDefinition first, since the lambda
        /// reads each field's FormFieldDefinition.
        /// </summary>
        public SelvedexObjectFieldModel GetCoordinatesField()
        {
            return Fields.FirstOrDefault(f => f.FormFieldDefinition.FieldType == FormFieldType.Coordinates);
        }

        #region  Changed Tracking

        /// <summary>
        /// Enables tracking on each field, on each of its values and on its Bezugspunkt when
        /// present.
        /// </summary>
        private static void ActivateTrackChanges(IList<SelvedexObjectFieldModel> fields)
        {
            foreach (var field in fields)
            {
                field.ActivateTrackChanges();
                foreach (var item in field.Values)
                    item.ActivateTrackChanges();
                field.Bezugspunkt?.ActivateTrackChanges();
            }
        }

        /// <summary>
        /// Walks the dynamic field tree: each node's StandardFields go through the field overload
        /// and its nested DynamicFields back through this one.
        /// </summary>
        private static void ActivateTrackChanges(IList<DynamicFieldModel> dynamicFields)
        {
            foreach (var field in dynamicFields)
            {
                field.ActivateTrackChanges();
                ActivateTrackChanges(field.StandardFields);
                ActivateTrackChanges(field.DynamicFields);
            }
        }

        public override void ActivateTrackChanges()
        {
            ActivateTrackChanges(Fields);
            ActivateTrackChanges(DynamicFields);
            // The object's own tracking is enabled last, after every field below it.
            base.ActivateTrackChanges();
        }

        #endregion  Changed Tracking

        /// <summary>
        /// Used to skip notify event.
        /// </summary>
        public void MarkAsUnchanged()
        {
            // Field, Bezugspunkt and value flags are cleared before the object's own flag, because
            // the HasChanged getter would still read them as changed.
            foreach (var field in Fields)
            {
                field.HasChanged = false;
                if (field.Bezugspunkt != null)
                    field.Bezugspunkt.HasChanged = false;
                foreach (var item in field.Values)
                    item.HasChanged= false;
            }
            HasChanged = false;
        }

        public List<Guid> GetNestedIds()
        {
            var ids = new List<Guid>();
            // Newest NestedForm fields come first, so their child ids lead the list.
            var nestedFields = Fields.Where(f => f.FormFieldDefinition.FieldType == FormFieldType.NestedForm).OrderByDescending(f => f.CreateDateOffset);
            foreach (var nestedField in nestedFields)
            {
                // One NestedForm (lanraVelId) has a group of child forms (one value per child object).
                ids.AddRange(nestedField.Values.Where(v => v.ValueChildId != null).Select(v => v.ValueChildId.Value));
            }
            return ids;
        }

        public SelvedexObjectFieldModel GetDefaultPhotoField()
        {
            return Fields.FirstOrDefault(f => f.FormFieldDefinition.FieldType == FormFieldType.Photo
                                                && f.FormFieldDefinition.IsDefaultPhoto);
        }

        public string GetDefaultPhotoRelativePath(bool getMiniaturePath = false)
        {
            var photoField = GetDefaultPhotoField();

            if (photoField == null || !photoField.HasValue)
                return null;

            // The first value by Order, then by CreateDateOffset, is the default photo; if its
            // ValueStr is empty the result is null.
            var photoFilename = photoField.Values.OrderBy(f => f.Order).ThenBy(f => f.CreateDateOffset).FirstOrDefault()?.ValueStr;
            if (string.IsNullOrEmpty(photoFilename))
                return null;

            var photoMiniaturePrefix = getMiniaturePath ? "mini_" : string.Empty;
            // Builds FormDefinitionId, field definition Id and file name joined by Path.Combine;
            // with miniatures, a file "a.jpg" becomes "mini_a.jpg".
            return Path.Combine(photoField.FormFieldDefinition.FormDefinitionId.ToString(), photoField.FormFieldDefinition.Id.ToString(), photoMiniaturePrefix + photoFilename);
        }

        public string GetDefaultPhotoMiniatureRelativePath()
        {
            return GetDefaultPhotoRelativePath(true);
        }

        /// <summary>
        /// Must run before the field queries here, which read FormFieldDefinition on the top-level
        /// fields; fields inside DynamicFields are not mapped by this method.
        /// </summary>
        public void MapDefinition(FormDefinitionModel formDefinition)
        {
            FormDefinition = formDefinition;
            foreach (var field in Fields)
                field.FormFieldDefinition = FormDefinition.GetFieldDefinition(field.FormFieldDefinitionId);
        }

        /// <summary>
        /// used for file cache management
        /// </summary>
        /// <param name="fileId">
        /// the file to search
        /// </param>
        public bool ContainsFile(Guid fileId)
        {
            // Matches fileId against the Id of each value in media fields that have values,
            // including fields inside DynamicFields.
            return GetFieldsHavingFiles().Any(field => field.Values.Any(v => v.Id == fileId));
        }

        public SelvedexObjectFieldModel GetStandardFieldByDefId(Guid fieldDefId)
        {
            // Matches on the definition id; SingleOrDefault throws InvalidOperationException if
            // two top-level fields share it.
            return Fields.SingleOrDefault(f => f.FormFieldDefinitionId == fieldDefId);
        }
        public SelvedexObjectFieldModel GetDynamicStandardField(Guid fieldDefId, Guid parentFdfId)
        {
            // Asks each dynamic field for a match; throws InvalidOperationException if more than
            // one returns a field.
            return DynamicFields.Select(d => d.GetDynamicStandardField(fieldDefId, parentFdfId))
                                .SingleOrDefault(f => f != null);
        }

        public List<SelvedexObjectFieldModel> GetFieldsHavingFiles()
        {
            // Only media fields with at least one value count.
            var mediaFields = Fields.Where(f => f.FormFieldDefinition.IsMedia() && f.Values.Count > 0).ToList();
            mediaFields.AddRange(DynamicFields.GetFieldsHavingFiles());
            return mediaFields;
        }

        public List<SelvedexObjectFieldHistoryModel> GetFilesHistoFields()
        {
            // A null History yields an empty list rather than null.
            if (History == null)
                return new List<SelvedexObjectFieldHistoryModel>();

            return History.Where(h => h.Values.Count > 0).ToList();
        }

        public void AddField(SelvedexObjectFieldModel fieldModel, Guid? fdfParentFdfId)
        {
            // Without a parent id the field is added at the top level.
            if (fdfParentFdfId == null)
            {
                Fields.Add(fieldModel);
                return;
            }
            // A direct child of DynamicFields is tried first, then a nested one found through
            // GetDynamicField; more than one match at either step throws
            // InvalidOperationException.
            var dynamicField = DynamicFields.SingleOrDefault(d => d.Id == fdfParentFdfId.Value);
            dynamicField ??= DynamicFields.Select(df => df.GetDynamicField(fdfParentFdfId.Value)).SingleOrDefault(df => df != null);
            if (dynamicField == null)
                throw new NotSupportedException($"Dynamic field {fdfParentFdfId} not found.");
            dynamicField.StandardFields.Add(fieldModel);
        }

        public List<DynamicFieldModel> GetDynamicFields(Guid dynamicFieldId)
        {
            return DynamicFields.GetDynamicFields(dynamicFieldId);
        }

        /// <summary>
        /// Update local object with the <paramref name="newVersion"/> version.
        /// </summary>
        /// <param name="newVersion"></param>
        public void Merge(SelvedexObjectModel newVersion)
        {
            // The locker is disposed on every exit, including the early returns below.
            using (new PropertyChangedLocker(this, true))
            {
                // A version that carries no server change date is not merged.
                if (newVersion.ServerChangeDateOffset == null)
                    return;

                // If object does not need to be updated, return : local version == newVersion
                if (newVersion.ServerChangeDateOffset == ServerChangeDateOffset && newVersion.ChangeDateOffset == this.ChangeDateOffset)
                    return;

                // Location is set to the new version if the ChangeDate is newer
                if (newVersion.ChangeDateOffset > ChangeDateOffset)
                {
                    Longitude = newVersion.Longitude;
                    Latitude = newVersion.Latitude;
                    // The lists are taken by reference, so both objects then share the same
                    // Polygons and Polylines instances.
                    Polygons = newVersion.Polygons;
                    Polylines = newVersion.Polylines;
                    ChangeDateOffset = newVersion.ChangeDateOffset;
                }

                // These header fields are copied even when the local ChangeDateOffset is newer:
                // local 10:00 against server 09:00 keeps the local location but takes the server
                // Name.
                Number = newVersion.Number;
                Name = newVersion.Name;
                FormName = newVersion.FormName;

                RootId = newVersion.RootId;
                ParentId = newVersion.ParentId;
                CampaignId = newVersion.CampaignId;

                WorkflowStatusId = newVersion.WorkflowStatusId;
                WorkflowStatus = newVersion.WorkflowStatus;
                UserPermissions = newVersion.UserPermissions;

                Priority = newVersion.Priority;
                CreateUserId = newVersion.CreateUserId;
                ChangeUserId = newVersion.ChangeUserId;
                CreateDateOffset = newVersion.CreateDateOffset;
                DeleteDate = newVersion.DeleteDate;
                LastMailingDate = newVersion.LastMailingDate;

                // Deleted fields from a FormDataMergeFromServer
                ServerDeletedFields = newVersion.ServerDeletedFields;
                // After this, a later Merge with the same server and change dates returns early at
                // the equality check above.
                ServerChangeDateOffset = newVersion.ServerChangeDateOffset;
                // Add new nodes
                newVersion.WorkflowStatusHistory.Where(newItem => WorkflowStatusHistory.All(h => h.Id != newItem.Id))
                          .ToList()
                          .ForEach(newItem => WorkflowStatusHistory.Add(newItem));


                // Runs before the field loop, so only fields that are already local are checked;
                // fields added from newVersion below are taken as they are.
                CheckDeletedFields(newVersion.ServerDeletedFields);

                foreach (var sourceField in newVersion.Fields)
                {
                    // Fields are matched by definition id; unmatched source fields are added by
                    // reference, matched ones are merged in place.
                    var localField = Fields.FirstOrDefault(f => f.FormFieldDefinitionId == sourceField.FormFieldDefinitionId);
                    if (localField == null)
                        Fields.Add(sourceField);
                    else
                        localField.Merge(sourceField);
                }

                DynamicFields.Merge(newVersion.DynamicFields);
            }
        }

        private void CheckDeletedFields(List<Guid> serverDeletedFields)
        {
            // An empty list returns early; only top-level Fields are checked, not fields inside
            // DynamicFields.
            if (serverDeletedFields.Count == 0)
                return;

            foreach (var field in Fields)
                field.CheckDeletedValues(serverDeletedFields);
        }

        public SelvedexObjectFieldModel GetStandardField(Guid fdfId)
        {
            // Matches the field's own Id, not its definition id as GetStandardFieldByDefId does;
            // dynamic fields are searched in order only while nothing has been found.
            var standardField = Fields.FirstOrDefault(o => o.Id == fdfId);
            foreach (var dynamicField in DynamicFields)
            {
                if (standardField != null)
                    break;
                standardField = dynamicField.GetDynamicStandardField(fdfId);
            }
            return standardField;
        }

        // -------------------------------------------------------
        // Dispose methods

        public void IncrementCounterUsage()
        {
            // The lock only serializes increments with each other; Dispose decrements without
            // taking it.
            lock (_lockUsageCounter)
            {
                // One more usage
                Interlocked.Increment(ref _usageCounter);
            }
        }

        /// <summary>
        /// Being async void, it returns to the caller at the delay, and callers cannot await it or
        /// see its outcome.
        /// </summary>
        public async void Dispose()
        {
            // Last use ? If yes dispose.
            Interlocked.Decrement(ref _usageCounter);
            // Another holder is still using the instance, so nothing is released yet.
            if (_usageCounter > 0)
                return;

            // Wait potential reuse in queues
            await Task.Delay(5000);
            // An IncrementCounterUsage call during the five-second wait lifts the counter above 0
            // and cancels the release.
            if (_usageCounter > 0)
                return;

            if (_isDisposed)
                return;

            _isDisposed = true;

            // Notify listeners : dispose current instance
            UsageDisposed?.Invoke(this, null);
        }

        public void UpdateHierarchyProperties(SelvedexObjectModel parentObject)
        {
            // Si le traitement est réalisé sur le client, on ne renseigne que les 
            // propriétés génériques du parent.
            // Les propriétés spécifiques sont renseignées par le serveur
            if (parentObject.CampaignId != null)
                CampaignId = parentObject.CampaignId;
            else
                RootId = parentObject.RootId;

            // Stamped with the current time, so a later Merge whose ChangeDateOffset is older
            // keeps this object's location.
            ChangeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
        }
    }
}
