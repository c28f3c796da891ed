// Stands in for the outside services the app reaches by URL and for the server's geodata:
// the elevation look-up (Google Elevation's shape; Constants.Google.ElevationApiUrl points at this
// server when SELVEDEX_SERVER_URL is set), the Wassernetz feature source of the dynamic lists (a
// list's sourceUrl, "{SERVER_URL}/wassernetz?bbox={BOX_WGS_84}"), the external and WFS list items,
// and the axes of the linear reference system (InfKubaRbbs). All of it is computed from files in
// the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.WebApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Selvedex.Server
{
    public static class Outside
    {
        /// <summary>
        /// An axis as kept in axes.json: its line in LV95 metres and its reference points.
        /// </summary>
        public class AxisLine : Axis
        {
            public List<double[]> Points { get; set; } = new List<double[]>();
        }

        /// <summary>
        /// The elevation grid of elevation.json: heights in metres, row i at latitude
        /// minLatitude + i * step, column j at longitude minLongitude + j * step.
        /// </summary>
        public class ElevationGrid
        {
            public double MinLatitude { get; set; }
            public double MinLongitude { get; set; }
            public double Step { get; set; }
            public List<double[]> Heights { get; set; } = new List<double[]>();
        }

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/maps/api/elevation/json", (string locations) =>
            {
                var grid = Store.ReadJson<ElevationGrid>(Path.Combine(store.DataDir, "elevation.json"));
                var results = new List<object>();
                foreach (var location in (locations ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = location.Split(',');
                    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                        return Results.Json(new { results = Array.Empty<object>(), status = "INVALID_REQUEST" });
                    var elevation = grid == null ? null : Elevation(grid, lat, lng);
                    if (elevation != null)
                        results.Add(new { elevation = elevation.Value, location = new { lat, lng }, resolution = grid.Step * 111320 });
                }
                return Results.Json(new { results, status = results.Count > 0 ? "OK" : "ZERO_RESULTS" });
            });

            app.MapGet("/wassernetz", (string bbox) =>
            {
                var box = ParseBox(bbox);
                var collection = ReadFeatures(Path.Combine(store.DataDir, "wassernetz.geojson"));
                if (box == null || collection == null)
                    return box == null ? Results.BadRequest() : Results.NotFound();
                var features = new JsonArray(Features(collection).Where(f => Intersects(f, box)).Select(f => f.DeepClone()).ToArray());
                return Results.Text(new JsonObject { ["type"] = "FeatureCollection", ["features"] = features }.ToJsonString(), "application/json");
            });
        }

        /// <summary>
        /// Bilinear interpolation in the grid; null outside it.
        /// </summary>
        public static double? Elevation(ElevationGrid grid, double latitude, double longitude)
        {
            var row = (latitude - grid.MinLatitude) / grid.Step;
            var column = (longitude - grid.MinLongitude) / grid.Step;
            if (grid.Step <= 0 || grid.Heights.Count == 0 || row < 0 || column < 0 || row > grid.Heights.Count - 1 || column > grid.Heights[0].Length - 1)
                return null;
            int r0 = (int)Math.Floor(row), c0 = (int)Math.Floor(column);
            int r1 = Math.Min(r0 + 1, grid.Heights.Count - 1), c1 = Math.Min(c0 + 1, grid.Heights[0].Length - 1);
            double fr = row - r0, fc = column - c0;
            var south = grid.Heights[r0][c0] * (1 - fc) + grid.Heights[r0][c1] * fc;
            var north = grid.Heights[r1][c0] * (1 - fc) + grid.Heights[r1][c1] * fc;
            return Math.Round(south * (1 - fr) + north * fr, 2);
        }

        /// <summary>
        /// The items of listitems/&lt;listId&gt;.geojson that lie in the 0.1° box around the
        /// position (the box the app asks Wassernetz for), nearest first; items without a geometry
        /// are always given. Null when the list has no such file.
        /// </summary>
        public static List<ListItemModel> ListItems(Store store, Guid listId, double latitude, double longitude)
        {
            var collection = ReadFeatures(Path.Combine(store.DataDir, "listitems", listId + ".geojson"));
            if (collection == null)
                return null;
            var box = new[] { latitude - 0.05, longitude - 0.05, latitude + 0.05, longitude + 0.05 };
            var items = new List<(double Distance, ListItemModel Item)>();
            var index = 0;
            foreach (var feature in Features(collection))
            {
                index++;
                if (feature["geometry"] != null && !Intersects(feature, box))
                    continue;
                var properties = feature["properties"] as JsonObject ?? new JsonObject();
                var item = properties.Deserialize<ListItemModel>(Store.Json);
                if (!properties.Any(p => string.Equals(p.Key, "id", StringComparison.OrdinalIgnoreCase)))
                    item.Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{listId}/{index}")));
                item.IsExternalItem = true;
                item.ExternalItemKey ??= feature["id"]?.ToString();
                var distance = Positions(feature["geometry"]).Select(p => Math.Pow(p[1] - latitude, 2) + Math.Pow(p[0] - longitude, 2)).DefaultIfEmpty(0).Min();
                items.Add((distance, item));
            }
            return items.OrderBy(i => i.Distance).Select(i => i.Item).ToList();
        }

        /// <summary>
        /// The point (x, y in LV95 metres) on the axis: its nearest place on the axis line, given
        /// from the last reference point before it (U along the axis, V across it, left positive,
        /// W in height, which the stand-in does not know). Null when the axis is unknown or no
        /// reference point lies before that place.
        /// </summary>
        public static LinearPoint ToLinearPoint(Store store, double x, double y, Guid axisId)
        {
            var axis = ReadAxes(store).FirstOrDefault(a => a.Id == axisId);
            if (axis == null || axis.Points.Count == 0)
                return null;

            double best = double.MaxValue, station = 0, side = 0, run = 0;
            for (var i = 0; i < Math.Max(axis.Points.Count - 1, 1); i++)
            {
                var p0 = axis.Points[i];
                var p1 = axis.Points[Math.Min(i + 1, axis.Points.Count - 1)];
                double dx = p1[0] - p0[0], dy = p1[1] - p0[1], length = Math.Sqrt(dx * dx + dy * dy);
                var t = length == 0 ? 0 : Math.Clamp(((x - p0[0]) * dx + (y - p0[1]) * dy) / (length * length), 0, 1);
                var distance = Math.Sqrt(Math.Pow(x - (p0[0] + t * dx), 2) + Math.Pow(y - (p0[1] + t * dy), 2));
                if (distance < best)
                {
                    best = distance;
                    station = run + t * length;
                    side = Math.Sign(dx * (y - p0[1]) - dy * (x - p0[0]));
                }
                run += length;
            }

            var refPoint = axis.RefPoints.Where(r => r.AbsoluteCalibratedU <= station).OrderByDescending(r => r.AbsoluteCalibratedU).FirstOrDefault();
            if (refPoint == null)
                return null;
            return new LinearPoint
            {
                RefPoint = refPoint,
                U = Math.Round((decimal)(station - refPoint.AbsoluteCalibratedU), 3),
                V = Math.Round((decimal)(side * best), 3),
                W = 0,
            };
        }

        /// <summary>
        /// The axes whose line crosses the box (LV95 metres).
        /// </summary>
        public static List<Axis> AxesInBox(Store store, double minX, double minY, double maxX, double maxY)
        {
            return ReadAxes(store)
                .Where(a => Enumerable.Range(0, Math.Max(a.Points.Count - 1, a.Points.Count > 0 ? 1 : 0)).Any(i =>
                    SegmentInBox(a.Points[i], a.Points[Math.Min(i + 1, a.Points.Count - 1)], minX, minY, maxX, maxY)))
                .Select(a => new Axis { Id = a.Id, Nummer = a.Nummer, Name = a.Name, RefPoints = a.RefPoints })
                .ToList();
        }

        private static List<AxisLine> ReadAxes(Store store)
        {
            return Store.ReadJson<List<AxisLine>>(Path.Combine(store.DataDir, "axes.json")) ?? new List<AxisLine>();
        }

        /// <summary>
        /// Liang-Barsky: whether the segment a-b has a part inside the box.
        /// </summary>
        private static bool SegmentInBox(double[] a, double[] b, double minX, double minY, double maxX, double maxY)
        {
            double t0 = 0, t1 = 1, dx = b[0] - a[0], dy = b[1] - a[1];
            foreach (var (p, q) in new[] { (-dx, a[0] - minX), (dx, maxX - a[0]), (-dy, a[1] - minY), (dy, maxY - a[1]) })
            {
                if (p == 0)
                {
                    if (q < 0)
                        return false;
                    continue;
                }
                var r = q / p;
                if (p < 0)
                    t0 = Math.Max(t0, r);
                else
                    t1 = Math.Min(t1, r);
                if (t0 > t1)
                    return false;
            }
            return true;
        }

        #region GeoJSON

        private static JsonNode ReadFeatures(string path)
        {
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }

        private static IEnumerable<JsonNode> Features(JsonNode collection)
        {
            return (collection["features"] as JsonArray ?? new JsonArray()).Where(f => f != null);
        }

        /// <summary>
        /// "minLat,minLon,maxLat,maxLon", as the app's GetWgs84BoundingBox writes it.
        /// </summary>
        private static double[] ParseBox(string bbox)
        {
            var values = (bbox ?? "").Split(',').Select(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
            return values.Length == 4 && !values.Any(double.IsNaN) ? values : null;
        }

        /// <summary>
        /// Whether the feature's extent meets the box (minLat, minLon, maxLat, maxLon).
        /// </summary>
        private static bool Intersects(JsonNode feature, double[] box)
        {
            var positions = Positions(feature["geometry"]).ToList();
            return positions.Count > 0
                && positions.Min(p => p[1]) <= box[2] && positions.Max(p => p[1]) >= box[0]
                && positions.Min(p => p[0]) <= box[3] && positions.Max(p => p[0]) >= box[1];
        }

        /// <summary>
        /// Every [longitude, latitude] position of a geometry, at any depth.
        /// </summary>
        private static IEnumerable<double[]> Positions(JsonNode node)
        {
            if (node is JsonObject geometry)
            {
                foreach (var inner in new[] { geometry["coordinates"] }.Concat((geometry["geometries"] as JsonArray ?? new JsonArray()).ToArray()))
                    foreach (var position in Positions(inner))
                        yield return position;
            }
            else if (node is JsonArray array && array.Count >= 2 && array[0] is JsonValue)
            {
                yield return new[] { array[0].GetValue<double>(), array[1].GetValue<double>() };
            }
            else if (node is JsonArray nested)
            {
                foreach (var inner in nested)
                    foreach (var position in Positions(inner))
                        yield return position;
            }
        }

        #endregion
    }
}
