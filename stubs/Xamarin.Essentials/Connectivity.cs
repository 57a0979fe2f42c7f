// Stand-in for Xamarin.Essentials' Connectivity: the machine's network state, with an airplane
// mode that the phone stand-in switches.
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Set by the phone stand-in: while true, the device has no network, as in airplane mode.
        /// </summary>
        public static bool AirplaneMode { get; set; }

        public static NetworkAccess NetworkAccess
        {
            get
            {
                return !AirplaneMode && NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
            }
        }
    }
}
