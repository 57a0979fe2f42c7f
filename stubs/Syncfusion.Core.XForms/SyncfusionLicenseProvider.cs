// Stand-in for Syncfusion's licence registration. It accepts no key: every key is reported as not
// valid, as the real library warns of an unlicensed copy while its controls go on working.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Console.WriteLine("Syncfusion licence: the key is not valid; this copy is unlicensed.");
        }
    }
}
