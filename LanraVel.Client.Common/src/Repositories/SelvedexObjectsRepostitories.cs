/*
 * Reads object summaries through the shared database service held in _dataService, inherited from
 * GenericRepository. Simple lookups use predicate or single-column queries. The list, nearest and
 * per-form queries all go through GetSummaries, which builds one raw SQL statement with positional
 * ? parameters. Callers of those three must handle a null result, which GetSummaries returns when
 * the query is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Framework.Repository;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Services.Interfaces;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;

namespace LanraVel.Client.Common.Repositories
{
    public class SelvedexObjectsRepostitories
    {

        #region SELVEDEX OBJECT SUMMARIES
        /// <summary>
        /// Reads SelvedexObjectSummary rows, mostly through one raw SQL builder shared by the list,
        /// nearest and form-filtered queries.
        /// </summary>
        public class SelvedexObjectSummaryRepository : GenericRepository<SelvedexObjectSummary>, ISelvedexObjectSummaryRepository
        {
            public SelvedexObjectSummaryRepository(IDatabaseService dataService) : base(dataService) { }

            #region GET BY ROOTID
            public async Task<List<SelvedexObjectSummary>> GetByRootIdAsync(Guid rootId)
            {
                return await _dataService.GetAllAsync<SelvedexObjectSummary>(o => o.RootId == rootId);
            }
            #endregion

            #region GET NEAREST BY FORM ID
            /// <summary>
            /// Orders one form's objects by squared distance from position, with no bounding box
            /// and no geolocation filter, so distant objects are still returned, up to 200 rows.
            /// </summary>
            public async Task<List<SelvedexObjectSummary>> GetNearestByFormId(Guid id, UnitPoint position)
            {
                return await GetSummaries(position, OrderBy.Distance, null, false, false, new List<Guid> { id });
            }
            #endregion

            #region GET ALL IDS
            public async Task<List<Guid>> GetAllIds()
            {
                return await _dataService.GetAllIds<SelvedexObjectSummary>();
            }
            #endregion

            #region GET OBJECT SUMMARIES IN LIST VIEW
            /// <summary>
            /// A null position is replaced inside GetSummaries by a default-constructed point, so
            /// Distance ordering then measures from that point.
            /// </summary>
            public async Task<List<SelvedexObjectSummary>> GetObjectSummaries(string containFilter, List<Guid> formsFilter, OrderBy orderBy, UnitPoint position = null)
            {
                return await GetSummaries(position, orderBy, containFilter, false, false, formsFilter);
            }
            #endregion

            #region GET NEAREST OBJECT SUMMARIES
            /// <summary>
            /// Restricts the rows to geolocated objects inside a box reaching about 5000 m from
            /// position, closest first, up to 250 rows across all forms.
            /// </summary>
            public async Task<List<SelvedexObjectSummary>> GetNearestObjectSummaries(UnitPoint position)
            {
                return await GetSummaries(position, OrderBy.Distance, null, true, true);
            }
            #endregion

            #region GET SUMMARIES - Used in all methods above
            /// <summary>
            /// Assembles the SELECT, FROM, WHERE, ORDER BY and LIMIT pieces and runs them with
            /// values as the parameter array. Placeholders are bound by position, so the order in
            /// which filters are added to where must match the order their arguments are added to
            /// values.
            /// </summary>
            private async Task<List<SelvedexObjectSummary>> GetSummaries(UnitPoint position, OrderBy orderBy, string containsFilter = null, bool onlyClosest = false, bool onlyGeolocated = false, List<Guid> formsFilter = null, List<Guid> excludedForms = null)
            {
                try
                {
                    if (position == null)
                    {
                        position = new UnitPoint();
                    }

                    // The four derived points lie this far north, east, south and west of position
                    // (bearings 0, 90, 180 and 270), and only the onlyClosest box filter reads
                    // them.
                    int searchAreaMeters = 5000;

                    UnitPoint north = MapCoordinatesHelper.CalculateDerivedPosition(position, searchAreaMeters, 0);
                    UnitPoint east = MapCoordinatesHelper.CalculateDerivedPosition(position, searchAreaMeters, 90);
                    UnitPoint south = MapCoordinatesHelper.CalculateDerivedPosition(position, searchAreaMeters, 180);
                    UnitPoint west = MapCoordinatesHelper.CalculateDerivedPosition(position, searchAreaMeters, 270);

                    // remove sqrt to improve speed
                    string calculatedFields = "SELECT Id, FormDefinitionId, Latitude, Longitude,        Name, Number, Subtitle, IconName, Priority, IsNew,        ParentId, RootId,        JsonPolygons, JsonPolylines, JsonWktStyle,        DefaultPhotoMiniature, CreateDateOffset, ChangeDateOffset,         ((?-Latitude)*(?-Latitude)) + ((?-Longitude)*(?-Longitude)) distSqr ";

                    // These four arguments bind the four ? in the distSqr expression in SELECT
                    // order (lat, lat, lon, lon), so they must stay ahead of every WHERE argument.
                    List<object> values = new List<object>
                    {
                        position.Latitude,
                        position.Latitude,
                        position.Longitude,
                        position.Longitude
                    };

                    var from = new List<string>{ nameof(SelvedexObjectSummary)};
                    var where = new List<string>();

                    #region FILTERS

                    if (!string.IsNullOrEmpty(containsFilter))
                    {
                        // Example: "Oak Tree" becomes "%Oak Tree%" and then "%oak%tree%", so the
                        // words match in order with anything between them; the same value binds
                        // both the Name and the Number placeholder.
                        string containFilter = "%" + containsFilter + "%";
                        where.Add($"(lower(Name) LIKE ? OR lower(Number) LIKE ?)");
                        string containsFilterFormatted = containFilter.Replace(" ", "%").ToLower();
                        values.AddRange(new List<object> { containsFilterFormatted, containsFilterFormatted });
                    }

                    // Keeps rows strictly inside the box: latitude between the south and north
                    // points, and longitude between the west and east points.
                    if (onlyClosest)
                    {
                        where.Add("(Latitude > ? and Latitude < ? and Longitude < ? and Longitude > ?)");
                        values.AddRange(new List<object> { south.Latitude, north.Latitude, east.Longitude, west.Longitude });
                    }

                    if (onlyGeolocated)
                    {
                        where.Add("IsGeolocated = 1");
                    }

                    // Form ids are written into the SQL text as quoted Guid strings rather than
                    // bound as parameters, so they add nothing to values.
                    if (formsFilter != null && formsFilter.Count > 0)
                    {
                        where.Add($"FormDefinitionId in ('{string.Join("','", formsFilter)}')");
                    }

                    // A null or empty excludedForms adds no clause, because the null-conditional
                    // compare yields false for null.
                    if (excludedForms?.Count > 0)
                    {
                        where.Add($"FormDefinitionId not in ('{string.Join("','", excludedForms)}')");
                    }

                    string fromStr = $"FROM {string.Join(" ", from)}";
                    // With no filters the WHERE keyword is omitted entirely.
                    string whereStr = where.Any() ? $"WHERE {string.Join(" AND ", where)}" : string.Empty;

                    string orderByStr;
                    // Distance sorts on the squared difference in degrees, which gives the same
                    // order as the planar distance in degrees without a square root. Any other
                    // unlisted OrderBy value leaves the rows unsorted.
                    switch (orderBy)
                    {
                        case OrderBy.Distance:
                            orderByStr = "ORDER BY distSqr ASC";
                            break;
                        case OrderBy.Number:
                            orderByStr = "ORDER BY Number DESC, CreateDateOffset DESC";
                            break;
                        case OrderBy.CreateDate:
                            orderByStr = "ORDER BY CreateDateOffset DESC, Number DESC";
                            break;
                        case OrderBy.Title:
                            orderByStr = "ORDER BY Name ASC";
                            break;
                        default:
                            orderByStr = string.Empty;
                            break;
                    }

                    // Example: onlyClosest true gives LIMIT 250; otherwise the limit is 200.
                    string query = $"{calculatedFields} {fromStr} {whereStr} {orderByStr} LIMIT {(onlyClosest ? 250 : 200)}";
                    #endregion

                    List<SelvedexObjectSummary> selvedexObjectSummary = (await _dataService.GetAllAsync<SelvedexObjectSummary>(query, values.ToArray())).ToList();
                    return selvedexObjectSummary;
                }
                catch (TaskCanceledException)
                {
                    // Cancellation, as either TaskCanceledException or its base
                    // OperationCanceledException, returns null rather than an empty list.
                    return null;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
                catch (Exception e)
                {
                    // Any other failure is reported with the method name and then rethrown
                    // unchanged.
                    AppCenterManager.Instance.Report(e, "Failed GetSummaries", nameof(GetSummaries));
                    throw;
                }
            }
            #endregion

            #region GET CHILDREN
            public async Task<List<SelvedexObjectSummary>> GetChildren(Guid parentId)
            {
                return (await _dataService.GetAllAsync<SelvedexObjectSummary>(o => o.ParentId == parentId)).ToList();
            }
            #endregion

            #region GET BY PACKAGE ID
            public async Task<List<SelvedexObjectSummary>> GetByPackageId(Guid id)
            {
                return await _dataService.QueryColumnValueAsync<SelvedexObjectSummary, Guid>(nameof(SelvedexObjectSummary.PackageId), id);
            }
            #endregion

            #region GET BY FORM DEFINITION ID 
            public async Task<List<SelvedexObjectSummary>> GetByFormDefinitionId(Guid id)
            {
                return await _dataService.QueryColumnValueAsync<SelvedexObjectSummary, Guid>(nameof(SelvedexObjectSummary.FormDefinitionId), id);
            }
            #endregion

            #region GET BY CAMPAIGN ID AND FORM DEFINITION ID
            public async Task<List<SelvedexObjectSummary>> GetByCampaignIdAndFormDefinitionId(Guid campaignId, List<Guid> formDefinitionIds)
            {
                // The campaign must match exactly, and the row's form must be one of
                // formDefinitionIds.
                return await _dataService.GetAllAsync<SelvedexObjectSummary>(o => o.CampaignId == campaignId && formDefinitionIds.Contains(o.FormDefinitionId));
            }
            #endregion

            #region GET ReadyToSync OBJECTS TO SYNC
            public async Task<List<SelvedexObjectSummary>> GetObjectsToSync()
            {
                // Rows flagged ToSync are sorted in memory after loading: grouped by ParentId,
                // then oldest CreateDateOffset first within each group.
                return (await _dataService.GetAllAsync<SelvedexObjectSummary>(o => o.ToSync))
                    .OrderBy(o => o.ParentId)
                    .ThenBy(o => o.CreateDateOffset)
                    .ToList();
            }
            #endregion
        }
        #endregion
    }
}
