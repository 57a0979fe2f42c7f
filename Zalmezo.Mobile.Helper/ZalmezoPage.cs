/*
 * Plain paging metadata: current page, total pages, total items and page size, with no logic.
 */
namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoPage
    {
        #region Properties

        public int CurrentPage { get; set; }

        public int TotalPages { get; set; }

        public int TotalItems { get; set; }

        public int ItemsPerPage { get; set; }

        #endregion Properties
    }
}
