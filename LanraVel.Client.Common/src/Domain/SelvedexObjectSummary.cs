/*
 * Builds a flat, SQLite-storable summary of a map object from a SelvedexObjectModel through
 * AsSelvedexObjectSummary. Shapes and style are stored as JSON string columns. The [Ignore]
 * properties Polylines, Polygons and WktStyle deserialize those columns on first read, cache the
 * result, and serialize back to JSON when assigned. GetShapeCoordinatesList turns the shapes that
 * are present into one point list and otherwise falls back to the single pin coordinate.
 */
using Newtonsoft.Json;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Services;
using LanraVel.Common.Framework.Converters;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;

namespace LanraVel.Client.Common.Domain
{
    public class SelvedexObjectSummary : ISelvedexObjectSummary
    {
        /// <summary>
        /// This value is shared by all instances and must be set before
        /// DefaultPhotoMiniatureFullPath is read for an item that has a miniature.
        /// </summary>
        public static string MediaDirectoryPath { get; set; }

        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid FormDefinitionId { get; set; }
        public Guid? ParentId { get; set; }
        public Guid RootId { get; set; }
        public Guid? CampaignId { get; set; }
        public Guid? PackageId { get; set; }
        /// <summary>
        /// Top-level objects get 999 and children get 1000, so a child always ranks one above any
        /// top-level object.
        /// </summary>
        public int ZIndex => ParentId == null ? 999 : 1000;
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public Priority? Priority { get; set; }
        public string IconName { get; set; }
        public string IconFullPath { get; set; }
        public string DefaultPhotoMiniature { get; set; }

        public string DefaultPhotoMiniatureFullPath
        {
            get
            {
                // A null or empty relative path gives null rather than the bare media directory.
                if (string.IsNullOrEmpty(DefaultPhotoMiniature))
                    return null;

                return Path.Combine(MediaDirectoryPath, DefaultPhotoMiniature);
            }
        }

        private string _jsonWktStyle;
        public string JsonWktStyle
        {
            get => _jsonWktStyle;
            set
            {
                _jsonWktStyle = value;
                // Clearing the cache makes the next WktStyle read deserialize the new JSON.
                _wktStyle = null;
            }
        }
        private WktStyle _wktStyle;
        [Ignore]
        public WktStyle WktStyle
        {
            // Missing or unparseable JSON yields a default WktStyle, which is cached but not
            // written to JsonWktStyle until the property is assigned.
            get => _wktStyle ?? (_wktStyle = JsonHelper.DeserializeObjectOrDefault<WktStyle>(JsonWktStyle) ?? new WktStyle());
            set
            {
                _wktStyle = value;
                JsonWktStyle = JsonConvert.SerializeObject(value);
            }
        }

        public bool ToSync { get; set; }
        public bool IsNew { get; set; }
        public string Packages { get; set; }
        [Ignore]
        public string Title => string.IsNullOrEmpty(Number) ? Name : $"{Number} - {Name}";
        public string Subtitle { get; set; }

        public string JsonPolylines { get; set; }

        private List<UnitPolyline> _polylines;
        [Ignore]
        public List<UnitPolyline> Polylines
        {
            // The list is cached on first read. Changing it in place updates only the cache,
            // because JsonPolylines is refreshed only when the property is assigned.
            get => _polylines ?? (_polylines = JsonHelper.DeserializeObjectOrDefault<List<UnitPolyline>>(JsonPolylines)
                 ?? new List<UnitPolyline>());
            set
            {
                _polylines = value;
                JsonPolylines = JsonConvert.SerializeObject(value);
            }
        }

        public string JsonPolygons { get; set; }

