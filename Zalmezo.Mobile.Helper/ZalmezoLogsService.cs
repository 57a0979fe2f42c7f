/*
 * Wraps an async SQLite connection to the log table. The constructor opens the database and makes
 * sure the table exists; the methods insert one row, delete all rows or read all rows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoLogsService
    {
        #region Private members

        private readonly SQLiteAsyncConnection database;
        
        #endregion Private members

        #region Contructors

        public ZalmezoLogsService(string databasePath = null)
        {
            // A null or blank path falls back to ZalmezoUtils.GetDatabasePath().
            databasePath = string.IsNullOrWhiteSpace(databasePath) ? ZalmezoUtils.GetDatabasePath() : databasePath;

            database = new SQLiteAsyncConnection(databasePath);
            // Blocks until the table exists, so the methods below can run right after
            // construction.
            database.CreateTableAsync<ZalmezoLogs>().Wait();
        }

        #endregion Contructors

        #region Public methods

        public Task<int> InsertLogAsync(ZalmezoLogs log)
        {
            return database.InsertAsync(log);
        }

        public Task<int> DeleteLogsAsync()
        {
            return database.DeleteAllAsync<ZalmezoLogs>();
        }

        public Task<List<ZalmezoLogs>> GetLogsAsync()
        {
            return database.Table<ZalmezoLogs>().ToListAsync();
        }

        #endregion
    }
}
