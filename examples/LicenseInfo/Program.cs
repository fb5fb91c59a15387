using System;
using CommonLicenseMgrCs;
using Microsoft.Win32;

namespace LicenseInfo
{
    /// <summary>
    /// Prints the license of a suite component: LicenseInfo.exe callerId callerSalt
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Windows has this key; Mono's registry starts empty.
            using (RegistryKey clsid = Registry.ClassesRoot.OpenSubKey(@"Wow6432Node\CLSID"))
            {
                if (clsid == null)
                    Registry.ClassesRoot.CreateSubKey(@"Wow6432Node\CLSID").Close();
            }

            LicenseAccessor license;
            try
            {
                license = new LicenseAccessor(args.Length > 0 ? args[0] : "", args.Length > 1 ? args[1] : "");
            }
            catch (InvalidOperationException)
            {
                Console.WriteLine("Caller refused: give a component of the suite (FSA, LUPER, LADC, ...) and a salt.");
                return 1;
            }

            Console.WriteLine("Trial license:   " + license.IsTrialLicense());
            Console.WriteLine("Trial days left: " + license.TrialDaysLeft());
            Console.WriteLine("License type:    " + license.LicenseType());
            Console.WriteLine("License expiry:  " + license.LicenseExpiry());
            Console.WriteLine("Support expiry:  " + license.SupportExpiry());
            Console.WriteLine("Company:         " + license.CompanyName());
            Console.WriteLine("Customer:        " + license.CustomerName());
            foreach (string feature in license.GetFeatureList())
            {
                Console.WriteLine(feature);
            }
            return 0;
        }
    }
}