        private List<UnitPolygon> _polygons;
        [Ignore]
        public List<UnitPolygon> Polygons
        {
            // This caches the list the same way as Polylines, with JsonPolygons refreshed only on
            // assignment.
            get => _polygons ?? (_polygons = JsonHelper.DeserializeObjectOrDefault<List<UnitPolygon>>(JsonPolygons)
                 ?? new List<UnitPolygon>());
            set
            {
                _polygons = value;
                JsonPolygons = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Reading this loads both lazy lists, and it is true when either list holds at least one
        /// shape.
        /// </summary>
        public bool IsWkt => Polygons.Count > 0 || Polylines.Count > 0;
        [Ignore]
        public bool IsEditing { get; set; }

        public UserPermission UserPermissions { get; set; }
        public bool IsGeolocated { get; set; } = true;


        /// <summary>
        /// Both dates default to the moment of construction, and AsSelvedexObjectSummary overwrites
        /// them with the model's dates.
        /// </summary>
        public DateTimeOffset CreateDateOffset { get; set; } = DateTimeOffset.Now;
        public DateTimeOffset ChangeDateOffset { get; set; } = DateTimeOffset.Now;

        public override string ToString()
            => Title;

        public UnitPoint GetCoordinates()
            => new UnitPoint(Longitude, Latitude);

        /// <summary>
        /// Flattens every path of the shape into one list, for example two polygons of 4 and 5
        /// points give 9 points, as do polygons and polylines together; a pin gives its single point.
        /// </summary>
        public List<UnitPoint> GetShapeCoordinatesList()
        {
            var result = new List<UnitPoint>();
            var shapeType = MapShapeHelper.GetShapeType(this);

            switch (shapeType)
            {
                case MapShapeType.Polygon:
                    foreach (var poly in Polygons)
                    {
                        result.AddRange(poly.Geopath);
                    }
                    return result;
                case MapShapeType.Polyline:
                    foreach (var line in Polylines)
                    {
                        result.AddRange(line.Geopath);
                    }
                    return result;
                default: // Return pin coordinates
                    // When both lists are non-empty, all polygon points come first, then all
                    // polyline points; for example, one polygon of 4 points and one polyline of 3
                    // points give 7 points.
                    if (Polygons.Count > 0 && Polylines.Count > 0)
                    {
                        foreach (var poly in Polygons)
                            result.AddRange(poly.Geopath);
                        foreach (var line in Polylines)
                            result.AddRange(line.Geopath);
                        return result;
                    }
                    // Every other case, including an object with only one kind of shape that
                    // reaches this branch, returns the pin's longitude and latitude as a single
                    // point.
                    result.Add(new UnitPoint(Longitude, Latitude));
                    return result;
            }
        }
    }

    public static class SelvedexObjectModelExtension
    {
        public static SelvedexObjectSummary AsSelvedexObjectSummary(this SelvedexObjectModel selvedexObject)
        {
            // The name falls back to the form name, and the form name becomes the subtitle only
            // when it differs from the shown name. For example, Name "Pump 3" with form "Pump"
            // gives subtitle "Pump", while an empty Name gives the name "Pump" and no subtitle.
            var itemName = string.IsNullOrEmpty(selvedexObject.Name) ? selvedexObject.FormName : selvedexObject.Name;
            string subtitle = itemName == selvedexObject.FormName ? null : selvedexObject.FormName;
            // A workflow status replaces that subtitle with the status name in the object's
            // language.
            if (selvedexObject.WorkflowStatus != null)
                subtitle = selvedexObject.WorkflowStatus.StatusName.GetText(selvedexObject.LanguageCode);
            if (selvedexObject.FormDefinition == null)
                throw new NotSupportedException("Form definition must be loaded on selvedex object before calling AsSelvedexObjectSummary");

            // The initializer goes through the Polygons, Polylines and WktStyle setters, which
            // fill the JSON columns. IsGeolocated stays true unless the form definition says
            // otherwise.
            return new SelvedexObjectSummary
            {
                Id = selvedexObject.Id,
                ParentId = selvedexObject.ParentId,
                RootId = selvedexObject.RootId,
                CampaignId = selvedexObject.CampaignId,
                FormDefinitionId = selvedexObject.FormDefinitionId,
                Number = selvedexObject.Number,
                Name = itemName,
                Priority = selvedexObject.Priority,
                Subtitle = subtitle,
                DefaultPhotoMiniature = selvedexObject.GetDefaultPhotoMiniatureRelativePath(),
                IconName = FormDataManager.Instance.GetIconName(selvedexObject),
                Polygons = selvedexObject.Polygons,
                Polylines = selvedexObject.Polylines,
                Latitude = selvedexObject.Latitude,
                Longitude = selvedexObject.Longitude,
                ToSync = selvedexObject.ToSync,
                IsNew = selvedexObject.IsNew,
                ChangeDateOffset = selvedexObject.ChangeDateOffset,
                CreateDateOffset = selvedexObject.CreateDateOffset,
                WktStyle = FormDataManager.Instance.GetWktStyle(selvedexObject),
                IsGeolocated = selvedexObject.FormDefinition?.IsGeolocated ?? true,
                UserPermissions = selvedexObject.UserPermissions
            };
        }
    }
}
