using System;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.WebService.XmlLicenseFileService;

namespace CommonLicenseMgrCs
{
    /// <summary>
    /// Creates the license server's web service objects.
    /// </summary>
    internal class WebServiceHelper
    {
        internal LicenseError LastError { get; private set; }

        internal XmlLicenseFileService CreateXmlLicenseFileServiceObject()
        {
            try
            {
                return new XmlLicenseFileService();
            }
            catch (Exception objException)
            {
                LastError = new LicenseError(0, objException);
                return null;
            }
        }
    }
}
