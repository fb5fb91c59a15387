using System;
using System.IO;
using System.Security.Cryptography;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.WebService.XmlLicenseFileService;
using Ionic.Zip;

namespace CommonLicenseMgrCs
{
    /// <summary>
    /// LASTrialLicense class encapsulates all the SoftwareKey specific licensing information for LAS Product, 
    /// including Evaluation license. With LASTrialLicense, LAS Product can be evaluated, activated, and 
    /// operated.
    /// This class also manages all SoftwareKey server interactions, including web service invocation. It also
    /// manages License store and update.
    /// This class can be replaced by the common LicenseManager class.
    /// </summary>
    public class LASTrialLicense : com.softwarekey.Client.Licensing.WritableLicense
    {
        // A portal web service helper object used for calling web services for sending errors and check installation state.
        private static Lazy<WebServiceHelper> m_WebServiceHelper;

        /// <summary>
        /// LASTrialLicense constructor, this constructor is called by <see cref="LicenseManager"/>.
        /// This constructor initializes license copy locations and SK portal information.
        /// No communication with SK servers is performed in this constructor.
        /// </summary>
        public LASTrialLicense()
            : base(LicenseEssentials.EncryptionKey,
                true,
                true,
                LicenseEssentials.ProductID,
                LicenseEssentials.ProductVersion,
                LicenseEssentials.SystemIdentifierAlgos)
        {
            // Copy licenses to multiple locations to prevent cloning.
            foreach (LicenseAlias alias in LicenseEssentials.LicenseCopyLocations)
                AddAlias(alias);
            m_WebServiceHelper = new Lazy<WebServiceHelper>(true);
        }

        /// <summary>
        /// Checks if Refresh License attempt is due. Checks current date only
        /// </summary>
        private bool IsRefreshLicenseAttemptDue
        {
            get
            {
                TimeSpan span = DateTime.UtcNow.Subtract(SignatureDate);

                if (LicenseEssentials.RefreshLicenseAlwaysRequired ||
                    (LicenseEssentials.RefreshLicenseAttemptFrequency > 0 && 
                        (span.TotalDays > LicenseEssentials.RefreshLicenseAttemptFrequency ||
                        (LicenseEssentials.RefreshLicenseRequireFrequency > 0 && 
                        span.TotalDays > LicenseEssentials.RefreshLicenseRequireFrequency))))
                    return true;
                
                return false;
            }
        }

