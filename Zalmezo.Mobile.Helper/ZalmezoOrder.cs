/*
 * Holds the sort direction for one entry in ZalmezoFilterParameters.orders. The default is "ASC";
 * the string constructor stores any value without checking it.
 */
namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoOrder
    {
        #region Asc/Desc

        public const string Asc = "ASC";

        public const string Desc = "DESC";

        #endregion

        #region Properties

        public string ascDesc { get; set; }

        #endregion

        #region Constructors

        public ZalmezoOrder()
        {
            ascDesc = Asc;
        }

        public ZalmezoOrder(string ascDesc)
        {
            this.ascDesc = ascDesc;
        }

        #endregion
    }
}
