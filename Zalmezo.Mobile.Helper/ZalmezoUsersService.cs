/*
 * Wraps an async SQLite connection to the users table. The constructor opens the database at the
 * given path, or the default one for a blank path, and waits until the table exists; the methods
 * read, insert, update or delete rows.
 */
using System.Threading.Tasks;
using SQLite;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoUsersService
    {
        #region Private members

        private readonly SQLiteAsyncConnection database;

        #endregion Private members

        #region Contructors

        public ZalmezoUsersService(string databasePath = null)
        {
            databasePath = string.IsNullOrWhiteSpace(databasePath) ? ZalmezoUtils.GetDatabasePath() : databasePath;

            database = new SQLiteAsyncConnection(databasePath);
            database.CreateTableAsync<ZalmezoUsers>().Wait();
        }

        #endregion Contructors

        #region Public methods

        /// <summary>
        /// Returns the first row, or null when the table is empty; with several rows, no ordering
        /// is set here to decide which one comes first.
        /// </summary>
        public Task<ZalmezoUsers> GetUserAsync()
        {
            return database.Table<ZalmezoUsers>().FirstOrDefaultAsync();
        }

        public Task<int> InsertUserAsync(ZalmezoUsers user)
        {
            return database.InsertAsync(user);
        }

        /// <summary>
        /// Matches the row by its Id primary key, as DeleteUserAsync below does.
        /// </summary>
        public Task<int> UpdateUserAsync(ZalmezoUsers user)
        {
            return database.UpdateAsync(user);
        }

        public Task<int> DeleteUserAsync(ZalmezoUsers user)
        {
            return database.DeleteAsync(user);
        }

        public Task<int> DeleteUsersAsync()
        {
            return database.DeleteAllAsync<ZalmezoUsers>();
        }

        #endregion
    }
}
