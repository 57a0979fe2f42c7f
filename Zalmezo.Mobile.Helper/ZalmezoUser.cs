using System;

namespace Zalmezo.Mobile.Helper
{
    /// <summary>
    /// In-memory copy of a stored user; ZalmezoUtils maps it field by field to and from ZalmezoUsers, so a
    /// new property must be added to both mappings.
    /// </summary>
    public class ZalmezoUser
    {
        #region PROPERTY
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
