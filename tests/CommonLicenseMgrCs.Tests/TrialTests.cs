using System;
using System.IO;
using System.Linq;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseFileService;
using Microsoft.Win32;
using Xunit;

namespace CommonLicenseMgrCs.Tests
{
    /// <summary>A first start on a clean machine, with the activity log folder present, and a later start.</summary>
    public class FirstStart : IDisposable
    {
        public FirstStart()
        {
            Machine.Clean();
            File.Delete(Machine.ErrorLog);
            Directory.CreateDirectory(@"C:\DllErrorLogs");
            File.Delete(@"C:\DllErrorLogs\DllActivityLogs.txt");
            Accessor = new LicenseAccessor("FSA", Machine.Salt);
            License = new LASLicense("LUPER", Machine.Salt);
        }

        public LicenseAccessor Accessor { get; private set; }

        public LASLicense License { get; private set; }

        public void Dispose()
        {
            Directory.Delete(@"C:\DllErrorLogs", true);
        }
    }

    public class TrialTests : IClassFixture<FirstStart>
    {
        private static readonly string LastDay = DateTime.UtcNow.Date.AddDays(6).AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
        private readonly FirstStart m_Start;

        public TrialTests(FirstStart start)
        {
            m_Start = start;
        }

        [Fact]
        public void FirstStartCreatesASevenDayTrialInEveryCopy()
        {
            LicenseAccessor trial = m_Start.Accessor;
            Assert.True(trial.IsTrialLicense());
            Assert.Equal("Trial", trial.LicenseType());
            Assert.Equal(7, trial.TrialDaysLeft());
            Assert.Equal(LastDay, trial.LicenseExpiry());
            Assert.Equal(LastDay, trial.SupportExpiry());
            Assert.Equal(DateTime.Parse(LastDay).Ticks, trial.LicenseExpiryTicks());
            Assert.Equal(trial.LicenseExpiryTicks(), trial.SupportExpiryTicks());

            // Under Mono Environment.SystemDirectory is empty, so the reserve file copy [2] has no folder to be written in.
            var copies = LicenseEssentials.LicenseCopyLocations;
            Assert.All(new[] { 0, 1, 3, 4 }, i => Assert.True(copies[i].CheckAlias(), copies[i].Location));
            using (RegistryKey counter = Registry.ClassesRoot.OpenSubKey(LASLicCopy.DefaultFirstLicLoc + @"\SYSAZO_FIRST_LIC\CIL_TSRIF_EDIPEL"))
                Assert.Equal("7", Common.DecryptString(counter.GetValue("winDaysdll").ToString()));
        }

        [Fact]
        public void TrialEnablesEveryFeature()
        {
            var features = m_Start.Accessor.GetFeatureList();
            Assert.Equal(Enum.GetValues(typeof(LASFeature)).Length, features.Count);
            Assert.Contains("File Server<#LEPBRK#>True<#LEPBRK#>-1", features);
            string ddc = "Data Discovery and Classification<#LEPBRK#>True<#LEPBRK#>-1<#LICBRK#>Trial<#LICBRK#>" + LastDay;
            Assert.Contains(ddc, features);
            Assert.Equal(ddc, Common.DecryptString(m_Start.Accessor.GetDDCLicenseInfo()));
            Assert.True(m_Start.License.FeatureEnabled("fsa"));
            Assert.False(m_Start.License.FeatureEnabled("Notepad"));
        }

        [Fact]
        public void TrialHasNoCustomer()
        {
            Assert.Equal("", m_Start.Accessor.CompanyName());
            Assert.Equal(" ", m_Start.Accessor.CustomerName());
        }

        [Fact]
        public void OnlineActivationAndRefreshAreRefusedByTheServer()
        {
            LASLicense license = m_Start.License;
            Assert.False(license.ActivateLicense("1001", "password"));
            Assert.Equal("License not enabled.", license.GetLastError());
            Assert.False(license.RefreshLicense());
            Assert.Equal("License not enabled.", license.GetLastError());
            Assert.True(license.ReloadLocalLicense());
            Assert.True(license.IsTrialLicense);
        }

        [Fact]
        public void OfflineActivationAndRefreshTakeTheServersReply()
        {
            LASLicense license = m_Start.License;
            string request = license.GetOfflineActivationRequest("1001", "password");
            Assert.Contains("LicenseID=\"1001\"", request);
            Assert.False(license.ActivateOffline(new XmlActivationService().ActivateInstallationLicenseFile(request)));
            Assert.Equal("License not enabled.", license.GetLastError());
            Assert.False(license.ActivateOffline("License granted"));
            Assert.Equal("Invalid XML document.", license.GetLastError());
            Assert.False(license.RefreshLicenseOffline(new XmlLicenseFileService().RefreshLicense(license.GetOfflineLicenseRefreshRequest())));
            Assert.Equal("License not enabled.", license.GetLastError());
        }

        [Fact]
        public void StartsAreLogged()
        {
            Assert.Contains("NewLicensingImplemented", File.ReadAllText(Machine.ErrorLog));
            Assert.Contains("In CreateEvaluation Function()", File.ReadAllText(@"C:\DllErrorLogs\DllActivityLogs.txt"));
        }
    }
}
