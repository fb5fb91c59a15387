// Stand-in for the SoftwareKey licence server's client proxies (com.softwarekey.Client.WebService), which no registry
// serves and no run can reach: the server refuses every request (NOT_ENABLED_ERROR) and never issues a licence.
using System;
using System.Xml.Linq;
using com.softwarekey.Client.Licensing;

namespace com.softwarekey.Client.WebService.XmlActivationService
{
    public class XmlActivationService : IDisposable
    {
        public string ActivateInstallationLicenseFile(string request)
        {
            return XmlLicenseFileService.XmlLicenseFileService.Refusal();
        }

        public void Dispose() { }
    }
}

namespace com.softwarekey.Client.WebService.XmlLicenseFileService
{
    public class XmlLicenseFileService : IDisposable
    {
        public string RefreshLicense(string request)
        {
            return Refusal();
        }

        public void Dispose() { }

        internal static string Refusal()
        {
            return new XElement("Reply",
                new XAttribute("ResultCode", LicensingErrorCodes.NOT_ENABLED_ERROR),
                new XAttribute("Message", "License not enabled.")).ToString(SaveOptions.DisableFormatting);
        }
    }
}
