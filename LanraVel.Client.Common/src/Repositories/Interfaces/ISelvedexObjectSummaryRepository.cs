/*
 * Extends the generic repository for SelvedexObjectSummary with lookups by root, package, form
 * definition, campaign and parent id, and with position-based queries that take a UnitPoint.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Framework.Repository;
using Unit.Common.Model.Map.Shapes;

namespace LanraVel.Client.Common.Repositories.Interfaces
{
    public interface ISelvedexObjectSummaryRepository : IGenericRepository<SelvedexObjectSummary>
    {
        Task<List<SelvedexObjectSummary>> GetByRootIdAsync(Guid rootId);

        Task<List<Guid>> GetAllIds();

        Task<List<SelvedexObjectSummary>> GetNearestByFormId(Guid id, UnitPoint position);

        Task<List<SelvedexObjectSummary>> GetNearestObjectSummaries(UnitPoint position);

        /// <summary>
        /// Combines a text filter, a list of form ids and a sort key. The position argument may be
        /// left out, and it is then null.
        /// </summary>
        Task<List<SelvedexObjectSummary>> GetObjectSummaries(string containFilter, List<Guid> formsFilter, OrderBy orderBy, UnitPoint position = null);

        Task<List<SelvedexObjectSummary>> GetByPackageId(Guid id);

        Task<List<SelvedexObjectSummary>> GetByFormDefinitionId(Guid id);
    
        /// <summary>
        /// Takes one campaign id together with several form definition ids.
        /// </summary>
        Task<List<SelvedexObjectSummary>> GetByCampaignIdAndFormDefinitionId(Guid campaignId, List<Guid> formDefinitionIds);

        Task<List<SelvedexObjectSummary>> GetChildren(Guid parentId);

        /// <summary>
        /// Returns object summaries where object is neither Imported nor readonly.
        /// </summary>
        Task<List<SelvedexObjectSummary>> GetObjectsToSync();
    }
}