        /// <summary>
        /// Checks if Refresh License is required. Checks current date only
        /// </summary>
        private bool IsRefreshLicenseRequired
        {
            get
            {
                TimeSpan span = DateTime.UtcNow.Subtract(SignatureDate);
                if (LicenseEssentials.RefreshLicenseAlwaysRequired ||
                    (LicenseEssentials.RefreshLicenseRequireFrequency > 0 && span.TotalDays > LicenseEssentials.RefreshLicenseRequireFrequency))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Parses encrypted license and initializes it from string data
        /// </summary>
        /// <param name="data">License Data</param>
        /// <returns>True if successful, False otherwise</returns>
        public override bool Load(string data)
        {
            if (data.StartsWith("<"))
                return base.Load(data);

            return base.Load(Common.DecryptString(data));
        }

        /// <summary>
        /// Indicates if the license is evaluation license.
        /// </summary>
        internal bool IsEvaluation { get { return string.IsNullOrEmpty(InstallationID); } }

        /// <summary>
        /// Calculated new expiration date for the evaluation license. 
        /// This date is calculated based on the effective end date of other product versions which installed on the same computer. 
        /// The expiration date would be the effective end date of the previous product versions plus the evaluation duration. 
        /// </summary>
        /// <param name="duration">Evaluation duration.</param>
        /// <param name="extendExisting">If the evaluation license should be extended based on previous versions' license.</param>
        /// <returns>Evaluation license expiration date</returns>
        internal DateTime CalculateNewEffectiveEndDate(int duration, bool extendExisting)
        {
            if (duration > 0)
            {
                if (extendExisting)
                {
                    int totalDays = (int)EffectiveEndDate.Subtract(DateTime.UtcNow.Date).TotalDays;
                    if (totalDays > 0) duration += totalDays;
                }
            }

            return DateTime.UtcNow.Date.AddDays(duration);
        }

        /// <summary>
        /// write error logs into the DllActivityLogs file.
        /// </summary>
        /// <param name="strLog">log text.</param>
        public void WriteErrorLogs(string strLog)
        {
            try
            {
                string strFilePath = @"C:\DllErrorLogs";

                if (Directory.Exists(strFilePath))
                {
                    strFilePath += @"\DllActivityLogs.txt";
                    if (File.Exists(strFilePath))
                    {
                        FileInfo fi = new FileInfo(strFilePath);
                        var nSize = fi.Length / (1024 * 1024);
                        if (nSize > 1)
                        {
                            File.Delete(strFilePath);
                        }
                    }

                    var strError = "\r\n-------------------------------Error------------------------\r\n";
                    strError += System.DateTime.Now.ToString() + "  " + strLog;
                    strError += "\r\n-----------------------------Error-----------------------------\r\n\r\n";
                    File.AppendAllText(strFilePath, strError);
                }
            }
            catch (IOException)
            {

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// write rolled back error logs into the error logs file that uploads Rolledback.txt file to server.
        /// </summary>
        /// <param name="strLog">log text.</param>
        public void WriteRolledBackErrorLogs(string strLog)
        {
            try
            {
                string strFilePath = @"C:\DllErrorLogs";

                if (Directory.Exists(strFilePath))
                {
                    string strPath = strFilePath + @"\RolledBack.txt";
                    if (!File.Exists(strPath))
                    {
                        strFilePath += @"\DllErrorLogs.txt";
                        if (File.Exists(strFilePath))
                        {
                            FileInfo fi = new FileInfo(strFilePath);
                            var nSize = fi.Length / (1024 * 1024);
                            if (nSize > 10)
                            {
                                File.Delete(strFilePath);
                            }
                        }

                        var strError = "\r\n-------------------------------Error------------------------\r\n";
                        strError += System.DateTime.Now.ToString() + "  " + strLog;
                        strError += "\r\n-----------------------------Error-----------------------------\r\n\r\n";
                        File.AppendAllText(strFilePath, strError);
                    }
                }
            }
            catch (IOException)
            {

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates evaluation license
        /// </summary>
        /// <param name="evaluationDuration">Evaluation duration (days)</param>
        /// <param name="shouldCheckAliases">If aliases must be checked and mirrored.</param>
        /// <param name="extendExisting">If the evaluation license should be extended based on existing license (from previous versions)</param>
        /// License to create
        /// <returns>True if successful, False otherwise</returns>
        internal bool CreateEvaluation(int evaluationDuration, bool shouldCheckAliases, bool extendExisting)
        {
            WriteErrorLogs("In CreateEvaluation Function()");
            if (shouldCheckAliases)
            {
                WriteErrorLogs("In CreateEvaluation Function(), Should CheckAliases is True");
                int mirrored, missing;
                CheckAliases(out mirrored, out missing);
                LicenseAlias alias = LicenseAlias.GetMostCurrentAlias(Aliases);
                if (alias.LastUpdated != DateTime.MinValue)
                {
                    WriteAliasToLicenseFile(alias, LASLicCopy.DefaultLicenseLocation);
                    Load(alias.Contents);
                    if (!ValidateSystemIdentifiers())
                    {
                        WriteErrorLogs("In CreateEvaluation Function(), Should CheckAliases is True, ValidateSystem Identifiers is false");
                        return false;
                    }

                    WriteErrorLogs("In CreateEvaluation Function(), Should CheckAliases is True, ValidateSystem Identifiers is true, so writing aliases");
                    int written, total;
                    WriteAliases(out written, out total);
                    return true;
                }
            }
            else
            {
                WriteErrorLogs("In CreateEvaluation Function(), Should CheckAliases is False");
            }


            Product.ProductID = ThisProductID;
            LicenseID = 0;
            InstallationID = ""; // Clear installationid in case license was activated
            InstallationName = "";

            UserDefinedNumber1 = int.MaxValue;

            if (evaluationDuration > 0)
                EffectiveStartDate = DateTime.UtcNow.Date;
            else
                EffectiveStartDate = DateTime.UtcNow.Date.AddDays(evaluationDuration);
            EffectiveEndDate =
                CalculateNewEffectiveEndDate(evaluationDuration, extendExisting);
            WriteErrorLogs("In CreateEvaluation Function(), before writing aliases");
            int written1, total1;
            WriteAliases(out written1, out total1);
            WriteErrorLogs("In CreateEvaluation Function(), after writing aliases");
            // 4 here (instead of 6) because we only create 3 aliases only for evaluation and 1 for 
            // default license location
            if (written1 < 4)
            {
                WriteErrorLogs("In CreateEvaluation Function(), after writing aliases, files less than 4 written");
                return false;
            }
            WriteErrorLogs("In CreateEvaluation Function(), after writing aliases, returning true");
            return true;
        }

        /// <summary>
        /// Creates new Version license
        /// </summary>
        /// <returns>True if successful, False otherwise</returns>
        internal bool CreateNewVersionLicense()
        {
            Product.ProductID = ThisProductID;
            LicenseID = 0;
            string rand = Path.GetRandomFileName();
            InstallationID = rand.Substring(0, rand.LastIndexOf("."));
            InstallationName = "";
            int written, total;
            WriteAliases(out written, out total);
            // 4 here (instead of 6) because we only create 3 aliases only for evaluation and 1 for 
            // default license location
            if (written < 4)
                return false;

            return true;
        }

        /// <summary>
        /// Creates expire license
        /// </summary>
        /// <returns>True if successful, False otherwise</returns>
        internal bool CreateExpiredEvaluation()
        {
            return CreateEvaluation(-1, false, false);
        }

        /// <summary>
        /// Creates fresh evaluation license
        /// </summary>
        /// <returns>True if successful, False otherwise</returns>
        internal bool CreateFreshEvaluation()
        {
            return CreateEvaluation(LicenseEssentials.EvaluationPeriod, true, false);
        }

        /// <summary>
        /// Refreshes a license
        /// </summary>
        /// <returns>True if successful, False otherwise</returns>
        internal bool RefreshLicense()
        {
            // Send a request to SK server to refresh a license.
            // Newly returned license is stored in licenseFile and writed to all license file locations.

            using (XmlLicenseFileService xmlService = m_WebServiceHelper.Value.CreateXmlLicenseFileServiceObject())
            {

                if (xmlService == null)
                {
                    LastError = m_WebServiceHelper.Value.LastError;
                    GC.Collect();
                    return false;
                }

                string licenceContent = "";
                if (!RefreshLicense(xmlService, ref licenceContent))
                {
                    if (LastError.ExtendedErrorNumber == 5010 || LastError.ExtendedErrorNumber == 5015
                        || LastError.ExtendedErrorNumber == 5016 || LastError.ExtendedErrorNumber == 5017)
                    {
                        xmlService.Dispose();
                        GC.Collect();
                        return CreateExpiredEvaluation(); // This will make the time issue less important
                    }

                    xmlService.Dispose();
                    GC.Collect();
                    return false;
                }

                xmlService.Dispose();
                GC.Collect();
                return SaveLicenseFile(licenceContent);
            }
        }

        /// <summary>
        /// Loads the license from data string and writes it to all existing license copies.
        /// </summary>
        /// <param name="licenceContent">License data</param>
        /// <returns>True if successful, False otherwise</returns>
        internal bool SaveLicenseFile(string licenceContent)
        {
            if (!Load(licenceContent))
                return false;

            if (!ValidateSystemIdentifiers())
                return false;

            int written, total;
            WriteAliases(out written, out total, true);
            if (written < 5) return false;

            return WriteLicenseFile(LASLicCopy.DefaultLicenseLocation);
        }

        /// <summary>
        /// Validate System Identifiers to ensure they are still a match
        /// </summary>
        /// <returns>True if successful, False otherwise</returns>
        internal bool ValidateSystemIdentifiers()
        {
            SystemIdentifierValidation validationObj = new SystemIdentifierValidation(AuthorizedIdentifiers, CurrentIdentifiers);
            if (!validationObj.Validate())
            {
                LastError = validationObj.LastError;
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// LAS License type
    /// </summary>
    public enum LASLicenseType
    {
        [System.ComponentModel.Description("Trial")]
        Trial = 0,
        [System.ComponentModel.Description("Subscription")]
        Subscription = 1,
        [System.ComponentModel.Description("Perpetual")]
        Perpetual = 2
    }

    /// <summary>
    /// LAS Features. This is made [Flags] to support bit-wise mode operations.
    /// LAS has 4 bits available for Features. If more features are added in the future then bit flags should be changed to:
    /// 0000 0001 1st bit = Feature flag #
    /// 0000 0010 2nd bit = Feature flag #
    /// 0000 0100 3rd bit = Feature flag #
    /// 0000 1000 4th bit = Feature flag #
    /// 0001 0000 5th bit = Feature flag #
    /// 0010 0000 6th bit = Feature flag #
    /// 0100 0000 7th bit = Feature flag #
    /// 1000 0000 8th bit = Feature flag #
    /// 0001 0001 9th bit = Feature flag #
    /// </summary>
    [Flags]
    internal enum LASFeature 
    { 
        [System.ComponentModel.Description("Active Directory Cleaner")]
        LADC = 0x00000000,
        [System.ComponentModel.Description("Active Directory & Group Policy")]
        ADGP = 0x00000001,
        [System.ComponentModel.Description("Exchange Online")]
        ExchangeOnline = 0x00000002,
        [System.ComponentModel.Description("Exchange Server")]
        Exchange  = 0x00000004,
        [System.ComponentModel.Description("File Server")]
        FSA = 0x00000008,
        [System.ComponentModel.Description("SharePoint Online")]
        SharePointOnline = 0x00000010,
        [System.ComponentModel.Description("SharePoint Server")]
        SharePoint = 0x00000020,
        [System.ComponentModel.Description("SQL Server")]
        SQL = 0x00000040,
        [System.ComponentModel.Description("User Password Expiration Reminder")]
        LUPER = 0x00000080,
        [System.ComponentModel.Description("Azure Active Directory")]
        AzureAD = 0x00000100,
        [System.ComponentModel.Description("OneDrive")]
        OneDrive = 0x00000200,
        [System.ComponentModel.Description("Dropbox")]
        Dropbox = 0x00000400,
        [System.ComponentModel.Description("Skype For Business")]
        SkypeBusiness = 0x00000800,
        [System.ComponentModel.Description("AWS S3")]
        AWSS3 = 0x00001000,
        [System.ComponentModel.Description("GSuite")]
        GSuite = 0x00002000,
        [System.ComponentModel.Description("Data Discovery and Classification")]
        Ddc = 0x00004000,
        [System.ComponentModel.Description("Universal Audit")]
        UniversalAudit = 0x00008000,
        [System.ComponentModel.Description("DDC Exchange")]
        DdcExchange = 0x00010000,
        [System.ComponentModel.Description("DDC SharePoint")]
        DdcSharepoint = 0x00020000,
        [System.ComponentModel.Description("DDC OneDrive")]
        DdcOneDrive = 0x00040000,
        [System.ComponentModel.Description("MS Teams")]
        MSTeams = 0x00080000,
        [System.ComponentModel.Description("DDC Dropbox")]
        DAGFileServer = 0x00100000
    };
}
