using System.IO;
using com.softwarekey.Client.Licensing;
using Microsoft.Win32;
using Xunit;

// The licence copies and the registry are the machine's: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonLicenseMgrCs.Tests
{
    static class Machine
    {
        internal const string Salt = "4f1c";

        /// <summary>Leaves the machine as one that never had the suite: no licence copy, no first-licence counter.</summary>
        internal static void Clean()
        {
            Registry.ClassesRoot.CreateSubKey(LASLicCopy.DefaultFirstLicLoc).Close();
            Registry.ClassesRoot.DeleteSubKeyTree(LASLicCopy.DefaultFirstLicLoc + @"\SYSAZO_FIRST_LIC", false);
            foreach (LicenseAlias copy in LicenseEssentials.LicenseCopyLocations)
            {
                if (Directory.Exists(copy.Location))
                    Directory.Delete(copy.Location);
                copy.DeleteAlias();
            }
        }

        internal static string ErrorLog
        {
            get { return Common.ExecutionPath + @"\License Error\ErrorLogs.txt"; }
        }
    }
}
