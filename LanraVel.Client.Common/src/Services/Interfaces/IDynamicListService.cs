using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVel.Common.Model.FormDefinition.List;

namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface IDynamicListService
    {
        /// <summary>
        /// Loads list items that depend on a location, given as latitude and longitude in degrees.
        /// </summary>
        Task<List<ListItemModel>> LoadWaessernetzAsync(string sourceRestUrl, double latitude, double longitude);

        /// <summary>
        /// formId selects the form whose external list is loaded.
        /// </summary>
        Task<List<ListItemModel>> LoadExternalListItemAsync(Guid listId, double latitude, double longitude, Guid formId);

        /// <summary>
        /// Return a list of <see cref="ListItemModel"/> from a WFS identified by the provided Id.
        /// </summary>
        /// <param name="listId">The Id of the list definition.</param>
        /// <param name="latitude">The latitude of the object.</param>
        /// <param name="longitude">The longitude of the object.</param>
        Task<List<ListItemModel>> LoadWfsListItemAsync(Guid listId, double latitude, double longitude);
    }
}
