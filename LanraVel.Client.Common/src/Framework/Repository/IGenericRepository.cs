/*
 * Declares the async data-access contract a repository offers for one model type. The empty
 * non-generic IGenericRepository lets repositories of different model types be held under one
 * common type. T must implement IBaseModel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanraVel.Client.Common.Framework.Repository
{
    /// <summary>
    /// Any repository, whatever its model type.
    /// </summary>
    public interface IGenericRepository
    {
    }

    public interface IGenericRepository<T> : IGenericRepository
        where T : Unit.Common.Model.IBaseModel
    {
        Task<T> GetByIdAsync(Guid id);
        Task<T> TryGetByIdAsync(Guid id);
        Task<List<T>> GetAllByIdsAsync(IEnumerable<Guid> lstIds);
        Task<List<T>> ToListAsync();
        Task UpdateAsync(T model);
        Task UpdateAllAsync(IEnumerable<T> models);
        Task InsertAsync(T model);
        Task InsertOrUpdateAsync(T model);
        Task InsertAllAsync(IEnumerable<T> models);
        Task DeleteAsync(T model);
        Task DeleteAsync(IEnumerable<T> model);
        Task DeleteAllAsync();
        /// <summary>
        /// Deletes the rows whose named column holds any of the given values.
        /// </summary>
        Task DeleteByAsync<TId>(string columnName, List<TId> lstValues);
    }
}
