using System;
using System.Collections.Generic;

namespace Zalmezo.Mobile.Helper
{
    /// <summary>
    /// An authorization request as the server answers it; Actions holds the workflow action ids
    /// that the server allows in its state.
    /// </summary>
    public class ZalmezoAuthorizations
    {
        #region Properties

        public Guid Kbs_Guid { get; set; }

        public Guid TipoAutorizzazioneGuid { get; set; }

        public string IdRichiedenteDsc { get; set; }

        public DateTime DataRichiesta { get; set; }

        public DateTime? DataAutorizzazione { get; set; }

        public int ModStateId { get; set; }

        public string ModStateIdDsc { get; set; }

        public string CommessaGuidDsc { get; set; }

        public string CodDocInternoRev { get; set; }

        public string Rev { get; set; }

        public string RevInterna { get; set; }

        public string CodDocCliente { get; set; }

        public string Titolo { get; set; }

        public List<int> Actions { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// One page of authorization requests, with the paging totals.
    /// </summary>
    public class ZalmezoAuthorizationsPage : ZalmezoPage
    {
        #region Properties

        public List<ZalmezoAuthorizations> Items { get; set; }

        #endregion Properties
    }
}
