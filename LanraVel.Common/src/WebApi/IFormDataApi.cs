using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVel.Common.Model.FormData;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Records (form data). GetByIds is called with at most 500 ids.
    /// </summary>
    public interface IFormDataApi
    {
        [Post("/FormData/UpdateObject")]
        Task<SelvedexObjectModel> UpdateObject([Body] SelvedexObjectModel selvedexObject);

        [Post("/FormData/GetByIds")]
        Task<List<SelvedexObjectModel>> GetByIds([Body] List<Guid> objectIds);

        [Get("/FormData/GetByPackageId")]
        Task<List<SelvedexObjectModel>> GetByPackageId(Guid packageId);

        [Delete("/FormData/DeleteObject")]
        Task DeleteObject(Guid objectId);

        [Delete("/FormData/DeleteAllForForm")]
        Task DeleteAllForForm(Guid formId);

        [Delete("/FormData/DeleteAllForUserAndForm")]
        Task DeleteAllForUserAndForm(Guid formId);

        /// <summary>
        /// Returns every object that the workflow step changed.
        /// </summary>
        [Post("/FormData/UpdateWorkflowStatus")]
        Task<List<SelvedexObjectModel>> UpdateWorkflowStatus(Guid objectId, Guid statusId);
    }
}
