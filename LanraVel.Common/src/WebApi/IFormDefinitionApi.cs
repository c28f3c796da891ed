using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Form definitions and lists. The ids go in the body, the display size in the query.
    /// </summary>
    public interface IFormDefinitionApi
    {
        [Post("/FormDefinition/GetLists")]
        Task<List<ListModel>> GetLists([Body] List<Guid> listIds);

        [Post("/FormDefinition/GetForms")]
        Task<List<FormDefinitionModel>> GetForms([Body] List<Guid> formIds, double height, double width, double density);

        [Get("/FormDefinition/GetExternalListItems")]
        Task<List<ListItemModel>> GetExternalListItems(Guid listId, double latitude, double longitude);

        [Get("/FormDefinition/GetWfsListItems")]
        Task<List<ListItemModel>> GetWfsListItems(Guid listId, double latitude, double longitude);
    }
}
