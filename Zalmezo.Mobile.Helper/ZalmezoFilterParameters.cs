/*
 * Bundles paging and list limits with keyed filters and orders. The constructor sets page 1, 15
 * items per page, 1000 items per list and empty dictionaries, so entries can be added at once.
 */
using System.Collections.Generic;

namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoFilterParameters
    {
        #region Properties

        public int page { get; set; }

        public int itemsPerPage { get; set; }

        public int itemsPerList { get; set; }

        /// <summary>
        /// Keyed by string: Dictionary.Add throws on a duplicate key, while the indexer replaces
        /// the existing entry.
        /// </summary>
        public Dictionary<string, ZalmezoFilter> filters { get; set; }

        public Dictionary<string, ZalmezoOrder> orders { get; set; }

        #endregion Properties

        #region Contructors

        public ZalmezoFilterParameters()
        {
            page = ZalmezoConsts.ZalmezoPaginationStartCurrentPage;
            itemsPerPage = ZalmezoConsts.ZalmezoPaginationStartItemsPerPage;
            itemsPerList = ZalmezoConsts.ZalmezoItemsPerList_Default;
            filters = new Dictionary<string, ZalmezoFilter>();
            orders = new Dictionary<string, ZalmezoOrder>();
        }
        #endregion Contructors
    }
}
