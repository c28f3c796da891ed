using Akavache;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Common;
using LanraVel.Common.Framework;
using LanraVel.Common.Framework.Manager;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Unit.Common.Model;
using Xamarin.Essentials;

namespace LanraVel.Client.Common.Services
{
	public class DatabaseService : IDatabaseService
	{
		private readonly IFileAccessService _fileAccess;
		/// <summary>
		/// Model types whose tables CreateOrUpdateAllTables creates or extends; a type left out of
		/// this array gets no table at startup.
		/// </summary>
		private Type[] _tables = new Type[]
			{
				typeof(SelvedexObjectSummary)
			};



		public int MaximumNumberOfParameters { get { return 999; } }

		public bool IsInitialized { get; private set; }

		public DatabaseService (IFileAccessService fileAccess)
		{
			_fileAccess = fileAccess;
			if (_dbConnection == null)
			{
				// _dbConnection is still null at this point, so construction always opens the
				// database and blocks for up to 5000 ms. If that time runs out, the constructor
				// returns anyway, the work continues in the background, and IsInitialized stays
				// false until it ends. A failure inside the wait surfaces from Wait as an
				// AggregateException.
				CreateDatabaseAsync().Wait(5000);
			}
		}


		/// <summary>
		/// sqlite-net's CreateTableAsync creates a missing table and adds columns that the mapping
		/// has but the table lacks, so this runs on both new and existing files. It takes no lock
		/// itself; it runs while CreateDatabaseAsync holds the lock, and it is also called from
		/// MigrateDbToVersion250.
		/// </summary>
		public async Task CreateOrUpdateAllTables ()
		{
			foreach (Type itemType in _tables)
			{
				await _dbConnection.CreateTableAsync (itemType);
			}
		}
  
		public async Task CreateDatabaseAsync (bool reset = false)
		{
			try
			{
				// The helpers called inside the lock (version reads, writes and migrations) use
				// _dbConnection directly and do not take the lock again.
				using (await AsyncLock.Instance.LockAsync ())
				{
					var databaseFile = _fileAccess.DatabaseFilePath;
					_dbConnection = new SQLiteAsyncConnection (databaseFile);
					// reset forces the first-launch path, which stamps the current version without
					// running any migration.
					await CheckAndUpdateDatabaseSchema (firstLaunchEver: VersionTracking.IsFirstLaunchEver || reset);
				}

				// Set only after the schema step completes; an exception leaves it unchanged.
				IsInitialized = true;
			}
			catch (SQLiteException ex)
			{
				// Only SQLiteException is reported here; other failures from the schema step were
				// already reported inside CheckAndUpdateDatabaseSchema.
				AppCenterManager.Instance.Report (ex, "Failed to initialize database", nameof (CreateDatabaseAsync));
				throw;
			}
		}
  
