/*
 * Loads items for dynamic form lists. One method turns features from a REST source into
 * ListItemModel entries itself. The other two pass the location to IFormDefinitionApi and return
 * its items unchanged.
 */
using LanraVel.Common.WebApi;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LanraVel.Common.Framework.Manager;
using LanraVel.Client.Common.Services.RestObjects.Waessernetz;
using LanraVel.Common.Model.FormDefinition.List;
using Unit.Common.Tools.Map;
using System;
using System.Collections.Generic;

namespace LanraVel.Client.Common.Services
{
	public class DynamicListService : IDynamicListService
	{
		public async Task<List<ListItemModel>> LoadWaessernetzAsync (string sourceRestUrl, double latitude, double longitude)
		{
			// The {BOX_WGS_84} placeholder is replaced with a bounding box built around the given
			// point, using 0.1 for both extents.
			var url = sourceRestUrl.Replace ("{BOX_WGS_84}", BoundingBoxHelper.GetWgs84BoundingBox(latitude, longitude, 0.1, 0.1));
			var res = await HttpClientHelper.Instance.GetAsync<Rootobject>(url);

			var result = new List<ListItemModel>();
			if (res?.features == null || res.features.Length == 0)
				return result;
			
			var count = 0;
			foreach (var item in res.features)
			{
				// The name is routenr, followed by " - " and nameur when nameur is present;
				// routenr 12 and nameur X give 12 - X. The same text fills all four language
				// names.
				var riverName = item.properties?.routenr.ToString();
				if (!string.IsNullOrEmpty(item.properties?.nameur))
				{
					riverName += $" - {item.properties.nameur}";
				}
				
				// Features whose name was already added are skipped, so each name appears once in
				// the result.
				if (!result.Any(i => i.NameDe == riverName))
				{
					result.Add(new ListItemModel 
						{ 
							NameDe = riverName,			
							NameEn = riverName,			
							NameFr = riverName,			
							NameIt = riverName,
							IsExternalItem = true
						});
					count++;
				}
			}
			return result;
		}

		public async Task<List<ListItemModel>> LoadExternalListItemAsync (Guid listId, double latitude, double longitude, Guid formId)
		{
			var result = await ApiService.GetFor<IFormDefinitionApi>().GetExternalListItems(listId, latitude, longitude);
			return result;
		}

		public async Task<List<ListItemModel>> LoadWfsListItemAsync(Guid listId, double latitude, double longitude)
		{
			var result = await ApiService.GetFor<IFormDefinitionApi>().GetWfsListItems(listId, latitude, longitude);
			return result;
		}
	}
}
