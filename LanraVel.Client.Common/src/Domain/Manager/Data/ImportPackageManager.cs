/*
 * Loads import packages from the local store with their form definitions attached, and resets a
 * package by deleting its imported objects before marking it for import again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;

namespace LanraVel.Client.Common.Domain.Manager.Data;

public class ImportPackageManager : SingletonBase<ImportPackageManager>, ISingletonManageable
{
    public async Task<List<ImportPackageModel>> LoadAllAsync(string codeLanguage)
    {
        // Each stored package gets its form definition from the cache, awaited one package at a
        // time.
        var allPackages = await LocalStoreHandler.Instance.GetAllObjects<ImportPackageModel>();
        foreach (var package in allPackages)
        {
            var formDef = await FormDefinitionCacheManager.Instance.GetById(package.FormId);
            package.FormDefinition = formDef;
        }

        // Packages come back sorted by name.
        return allPackages.OrderBy(p => p.Name).ToList();
    }

    /// <summary>
    /// The package itself stays in the store. Its objects are removed and its state goes back to
    /// ToImport.
    /// </summary>
    public async Task DeletePackage(ImportPackageModel package)
    {
        var selvedexObjRepo = IoCHelper.Instance.GetInstance<ISelvedexObjectSummaryRepository>();
        var selvedexObjs = await selvedexObjRepo.GetByPackageId(package.Id);
        var allObjectIds = selvedexObjs.Select(o => o.Id).ToList();
        // Each object is first deleted from the local store by its id as a string.
        foreach (var objectId in allObjectIds) await LocalStoreHandler.Instance.DeleteObject<SelvedexObjectModel>(objectId.ToString());

        // Their summary rows are then removed in one call, matched on the Id column.
        await selvedexObjRepo.DeleteByAsync("Id", allObjectIds);

        package.State = ImportPackageStatus.ToImport;
        await LocalStoreHandler.Instance.PutObject(package);
    }
}