		public async Task InsertAsync (object objectToInsert)
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					await _dbConnection.InsertAsync (objectToInsert);
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to add {objectToInsert}", nameof (InsertAsync));
					throw;
				}
			}
		}

		public async Task InsertAllAsync<T> (IEnumerable<T> objectsToInsert) where T : class
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					// A null sequence is a no-op rather than an error.
					if (objectsToInsert == null)
					{ return; }
	  
					// Materializes the sequence once inside the lock, so a lazily produced
					// enumerable is evaluated before the connection receives it.
					var objectsCopy = objectsToInsert.ToList ();
					await _dbConnection.InsertAllAsync (objectsCopy);
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to add {objectsToInsert}", nameof (InsertAllAsync));
					throw;
				}
			}
		}
  
		public async Task InsertOrReplaceAsync (object objectToUpdate)
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					await _dbConnection.InsertOrReplaceAsync (objectToUpdate);
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to InsertOrReplaceAsync {objectToUpdate}", nameof (InsertOrReplaceAsync));
					throw;
				}
			}
		}
  
		public async Task UpdateAsync (object objectToUpdate)
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					await _dbConnection.UpdateAsync (objectToUpdate);
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to update {objectToUpdate}", nameof (UpdateAsync));
					throw;
				}
			}
		}
  
		public async Task UpdateAllAsync (IEnumerable<object> objectsToUpdate)
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					await _dbConnection.UpdateAllAsync (objectsToUpdate);
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to update {objectsToUpdate}", nameof (UpdateAllAsync));
					throw;
				}
			}
		}

		public async Task<List<Guid>> GetAllIds<T> () where T : class, IBaseModel
		{
			// Runs under the lock but without error reporting, unlike the other reads.
			using (await AsyncLock.Instance.LockAsync ())
			{
				return await _dbConnection.QueryScalarsAsync<Guid> ("Select Id from " + typeof (T).Name);
			}
		}
  
		/// <summary>
		/// sqlite-net's GetAsync throws when no row matches, whereas FindAsync below returns null.
		/// Only SQLiteException is reported; any other exception passes through the bare catch
		/// unchanged.
		/// </summary>
		public async Task<T> GetAsync<T> (Expression<Func<T, bool>> predicate) where T : class, IBaseModel, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					var result = await _dbConnection.GetAsync<T> (predicate);
					return result;
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to get all {typeof (T)}", nameof (GetAsync));
					throw;
				}
				catch
				{
					throw;
				}
			}
		}

		public async Task<T> FindAsync<T> (Expression<Func<T, bool>> predicate) where T : class, IBaseModel, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					var result = await _dbConnection.FindAsync<T> (predicate);
					return result;
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to Find {typeof (T)}", nameof (FindAsync));
					throw;
				}
				catch
				{
					throw;
				}
			}
		}

		public async Task<List<T>> QueryColumnValuesAsync<T, TId> (string columnName, IEnumerable<TId> lstValues) where T : class, IBaseModel, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					StringBuilder sbA = new StringBuilder ();
					foreach (TId id in lstValues)
					{
						// int values go in bare; every other type is quoted, with embedded quotes
						// doubled by QueryValueToString. For string values a and O'B the list
						// becomes 'a','O''B',. A null value becomes ''.
						sbA.Append (typeof (TId) == typeof (int) ? $"{id}," : $"'{QueryValueToString (id)}',");
					}

					string s = sbA.ToString ();
					// An empty input produces no list text, so an empty result is returned without
					// a query. Otherwise Substring drops the trailing comma.
					if (s.Length == 0)
					{ return new List<T> (); }
					s = s.Substring (0, s.Length - 1);

					// Example: T SelvedexObjectSummary, columnName Id and ints 1 and 2 give select
					// * from SelvedexObjectSummary where Id in (1,2).
					string query = "select * from " + typeof (T).Name + " where " + columnName + " in (" + s + ")";
					var result = await _dbConnection.QueryAsync<T> (query);
					return result;
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to get all {typeof (T)}", nameof (QueryColumnValuesAsync));
					throw;
				}
			}
		}

		public async Task<List<T>> QueryColumnValueAsync<T, TId> (string columnName, TId value) where T : class, IBaseModel, new ()
		{
			// Wraps the single value in a one-element array, so it gets the same quoting; the lock
			// is taken inside QueryColumnValuesAsync, not here.
			return await QueryColumnValuesAsync<T, TId> (columnName, new TId[] { value });
		}

		public async Task<List<T>> QueryContains<T> (string[] columnsName, string containFilter) where T : class, IBaseModel, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					StringBuilder sbA = new StringBuilder ();
					bool first = true;
					foreach (string columnName in columnsName)
					{
						if (!first)
						{
							sbA.Append (" or ");
						}
						sbA.Append (columnName + " like ? ");
						first = false;
					}

					string query = $"select * from {typeof (T).Name} where {sbA}";
					// Example: columns Name and Subname with filter ab produce where Name like ?
					// or Subname like ? , with %ab% passed as the one argument.
					var result = await _dbConnection.QueryAsync<T> (query, new object[] { "%" + containFilter + "%" });
					return result;
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to get all {typeof (T)}", nameof (QueryContains));
					throw;
				}
			}
		}
		public async Task<List<T>> GetAllAsync<T> (Expression<Func<T, bool>> predicate) where T : class, IBaseModel, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					// Catches every Exception, not only SQLiteException, so failures while
					// translating the predicate are reported too.
					return await _dbConnection.Table<T> ().Where (predicate).ToListAsync ();
				}
				catch (Exception ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to get all {typeof (T)} with predicate '{predicate}'", nameof (GetAllAsync));
					throw;
				}
			}
		}

		public async Task<List<T>> GetAllAsync<T> (string sqlQuery, object[] parameters) where T : class, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					// The caller supplies the full SQL text, and parameters is handed to
					// sqlite-net for binding.
					var entries = await _dbConnection.QueryAsync<T> (sqlQuery, parameters);
					return entries;
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to get all {typeof (T)} with query '{sqlQuery}'", nameof (GetAllAsync));
					throw;
				}
			}
		}

		public async Task<int> ExecuteAsync (string sqlQuery)
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				// No error reporting here; exceptions reach the caller directly. The result is the
				// row count returned by sqlite-net's ExecuteAsync.
				var result = await _dbConnection.ExecuteAsync (sqlQuery);
				return result;
			}
		}
  
		public async Task<List<T>> ToListAsync<T> () where T : class, IBaseModel, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					return await _dbConnection.Table<T> ().ToListAsync ();
				}
				catch (Exception ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to get all {typeof (T)}", nameof (ToListAsync));
					throw;
				}
			}
		}
  
		/// <summary>
		/// Same read as ToListAsync, but it does not await AsyncLock.
		/// </summary>
		public async Task<List<T>> ToList<T> () where T : class, IBaseModel, new ()
		{
			try
			{
				return await _dbConnection.Table<T> ().ToListAsync ();
			}
			catch (Exception ex)
			{
				AppCenterManager.Instance.Report (ex, $"Failed to get all {typeof (T)}", nameof (ToList));
				throw;
			}
		}

		public async Task<TR> GetMaxFromAsync<T, TR> (Expression<Func<T, TR>> propertyExpression)
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					// The body must be a direct property access such as x => x.Version, which
					// yields select max(Version) from T. Any other body throws
					// InvalidCastException, which the SQLiteException handler does not report.
					var memberExpr = (MemberExpression)propertyExpression.Body;
					var columnMaped = (PropertyInfo)memberExpr.Member;
					string query = $"select max({columnMaped.Name}) from {typeof (T).Name}";
					var result = await _dbConnection.ExecuteScalarAsync<TR> (query);
					return result;
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to GetMaxFrom {typeof (T)}", nameof (GetMaxFromAsync));
					throw;
				}
			}
		}

		public async Task DeleteAsync (object objectToDelete)
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					await _dbConnection.DeleteAsync (objectToDelete);
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to delete {objectToDelete}", nameof (DeleteAsync));
					throw;
				}
			}
		}
  
		public async Task DeleteAllAsync<T> () where T : class, IBaseModel, new ()
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					// Clears all rows by dropping the table and recreating it from T's current
					// mapping, so mapping changes in T also take effect.
					await _dbConnection.DropTableAsync<T> ();
					await _dbConnection.CreateTableAsync<T> ();
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to delete all from {typeof (T)}", nameof (DeleteAllAsync));
					throw;
				}
			}
		}
  
		public async Task DeleteByAsync<T, TId> (string columnName, IEnumerable<TId> lstValues) where T : class, IBaseModel
		{
			using (await AsyncLock.Instance.LockAsync ())
			{
				try
				{
					StringBuilder sbA = new StringBuilder ();
					foreach (TId id in lstValues)
					{
						// Builds the IN list by the same rules as QueryColumnValuesAsync; an empty
						// input returns without deleting anything.
						sbA.Append (typeof (TId) == typeof (int) ? $"{id}," : $"'{QueryValueToString (id)}',");
					}

					string s = sbA.ToString ();
					if (s.Length == 0)
					{ return; }
					s = s.Substring (0, s.Length - 1);

					string query = "delete from " + typeof (T).Name + " where " + columnName + " in (" + s + ")";
					await _dbConnection.ExecuteAsync (query);
				}
				catch (SQLiteException ex)
				{
					AppCenterManager.Instance.Report (ex, $"Failed to delete {typeof (T)}", nameof (DeleteByAsync));
					throw;
				}
			}
		}

		/// <summary>
		/// Doubling single quotes keeps the value inside its quoted literal. Null returns null,
		/// which interpolates as an empty string.
		/// </summary>
		private string QueryValueToString (object value)
		{
			if (value == null)
			{ return null; }
			else
			{ return value.ToString ().Replace ("'", "''"); }
		}
  
		// Database Versioning/Migration

		public async Task<int> GetDatabaseVersion ()
		{
			try
			{
				// Any failure reads as version 0, which the migration loop treats as the oldest
				// schema.
				return await _dbConnection.ExecuteScalarAsync<int> ("PRAGMA user_version");
			}
			catch
			{
				return 0;
			}
		}
  
		public async Task SetDatabaseVersion (int version)
		{
			await _dbConnection.ExecuteAsync ($"PRAGMA user_version={version}");
		}

		private async Task CheckAndUpdateDatabaseSchema (bool firstLaunchEver)
		{
			// Declared before the try so that the report in the catch shows the last version
			// reached, padded to three digits.
			var dbVersion = await GetDatabaseVersion ();
			try
			{
				await CreateOrUpdateAllTables ();

				if (firstLaunchEver)
				{
					// A brand-new or reset database already has current tables, so it is stamped
					// directly with no migrations.
					await SetDatabaseVersion (Constants.DataVersion);
				}
				else
				{
					// Each migration stamps its own version, and user_version is reread after
					// every step, so the database moves one step at a time. For example, 243 goes
					// to 250, then 264, then 290, and the else branch then jumps to
					// Constants.DataVersion. A database at 0 first goes to 240.
					while (dbVersion < Constants.DataVersion)
					{
						if (dbVersion == 0)
						{
							await MigrateDbToVersion240 ();
						}
						else if (dbVersion <= 243)
						{
							await MigrateDbToVersion250 ();
						}
						else if (dbVersion <= 260)
						{
							await MigrateDbToVersion264 ();
						}
						else if (dbVersion < 290)
						{
							await MigrateDbToVersion290 ();
						}
						else
						{
							await SetDatabaseVersion (Constants.DataVersion);
						}

						dbVersion = await GetDatabaseVersion ();
					}
				}
			}
			catch (Exception ex)
			{
				AppCenterManager.Instance.Report (ex, $"Error in MigrateSchema, version: {dbVersion:000}", nameof (CheckAndUpdateDatabaseSchema));
				throw;
			}
		}

		public async Task ClearDatabase ()
		{
			try
			{
				// Close failures are ignored so that the file can still be deleted. The new
				// connection opens a fresh file with no tables and user_version 0. No lock is
				// taken here.
				if (_dbConnection != null)
				{
					await _dbConnection.CloseAsync ();
				}
			}
			catch
			{
			}
			File.Delete (_fileAccess.DatabaseFilePath);
			var databaseFile = _fileAccess.DatabaseFilePath;
			_dbConnection = new SQLiteAsyncConnection (databaseFile);
		}

		private async Task MigrateDbToVersion290 ()
		{
			try
			{
				// Fills each Offset column by subtracting one fixed constant from its matching
				// date column; any error is swallowed.
				try{ await _dbConnection.ExecuteAsync ("UPDATE SelvedexObjectSummary SET                                                                                        ChangeDateOffset=ChangeDate-72005070000,                     LastSyncDateOffset=LastSyncDate-72005070000,                 CreateDateOffset=CreateDate-72005070000         "); }catch{};
    
			}
			finally
			{
				// The finally stamps 290 even when the update failed, so the loop never retries
				// this step.
				await SetDatabaseVersion (290);
			}
		}

		private async Task MigrateDbToVersion264 ()
		{
			try
			{
				// Copies Summary into Subname on SelvedexSummary; errors are swallowed, and the
				// finally stamps 264 regardless.
				try{ await _dbConnection.ExecuteAsync ("UPDATE SelvedexSummary SET Name=Name, Subname=Summary"); }catch{};

			}
			finally
			{
				await SetDatabaseVersion (264);
			}
		}

		private async Task MigrateDbToVersion250 ()
		{
			// kein Daten übernehmen, Table leeren
			await ClearDatabase ();
			// ClearDatabase leaves the new file empty, so the tables are recreated before 250 is
			// stamped on it.
			await CreateOrUpdateAllTables ();
			await SetDatabaseVersion (250);
		}

		private async Task MigrateDbToVersion240 ()
		{
			// kein Daten übernehmen, alle tables löschen
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS BezugspunktModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS FieldModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS FormMandantModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS FormDefinitionModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS FormFieldDefinitionModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ImportPackageMandantModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ImportPackageModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ImportedObjectModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS LayoutFieldModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS LayoutFormModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS LayoutTabModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ListItemModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ListItemValueModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ListModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ObservationModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS SelvedexObjectFieldModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS SelvedexObjectModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS OfflineMapMaterialModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS OfflineMapPackageModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ReportConfigModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS ReportVariantModel");
			await _dbConnection.ExecuteAsync ("DROP TABLE IF EXISTS MapLayerModel");
			// Only tables outside _tables are dropped; the current ones were already created
			// before the migration loop started.
			await SetDatabaseVersion (240);
		}

		/// <summary>
		/// Shared by every method; CreateDatabaseAsync and ClearDatabase replace it with a new
		/// connection rather than reusing the old one.
		/// </summary>
		private SQLiteAsyncConnection _dbConnection;
	}
}
