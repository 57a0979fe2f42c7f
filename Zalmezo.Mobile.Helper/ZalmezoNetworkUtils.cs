/*
 * Reports true only when the device has full internet access. Constrained, local-only or no access
 * gives false, and so does any exception.
 */
using System;
using Xamarin.Essentials;

namespace Zalmezo.Mobile.Helper
{
    public static class ZalmezoNetworkUtils
    {
        public static bool IsNetworkAvailable()
        {
            try
            {
                return Connectivity.NetworkAccess == NetworkAccess.Internet;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
