using System.IO;
using com.softwarekey.Client.Licensing;
using Xunit;

namespace CommonLicenseMgrCs.Tests
{
    public class RuleTests
    {
        [Fact]
        public void EncryptionRoundTripsPrintableTextAndLeavesPlainTextUndecrypted()
        {
            string text = "<License ID=\"1\" Data=\"a+b/c==\" /> ~";
            string cipher = Common.EncryptString(text);
            Assert.Matches("^[0-9A-F]+$", cipher);
            Assert.Equal(text, Common.DecryptString(cipher));
            Assert.Equal("", Common.DecryptString(text));
        }

        [Fact]
        public void ErrorDescriptions()
        {
            Assert.Equal("Make sure you are connected to the internet and try again.", LASLicenseErrorCodes.GetErrorDescription(0));
            Assert.Equal("License information is incomplete. Please contact support@vendor.example.", LASLicenseErrorCodes.GetErrorDescription(98003));
            Assert.Equal("Invalid XML document.", LASLicenseErrorCodes.GetErrorDescription(LicensingErrorCodes.INVALID_XML_ERROR));
            Assert.Equal("Unknown error (5010).", LASLicenseErrorCodes.GetErrorDescription(5010));
        }

        [Fact]
        public void DisplayNames()
        {
            Assert.Equal("Active Directory & Group Policy", Features.GetDisplayName("AD_GP"));
            Assert.Equal("DDC SharePoint", Features.GetDisplayName("Ddc Sharepoint"));
            Assert.Equal("Unknown", Features.GetDisplayName("Unknown"));
            Assert.Equal("DDC Dropbox", Features.GetDisplayName(LASFeature.DAGFileServer));
        }

        [Fact]
        public void LicenseCopyValidationFailsWhenACopyDiffers()
        {
            var copies = LicenseEssentials.LicenseCopyLocations;
            foreach (LicenseAlias copy in copies)
            {
                if (copy is LASLicenseFSAlias)
                    File.WriteAllText(copy.Location, Common.EncryptString("copy"));
                else
                    copy.WriteAlias("copy");
            }
            Assert.True(new LicenseCopyValidation().Validate());

            copies[4].WriteAlias("tampered");
            Assert.False(new LicenseCopyValidation().Validate());
        }
    }
}
