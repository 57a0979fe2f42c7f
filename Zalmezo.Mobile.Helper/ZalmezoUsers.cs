/*
 * One row of the SQLite users table, which ZalmezoUsersService reads and writes.
 */
using System;
using SQLite;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoUsers
    {
        #region Properties

        /// <summary>
        /// Not auto-incremented: the caller sets Id, and inserting a second row with the same Id
        /// fails on the primary key.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public Guid Kbs_Guid { get; set; }

        public string Cod_Utente { get; set; }

        public string Email { get; set; }

        public string Nominativo { get; set; }

        public string CodiceLingua { get; set; }

        public string FormatoData { get; set; }

        public string FormatoOra { get; set; }

        public string Token { get; set; }

        public string TokenType { get; set; }

        public Guid RefreshToken { get; set; }

        #endregion
    }
}
