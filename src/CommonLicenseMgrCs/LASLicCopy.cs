using System;

namespace CommonLicenseMgrCs
{
    internal class LASLicCopy
    {
        internal static string DefaultLicenseLocation
        {
            get
            {
                //exe location
                string defaultLicenseLocation = Common.ExecutionPath.TrimEnd('\\') + "\\License\\SysazoLicense.lnc";
                return defaultLicenseLocation;
            }
        }

        internal static string ProgDataLicLocation
        {
            get
            {
                return Environment.ExpandEnvironmentVariables("%ProgramData%").TrimEnd('\\') + "\\SysazoAuditor Suite\\Vault\\{0A315D58-E031-47F0-9555-D12C5CA5BB3D}.dll";
            }
        }
        internal static string ReserveLicLocation
        {
            get
            {
                #region H3 Alias copy
                string AliasFilePath = Environment.SystemDirectory.TrimEnd('\\') + "\\{32199C48-12E9-4EA0-875D-0D661B9F95A9}.dll";
                return AliasFilePath;
                #endregion H3 Alias copy
            }
        }
        #region Registry Key
        //Main Registry Key

        internal static string DefaultLicenseReg
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return @"SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite\License";
                }
                else
                {
                    return @"SOFTWARE\SysazoAuditor Suite\SysazoAuditor Suite\License";
                }

            }
        }
        internal static string DefaultFirstLicLoc
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                { return @"Wow6432Node\CLSID"; }
                else
                { return @"CLSID"; }
            }
        }
        internal static string DefaultLicenseRegValue
        {
            get { return @"LicenseInfo"; }
        }
        internal static string ReserveLicenseReg
        {
            get
            {
                return @".cilpel\{82C641EA-4147-4DEA-EDD7-E89BDFEC7DAA}";
            }
        }
        internal static string ReserveLicenseRegValue
        {
            get
            {
                return Common.EncryptString(@"lepidelicense");
            }
        }

        #endregion Registry Key

    }
}
