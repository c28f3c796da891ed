/*
 * A thin base repository for any model type T that forwards each insert, update, delete and query
 * to the injected IDatabaseService. Every method is virtual, so a subclass can override single
 * operations while keeping the rest. Lookups by id compare against IBaseModel.Id.
 */
using LanraVel.Client.Common.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unit.Common.Model;

namespace LanraVel.Client.Common.Framework.Repository
{
    [SuppressMessage("AsyncUsage.CSharp.Naming", "AsyncFixer02:Long-running or blocking operations under an async method", Justification = "<Pending>")]
    public class GenericRepository<T> : IGenericRepository<T>
       where T : class, IBaseModel, new()
    {
        /// <summary>
        /// The field is protected so derived repositories can run their own queries on the same
        /// service.
        /// </summary>
        protected IDatabaseService _dataService;
        public GenericRepository(IDatabaseService dataService)
        {
            _dataService = dataService;
        }

        public virtual async Task UpdateAsync(T model)
            => await _dataService.UpdateAsync(model);

        public virtual async Task InsertAsync(T model)
            => await _dataService.InsertAsync(model);

        /// <summary>
        /// This maps to insert-or-replace, so an existing row with the same key is replaced as a
        /// whole.
        /// </summary>
        public virtual async Task InsertOrUpdateAsync(T model)
            => await _dataService.InsertOrReplaceAsync(model);

        public virtual async Task InsertAllAsync(IEnumerable<T> models)
            => await _dataService.InsertAllAsync(models);

        public virtual async Task UpdateAllAsync(IEnumerable<T> models)
            => await _dataService.UpdateAllAsync(models);

        public virtual async Task DeleteAsync(T model)
            => await _dataService.DeleteAsync(model);

        public virtual async Task DeleteAsync(IEnumerable<T> models)
            => await _dataService.DeleteAsync(models);

        public virtual async Task DeleteAllAsync()
            => await _dataService.DeleteAllAsync<T>();

        /// <summary>
        /// columnName is passed as a plain string, so it must match the table's column name
        /// exactly.
        /// </summary>
        public virtual async Task DeleteByAsync<TId>(string columnName, List<TId> lstValues)
            => await _dataService.DeleteByAsync<T, TId>(columnName, lstValues);

        public virtual async Task<List<T>> ToListAsync()
            => await _dataService.ToListAsync<T>();

        public virtual async Task<T> GetByIdAsync(Guid id)
            => await _dataService.GetAsync<T>(p => p.Id == id);

        public virtual async Task<T> TryGetByIdAsync(Guid id)
            => await _dataService.FindAsync<T>(p => p.Id == id);

        /// <summary>
        /// This matches the column named "Id" against the given ids, so the model's key column must
        /// carry exactly that name.
        /// </summary>
        public virtual async Task<List<T>> GetAllByIdsAsync(IEnumerable<Guid> lstIds)
            => await _dataService.QueryColumnValuesAsync<T, Guid>("Id", lstIds);
    }
}
