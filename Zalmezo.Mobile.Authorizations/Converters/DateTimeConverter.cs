/*
 * One-way binding converter that formats DateTime values as text through
 * ZalmezoUtils.DateTimeToString.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Zalmezo.Mobile.Helper;

namespace Zalmezo.Mobile.Authorizations.Converters
{
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string datetime = null;

            // verifica paramentro
            if ((value != null) && (value is DateTime))
            {
                datetime = ZalmezoUtils.DateTimeToString((DateTime)value);
            }

            // A null value, or any value that is not a DateTime, comes back as null.
            return datetime;
        }

        /// <summary>
        /// Always returns null, so text edited through a two-way binding is never turned back into
        /// a DateTime.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // no ConvertBack
            return null;
        }
    }
}
