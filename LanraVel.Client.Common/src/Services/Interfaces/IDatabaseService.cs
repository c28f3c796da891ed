using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unit.Common.Model;

namespace LanraVel.Client.Common.Services.Interfaces
{
    /// <summary>
    /// Async access to the local database. MaximumNumberOfParameters caps how many values one query
    /// may bind, which matters for the list-based queries and deletes.
    /// </summary>
    public interface IDatabaseService
    {
        int MaximumNumberOfParameters { get; }

        bool IsInitialized { get; }

        /// <summary>
        /// Creates the database and all tables
        /// </summary>
        Task CreateDatabaseAsync(bool reset = false);

        Task ClearDatabase();

        /// <summary>
        /// Returns only the ids, without loading the full rows.
        /// </summary>
        Task<List<Guid>> GetAllIds<T>() where T : class, IBaseModel;

        /// <summary>
        /// Gets a Model by an Expression
        /// </summary>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<T> GetAsync<T>(Expression<Func<T, bool>> expression) where T : class, IBaseModel, new();

        /// <summary>
        /// Gets a Model by an Expression
        /// </summary>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<T> FindAsync<T>(Expression<Func<T, bool>> expression) where T : class, IBaseModel, new();

        /// <summary>
        /// Gets a list of Models by a list of column values
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="lstValues"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TId"></typeparam>
        /// <returns></returns>
        Task<List<T>> QueryColumnValuesAsync<T, TId>(string columnName, IEnumerable<TId> lstValues) where T : class, IBaseModel, new();

        /// <summary>
        /// Gets a list of Models by a column value
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TId"></typeparam>
        /// <returns></returns>
        Task<List<T>> QueryColumnValueAsync<T, TId>(string columnName, TId value) where T : class, IBaseModel, new();

        /// <summary>
        /// Returns all objects from the table containing the search values in certain colums.
        /// </summary>
        /// <param name="columnsName">Names of columns, which should be searched.</param>
        /// <param name="containFilter">The searched value.</param>
        /// <typeparam name="T">The model type, of which the search is applied.</typeparam>
        /// <returns>A list of all found objects.</returns>
        Task<List<T>> QueryContains<T>(string[] columnsName, string containFilter) where T : class, IBaseModel, new();

        /// <summary>
        /// Gets all Models by an Expression
        /// </summary>
        /// <param name="expression"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<List<T>> GetAllAsync<T>(Expression<Func<T, bool>> expression) where T : class, IBaseModel, new();

        /// <summary>
        /// Gets all Models by a sql query
        /// </summary>
        /// <param name="sqlQuery"></param>
        /// <param name="parameters"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<List<T>> GetAllAsync<T>(string sqlQuery, object[] parameters) where T : class, new();

        /// <summary>
        /// Gets all Models of a table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<List<T>> ToListAsync<T>() where T : class, IBaseModel, new();

        /// <summary>
        /// Executes the sqlQuery
        /// </summary>
        /// <param name="sqlQuery"></param>
        /// <returns></returns>
        Task<int> ExecuteAsync(string sqlQuery);

        /// <summary>
        /// Get The maximum number of a property
        /// </summary>
        /// <param name="propertyExpression"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<TR> GetMaxFromAsync<T, TR>(Expression<Func<T, TR>> propertyExpression);

        /// <summary>
        /// Insert the object in the database
        /// </summary>
        Task InsertAsync(object obj);

        /// <summary>
        /// Insert all the objects in the database, in a transaction
        /// </summary>
        Task InsertAllAsync<T>(IEnumerable<T> objectsToInsert)
            where T : class;

        /// <summary>
        /// Insert or Update a record in DataBase
        /// Update the record if the Id already exists if not it insert the record
        /// </summary>
        Task InsertOrReplaceAsync(object objectToUpdate);

        /// <summary>
        /// Update the object in the database
        /// </summary>
        Task UpdateAsync(object obj);

        /// <summary>
        /// Updates the given objects; no transaction is promised here, unlike InsertAllAsync.
        /// </summary>
        Task UpdateAllAsync(IEnumerable<object> objectsToUpdate);

        /// <summary>
        /// Delete the object in the database
        /// </summary>
        Task DeleteAsync(object obj);

        /// <summary>
        /// Deletes all objs of type T
        /// </summary>
        Task DeleteAllAsync<T>()
            where T : class, IBaseModel, new();

        /// <summary>
        /// Deletes the objs by columnName & multiple values
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="lstValues"></param>
        /// <typeparam name="TId"></typeparam>
        /// <returns></returns>
        Task DeleteByAsync<T, TId>(string columnName, IEnumerable<TId> lstValues) where T : class, IBaseModel;
    }
}
