using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

namespace CommonLicenseMgrCs.Tests
{
    public class StartTests
    {
        public StartTests()
        {
            Machine.Clean();
        }

        [Fact]
        public void UnknownCallerOrEmptySaltIsRefused()
        {
            Assert.Throws<InvalidOperationException>(() => new LicenseAccessor("NOTEPAD", Machine.Salt));
            Assert.Throws<InvalidOperationException>(() => new LicenseAccessor("FSA", ""));
        }

        [Fact]
        public void LaterStartPassesOverAnUnreadableCopyAndWritesTheMissingOneBack()
        {
            string lastDay = new LicenseAccessor("FSA", Machine.Salt).LicenseExpiry();
            var copies = LicenseEssentials.LicenseCopyLocations;
            string trial = copies[0].Contents;
            File.Delete(copies[0].Location);
            File.WriteAllText(copies[1].Location, "unreadable");

            LicenseAccessor later = new LicenseAccessor("FSA", Machine.Salt);
            Assert.True(later.IsTrialLicense());
            Assert.Equal(lastDay, later.LicenseExpiry());
            Assert.Equal(trial, copies[0].Contents);
        }

        [Fact]
        public void TrialIsCreatedExpiredWhenTheFirstLicenseCounterIsOlderThanAWeek()
        {
            DateTime firstStart = DateTime.Now.AddDays(-8);
            using (RegistryKey counter = Registry.ClassesRoot.CreateSubKey(LASLicCopy.DefaultFirstLicLoc + @"\SYSAZO_FIRST_LIC\CIL_TSRIF_EDIPEL"))
            {
                counter.SetValue("winDaysdll", Common.EncryptString("7"));
                counter.SetValue("winCurrdll", Common.EncryptString(firstStart.Year + "." + firstStart.Month + "." + firstStart.Day));
            }

            LicenseAccessor license = new LicenseAccessor("FSA", Machine.Salt);
            Assert.True(license.IsTrialLicense());
            Assert.Equal(0, license.TrialDaysLeft());
        }

        [Fact]
        public void StartAfterARollbackReactivatesFromLicInfoAndIsRefusedByTheServer()
        {
            LASLicense first = new LASLicense("FSA", Machine.Salt);
            string licInfo = first.ExecutionPath + @"\License\LicInfo.dat";
            File.WriteAllLines(licInfo, new[] { first.EncryptString("online"), first.EncryptString("1001"), first.EncryptString("password") });

            try
            {
                LASLicense later = new LASLicense("FSA", Machine.Salt);
                Assert.True(later.HasError());
                Assert.Equal("License not enabled.", later.GetLastError());
            }
            finally
            {
                File.Delete(licInfo);
            }
        }

        [Fact]
        public void TrialIsNotReportedCreatedWhenACopyCannotBeWritten()
        {
            Directory.CreateDirectory(LicenseEssentials.LicenseCopyLocations[1].Location);
            Assert.False(new LASTrialLicense().CreateFreshEvaluation());
        }

        [Fact]
        public void ReloadReadsTheLocalCopyAndValidationNamesACopyThatDiffers()
        {
            LASLicense license = new LASLicense("FSA", Machine.Salt);
            Assert.True(license.ReloadLocalLicense());
            Assert.False(license.HasError());

            LicenseEssentials.LicenseCopyLocations[4].WriteAlias("tampered");
            Assert.False(license.ValidateLicense());
            Assert.Equal("License incomplete or tempered with. Please contact support@vendor.example.", license.GetLastError());
        }

        [Fact]
        public void ExpiredLegacyLicenseIsReadAndAddsNoFeature()
        {
            // A pre-2016 licence: a zip holding one Unicode text file; line 7 the mode, 10 the company, 11 the expiry.
            string folder = Path.Combine(Common.ExecutionPath, "FSA");
            Directory.CreateDirectory(folder);
            string[] lines = { "", "", "5", "", "", "", "", "time_bound", "", "", "Old Company", "31/01/2015 00:00:00" };
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "LEGACY_LICENSE_ZIP_PASSWORD";
                zip.AddEntry("license.txt", string.Join("\r\n", lines), Encoding.Unicode);
                zip.Save(Path.Combine(folder, "fsasoftwarelic.info"));
            }
            File.Delete(Machine.ErrorLog);

            try
            {
                LicenseAccessor license = new LicenseAccessor("FSA", Machine.Salt);
                Assert.True(license.IsTrialLicense());
                Assert.Contains("File Server<#LEPBRK#>True<#LEPBRK#>-1", license.GetFeatureList());
                Assert.DoesNotContain("GetAllOldLicenseInfo() -> Error", File.ReadAllText(Machine.ErrorLog));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ValidationReadsPerpetualAndSubscriptionCustomData()
        {
            LASLicense license = new LASLicense("FSA", Machine.Salt);
            string components = "<Component><ComponentName>FSA</ComponentName><LicenseCount>10</LicenseCount></Component>"
                + "<Component><ComponentName>DDC</ComponentName><LicenseCount>5</LicenseCount><ComponentExpiryDate>N/A</ComponentExpiryDate></Component>"
                + "<Component><ComponentName>DDCExchange</ComponentName><LicenseCount>2</LicenseCount><ComponentExpiryDate>1/31/2020</ComponentExpiryDate></Component>";
            string supportEnd = "<SupportExpiry>1/31/2020 11:59:59 PM</SupportExpiry>";

            license.m_TrialLicense.Value.LicenseCustomData = "<LicenseCustomField><LicenseLimitation>Perpetual</LicenseLimitation>" + supportEnd + components + "</LicenseCustomField>";
            Assert.False(license.ValidateLicense());
            Assert.Equal("Invalid product ID.", license.GetLastError());
            Assert.Equal("Perpetual", license.LicenseType);
            Assert.Equal(new DateTime(2020, 1, 31), license.SupportEndDate);
            var features = license.GetFeatureWiseLicenseInfo();
            Assert.Contains("File Server<#LEPBRK#>True<#LEPBRK#>10", features);
            Assert.Single(features, feature => feature.StartsWith("Data Discovery and Classification"));
            Assert.Contains("SQL Server<#LEPBRK#>False<#LEPBRK#>0", features);
            Assert.Contains("Data Discovery and Classification<#LEPBRK#>True<#LEPBRK#>5<#LICBRK#>Perpetual<#LICBRK#>N/A", features);
            Assert.Contains("DDC Exchange<#LEPBRK#>True<#LEPBRK#>2<#LICBRK#>Subscription<#LICBRK#>" + new DateTime(2020, 1, 31, 23, 59, 59), features);

            license.m_TrialLicense.Value.LicenseCustomData = "<LicenseCustomField><LicenseLimitation>Limited</LicenseLimitation><LicenseExpiry>12/31/2020 11:59:59 PM</LicenseExpiry>" + supportEnd + components + "</LicenseCustomField>";
            license.ValidateLicense();
            Assert.Equal("Subscription", license.LicenseType);
            Assert.Equal(new DateTime(2020, 12, 31), license.LicenseEffectiveEndDate);
            Assert.Contains("Data Discovery and Classification<#LEPBRK#>True<#LEPBRK#>5<#LICBRK#>Subscription<#LICBRK#>" + new DateTime(2020, 12, 31, 23, 59, 59), license.GetFeatureWiseLicenseInfo());
        }
    }
}
