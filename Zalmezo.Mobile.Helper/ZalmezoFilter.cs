/*
 * Describes one filter condition: a value, an operator code taken from the constants below, and
 * whether the condition joins with AND or OR. Codes are plain strings that nothing here checks, so
 * any string can be set. These filters are stored by string key in
 * ZalmezoFilterParameters.filters.
 */
namespace Zalmezo.Mobile.Helper
{
    public class ZalmezoFilter
    {
        #region And/Or

        public const string And = "AND";

        public const string Or = "OR";

        #endregion

        #region Operators

        public const string OperatorEquals = "eq";

        public const string OperatorLike = "lk";

        public const string OperatorNotEquals = "ne";

        public const string OperatorGreaterThan = "gt";

        public const string OperatorGreaterOrEquals = "ge";

        public const string OperatorLessThan = "lt";

        public const string OperatorLessOrEquals = "le";

        public const string OperatorBetween = "between";

        public const string OperatorBitmask = "bitmask";

        public const string OperatorNotBitmask = "nbitmask";

        public const string OperatorMultiple = "multiple";

        #endregion

        #region Properties

        /// <summary>
        /// Every constructor sets this to null, so a caller that needs it must assign it
        /// afterwards.
        /// </summary>
        public string table { get; set; }

        public object value { get; set; }

        public string operatorCode { get; set; }

        public string andOr { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults to the equality operator joined with AND.
        /// </summary>
        public ZalmezoFilter()
        {
            table = null;
            value = null;
            operatorCode = OperatorEquals;
            andOr = And;
        }

        /// <summary>
        /// Arguments are stored as given, without checking them against the constants above.
        /// </summary>
        public ZalmezoFilter(object value, string operatorCode, string andOr)
        {
            table = null;
            this.value = value;
            this.operatorCode = operatorCode;
            this.andOr = andOr;
        }

        public ZalmezoFilter(object value, string operatorCode)
        {
            table = null;
            this.value = value;
            this.operatorCode = operatorCode;
            andOr = And;
        }

        /// <summary>
        /// Equality against value joined with AND; for example, new ZalmezoFilter(5) gives
        /// operatorCode "eq" and andOr "AND".
        /// </summary>
        public ZalmezoFilter(object value)
        {
            table = null;
            this.value = value;
            operatorCode = OperatorEquals;
            andOr = And;
        }
        #endregion
    }
}
