/*
 * Manages a product licence on top of the licensing library's License base class. It finds a
 * readable stored copy of the licence, loads it, decides whether the installation runs as a trial
 * or as a full licence, and turns the licence's XML custom data into a per-feature table that
 * callers query. The constructor drives the flow. NewLicensingImplemented picks
 * m_LicAliasMostAccssbleLicLoc; when no copy exists, older zipped licence files are converted
 * under a machine-wide mutex; IsEvaluation loads the chosen copy into the shared m_TrialLicense
 * object; then either a trial branch or Load plus ValidateLicense fills m_features, and
 * CheckLicenseIntegrity refills missing copies. Online and offline activation and refresh save the
 * new licence to every copy location through SaveLicenseFile and rebuild features through
 * RefreshComponents. Diagnostic text goes to files under a fixed log folder only when that folder
 * already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseFileService;
using Ionic.Zip;
using System.Globalization;

namespace CommonLicenseMgrCs
{
    /// <summary>
    /// Sealed licence object whose state is split between the base License it derives from and a
    /// second LASTrialLicense held in m_TrialLicense. m_features and the date properties are first
    /// filled by the constructor, so queries made before it finishes see defaults. Most methods
    /// catch every exception and report through logs and LastError rather than throwing, so a false
    /// or empty result is the usual sign of failure.
    /// </summary>
    public sealed class LASLicense : License
    {

        #region Private Methods

        private Int32 Attempt;

        /// <summary>
        /// Days remaining in the evaluation as read from the registry counter by
        /// GetAllOldLicenseInfo. The constructor sets it to −1 beforehand, so a value still below
        /// zero afterwards means no counter value was read, and the constructor then substitutes 6
        /// before calling SetEvaluation.
        /// </summary>
        private Int32 m_nDaysLeftInEvaluation;

        /// <summary>
        /// Named mutex with the "Global\" prefix, so it is shared across all sessions on the
        /// machine. It lets only one process at a time run the legacy licence conversion, and it is
        /// created only when no current licence copy was found.
        /// </summary>
        private Mutex m_mutSingleTryForLicense;

        /// <summary>
        /// Created in the constructor with isThreadSafe set to true. The helper object itself is
        /// only built the first time RefreshLicense asks it for a licence-file service object.
        /// </summary>
        private Lazy<WebServiceHelper> m_webServiceHelper;

        /// <summary>
        /// Raw text of the expiry child of the most recently processed DDC-family component in
        /// RefreshComponents, exposed through DDCExpiryDate. It can be "N/A" or date text, and when
        /// several such components are present it keeps the last one read.
        /// </summary>
        private string m_strDDCExpiry;

        /// <summary>
        /// Salt passed to the constructor, stored after LicenseEssentials.Caller has accepted the
        /// caller.
        /// </summary>
        private string m_salt { get; set; }

        /// <summary>
        /// Reads the licence text from m_LicAliasMostAccssbleLicLoc without decrypting it. A file
        /// alias is read whole. A registry alias whose location starts with ".cilpel" is read from
        /// HKEY_CLASSES_ROOT using ReserveLicenseRegValue, and any other registry alias from
        /// HKEY_LOCAL_MACHINE using DefaultLicenseRegValue. The method returns an empty string when
        /// no location has been chosen or when any read fails; for example, a missing key makes
        /// OpenSubKey return null and the following GetValue throws, and that error is logged and
        /// swallowed. CheckLicenseIntegrity uses the result to recreate missing licence files.
        /// </summary>
        private string GetMostAccessibleLicAliasContent()
        {
            String strContent = String.Empty;
            try
            {
                if (m_LicAliasMostAccssbleLicLoc != null)
                {
                    if (m_LicAliasMostAccssbleLicLoc is LASLicenseFSAlias)
                    {
                        strContent = File.ReadAllText(m_LicAliasMostAccssbleLicLoc.Location);
                    }
                    else
                    {
                        if (m_LicAliasMostAccssbleLicLoc.Location.StartsWith(".cilpel"))
                        {
                            using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                            {
                                strContent = objRegKey.GetValue(LASLicCopy.ReserveLicenseRegValue).ToString();
                            }
                        }
                        else
                        {
                            using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                            {
                                strContent = objRegKey.GetValue(LASLicCopy.DefaultLicenseRegValue).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : GetMostAccessibleLicAliasContent() -> Error -> " + objException.Message); }
            return strContent;
        }

        /// <summary>
        /// Refills the set of licence copies after the constructor has chosen one. Every file alias
        /// whose file is missing is recreated with the raw content of the most accessible copy, and
        /// every registry alias whose value name is absent receives
        /// m_LicAliasMostAccssbleLicLoc.Contents. Existing copies are left as they are, even when
        /// their contents differ. When no accessible copy was chosen, missing files are written
        /// empty, because GetMostAccessibleLicAliasContent returns an empty string. A single try
        /// wraps the whole loop, so one exception stops the remaining locations from being
        /// refilled.
        /// </summary>
        private void CheckLicenseIntegrity()
        {
            Common.WriteLicErrorLog("Function Name : CheckLicenseIntegrity() -> in CheckLicenseIntegrity Function, updating all licenses info points with accesible location info");
            try
            {
                foreach (LicenseAlias objLicAlias in LicenseEssentials.LicenseCopyLocations)
                {
                    if (objLicAlias is LASLicenseFSAlias)
                    {
                        LASLicenseFSAlias objFSLic = objLicAlias as LASLicenseFSAlias;
                        if (!System.IO.File.Exists(objFSLic.Location))
                        {
                            // A directory at the licence file path would make WriteAllText fail,
                            // so it is removed first. Directory.Delete without the recursive flag
                            // throws on a non-empty folder, and that exception ends the whole pass
                            // through the outer catch.
                            if (System.IO.Directory.Exists(objFSLic.Location))
                            {
                                Common.WriteLicErrorLog("Function Name : CheckLicenseIntegrity() -> Error -> Folder exist with name {0A315D58-E031-47F0-9555-D12C5CA5BB3D}.dll");
                                System.IO.Directory.Delete(objFSLic.Location);

                            }
                            WriteErrorLogs("in CheckLicenseIntegrity Function, updating FS License Info with accesible location info, License file not found, location: " + objFSLic.Location);
                            System.IO.File.WriteAllText(objFSLic.Location, GetMostAccessibleLicAliasContent());
                        }
                    }
                    else if (objLicAlias is LASLicenseWinRegAlias)
                    {
                        LASLicenseWinRegAlias objRegLic = objLicAlias as LASLicenseWinRegAlias;
                        if (objRegLic.Location.StartsWith(".cilpel"))
                        {
                            WriteErrorLogs("CheckLicenseIntegrity() objRegLic.Location -> " +objRegLic.Location);
                            // Opened writable because SetValue may be called below. If the key
                            // does not exist, OpenSubKey returns null and the resulting exception
                            // lands in the outer catch.
                            using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(objRegLic.Location, true))
                            {
                                WriteErrorLogs("CheckLicenseIntegrity() objRegLic.Location -> " + objRegLic.Location);
                                if (!objRegKey.GetValueNames().Contains(LASLicCopy.ReserveLicenseRegValue))
                                {
                                    WriteErrorLogs("CheckLicenseIntegrity() LASLicCopy.ReserveLicenseRegValue == false-> " );
                                    objRegKey.SetValue(LASLicCopy.ReserveLicenseRegValue, m_LicAliasMostAccssbleLicLoc.Contents);
                                }
                            }
                        }
                        else
                        {
                            // Unlike the ".cilpel" branch, this opens the fixed
                            // LASLicCopy.DefaultLicenseReg path rather than the alias's own
                            // Location, so every non-".cilpel" registry alias writes to the same
                            // key.
                            using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LASLicCopy.DefaultLicenseReg, true))
                            {
                                WriteErrorLogs("CheckLicenseIntegrity() LASLicCopy.DefaultLicenseRegValue  ");
                                if (!objRegKey.GetValueNames().Contains(LASLicCopy.DefaultLicenseRegValue))
                                {
                                    WriteErrorLogs("CheckLicenseIntegrity() LASLicCopy.DefaultLicenseRegValue == false-> ");
                                    objRegKey.SetValue(LASLicCopy.DefaultLicenseRegValue, m_LicAliasMostAccssbleLicLoc.Contents);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : CheckLicenseIntegrity() -> Error -> " + objException.Message); }
        }

        private bool DeObfuscate(ref string cypheredText, ref int value)
        {
            bool blnRetVal = false;
            try
            {
                if (!cypheredText.Contains('.'))
                {
                    value = 0;
                    return false;
                }
                string[] arr = cypheredText.Split('.');
                int time1;
                Int32.TryParse(arr[0], out time1);
                int time2;
                Int32.TryParse(arr[1], out time2);
                int delta1, delta2;
                Int32.TryParse(arr[2], out delta2);
                delta1 = Math.Abs(time1 - time2);
                value = Math.Abs(delta2 - delta1)/(24*60*60);
                blnRetVal = true;
            }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : DeObfuscate() -> Error -> " + objException.Message); }
            return blnRetVal;
        }

        private List<DateTime> m_dtListSupportExpiries { get; set; }

        private bool SetDayCount()
        {
            string cypheredText = String.Empty;
            DateTime origin = new DateTime(1970, 01, 01);
            DateTime dttemp = DateTime.Now;
            int currentTime = (int)(dttemp.Subtract(origin)).TotalSeconds;
            currentTime += 15 * 24 * 60 * 60;
            Obfuscate(currentTime, ref cypheredText);
            int temp = cypheredText.Length + 1; temp *= 2;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Default)
                    .OpenSubKey(LASLicCopy.DefaultFirstLicLoc + @"\LEPIDE_FIRST_LIC", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue("windll", cypheredText);
            }
            return false;
        }

        private bool GetDayCount(ref int count)
        {
            string cypheredText = String.Empty;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Default)
                    .OpenSubKey(LASLicCopy.DefaultFirstLicLoc + @"\LEPIDE_FIRST_LIC", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                cypheredText = key.GetValue("windll", "0").ToString();
                DeObfuscate(ref cypheredText, ref count);

                DateTime origin = new DateTime(1970, 01, 01);
                DateTime curr_date_temp = DateTime.Now;
                int currentTime = (int)(curr_date_temp.Subtract(origin)).TotalSeconds;
                int temp = count;
                count = (count - currentTime) / (24 * 60 * 60);
                if (((temp) - currentTime) % (24 * 60 * 60) != 0)
                    count = (count) + 1;
            }
            return false;
        }

        /// <summary>
        /// Starts from 0 and returns whatever GetDayCount leaves in its ref argument. Registry
        /// exceptions propagate to the caller, since neither method catches them.
        /// </summary>
        private int GetDaysLeft()
        {
            int ret = 0;
            GetDayCount(ref ret);
            return ret;
        }

        private bool SetLeftDays(int uDays)
        {
            string cypheredText = String.Empty;
            int val = uDays * 24 * 60 * 60;
            Obfuscate(val, ref cypheredText);
            int temp = cypheredText.Length + 1;
            temp *= 2;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Default)
                .OpenSubKey(LASLicCopy.DefaultFirstLicLoc + @"\LEPIDE_FIRST_LIC", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue("winDaysdll", cypheredText);
            }
            return false;
        }

        /// <summary>
        /// Turns num into the three-part string "n1.(num + |n1 − n2|).n2". Both n1 and n2 come from
        /// a Random seeded with num itself, so the same num yields the same string under the same
        /// Random implementation. Both numbers lie in [0, num), so num 0 gives "0.0.0". The text is
        /// returned through the ref parameter; the return value is always false.
        /// </summary>
        private bool Obfuscate(int num, ref string str)
        {

            Random rand = new Random(num);
            var number1 = rand.Next(num);
            var number2 = rand.Next(num);
            var temp = Math.Abs(number1 - number2);
            string cypheredText = string.Format("{0}.{1}.{2}", number1, num + temp, number2);
            str = cypheredText;

            return false;
        }

        /// <summary>
        /// Converts older licence information into a new-format licence and seeds the evaluation
        /// counter. The constructor calls it only while holding the global mutex, and only when
        /// NewLicensingImplemented found no current copy. It first reads or creates the
        /// first-licence registry counter, which sets m_nDaysLeftInEvaluation and the ref flag
        /// originalEvaluationExpired. It then unpacks every "*softwarelic.info" archive in the
        /// sub-folders of Common.ExecutionPath and merges their features, counts and expiry dates.
        /// If any feature survives, it hands them to LASTrialLicense.CreateNewVersionLicense and
        /// fills this object's type, dates and m_features. Any exception is logged and ends the
        /// conversion at that point.
        /// </summary>
        private void GetAllOldLicenseInfo(ref Boolean originalEvaluationExpired)
        {
            try
            {
                // The property has no initialiser, so the list is created here before any expiry
                // date is added to it; only perpetual-mode dates go into it below.
                if (m_dtListSupportExpiries == null)
                    m_dtListSupportExpiries = new List<DateTime>();

                String strExecutionPath = Common.ExecutionPath;
                string[] directories = Directory.GetDirectories(strExecutionPath);

                // objMaxEffectiveEndDate collects the latest end date of limited-mode files, and
                // objMaxModifiedDate holds a date from files read before any limited file appears.
                // Both start at DateTime.MinValue, so any parsed date is later than either.
                DateTime objMaxEffectiveEndDate = DateTime.MinValue;
                DateTime objMaxModifiedDate = DateTime.MinValue;
                List<Feature> lstFeature = new List<Feature>();

                String strLicenseType = String.Empty;
                String strCompanyName = String.Empty;
                Int32 iFSALicCount = 0;
                Int32 iSQLLicCount = 0;
                Int32 iSharepointLicCount = 0;
                Boolean bIsTrial = false;

                #region First License Counter

                // The base key is opened with write permission because the branches below may
                // create subkeys. If LASLicCopy.DefaultFirstLicLoc is missing, OpenSubKey returns
                // null and the resulting exception skips the whole conversion, including the file
                // scan.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Default)
                    .OpenSubKey(LASLicCopy.DefaultFirstLicLoc, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (key.GetSubKeyNames().Contains("SYSAZO_FIRST_LIC", StringComparer.OrdinalIgnoreCase))
                    {
                        Microsoft.Win32.RegistryKey justLic = key.OpenSubKey("SYSAZO_FIRST_LIC");
                        if (justLic.GetSubKeyNames().Contains("SYSAZO_FIRST_LIC", StringComparer.OrdinalIgnoreCase))
                        {
                            Microsoft.Win32.RegistryKey key1 = justLic.OpenSubKey("SYSAZO_FIRST_LIC");
                            String[] values = key1.GetValueNames();
                            // The value count only serves as a presence check; only "winDaysdll"
                            // is read. A decoded count of zero or less marks the earlier
                            // evaluation as expired.
                            if (values.Length >= 3)
                            {
                                var fldrName = key1.GetValue("winDaysdll").ToString();
                                DeObfuscate(ref fldrName, ref m_nDaysLeftInEvaluation);
                                originalEvaluationExpired = (m_nDaysLeftInEvaluation <= 0);
                            }
                        }
                        else if (justLic.GetSubKeyNames().Contains("CIL_TSRIF_EDIPEL", StringComparer.OrdinalIgnoreCase))
                        {
                            Microsoft.Win32.RegistryKey key1 = justLic.OpenSubKey("CIL_TSRIF_EDIPEL");
                            String[] values = key1.GetValueNames();
                            // "winDaysdll" holds the encrypted remaining-day count as text.
                            // "winCurrdll" holds the encrypted date it was written, as
                            // year.month.day without zero padding.
                            String cypheredText = key1.GetValue("winDaysdll").ToString();
                            string strDaysleft = Common.DecryptString(cypheredText);
                            Int32.TryParse(strDaysleft, out m_nDaysLeftInEvaluation);

                            DateTime dtCurrent = System.DateTime.Now;
                            String strWinCurr = key1.GetValue("winCurrdll").ToString();
                            strWinCurr = Common.DecryptString(strWinCurr);
                            // The date parts are read by position. A missing part throws
                            // IndexOutOfRange. A part that fails TryParse becomes 0, which makes
                            // the DateTime constructor throw. Either way the outer catch ends the
                            // conversion.
                            string[] arrCurr = strWinCurr.Split('.').ToArray();
                            int i_year, i_month, i_day;
                            Int32.TryParse(arrCurr[0], out i_year);
                            Int32.TryParse(arrCurr[1], out i_month);
                            Int32.TryParse(arrCurr[2], out i_day);
                            DateTime dtLastupdated = new DateTime(i_year, i_month, i_day);

                            originalEvaluationExpired = (m_nDaysLeftInEvaluation <= 0);

                            TimeSpan objTimeSpan = dtCurrent.Subtract(dtLastupdated);
                            // Besides a non-positive day count, the evaluation counts as expired
                            // once more than seven days have passed since the stored date. A date
                            // stored ten days ago gives TotalDays of about 10, so the flag is
                            // forced to true even when the count is still positive.
                            if (objTimeSpan.TotalDays > 7)
                            {
                                originalEvaluationExpired = true;
                            }
                        }
                        else
                        {
                            // Runs the first time on this machine: the counter is created with
                            // seven days and today's date. originalEvaluationExpired and
                            // m_nDaysLeftInEvaluation keep their incoming values, which are false
                            // and −1 when coming from the constructor.
                            var key1 = key.CreateSubKey(@"SYSAZO_FIRST_LIC\CIL_TSRIF_EDIPEL");
                            key1.SetValue("winDaysdll", Common.EncryptString("7"));
                            DateTime dtCurrent = System.DateTime.Now;
                            key1.SetValue("winCurrdll", Common.EncryptString(dtCurrent.Year + "." + dtCurrent.Month + "." + dtCurrent.Day));
                        }
                    }
                    else
                    {
                        var key1 = key.CreateSubKey(@"SYSAZO_FIRST_LIC\CIL_TSRIF_EDIPEL");
                        key1.SetValue("winDaysdll", Common.EncryptString("7"));
                        DateTime dtCurrent = System.DateTime.Now;
                        key1.SetValue("winCurrdll", Common.EncryptString(dtCurrent.Year + "." + dtCurrent.Month + "." + dtCurrent.Day));
                    }
                }

                #endregion

                string strCustomData = String.Empty;
                Boolean bIsLicenseExpired = false;
                Boolean bIsPerpetualLicenseFound = false;

                #region Read license files Pre 2016 and set license info accordingly

                // Each sub-folder of the execution path may hold several legacy files named
                // "<component>softwarelic.info". A folder that cannot be listed is skipped by the
                // empty catch instead of ending the scan.
                foreach (string strFolders in directories)
                {
                    List<String> lstLicenses = new List<string>();
                    try { lstLicenses = Directory.GetFiles(strFolders, "*softwarelic.info").ToList(); }
                    catch { }

                    foreach (String strOldLicLoc in lstLicenses)
                    {
                        FileInfo objfi = new FileInfo(strOldLicLoc);
                        // The component name is the file name up to the suffix, matched without
                        // regard to case, so "FSAsoftwarelic.info" gives "FSA". A file whose name
                        // lacks the suffix mid-name cannot occur here because the search pattern
                        // requires it at the end.
                        String strComponentType = objfi.Name.Substring(0, objfi.Name.IndexOf("softwarelic.info", StringComparison.OrdinalIgnoreCase));
                        // Each archive is extracted into its own randomly named folder under the
                        // temp path, using the fixed password. Only the first zip entry is
                        // extracted, and the first file in that folder is read as UTF-16
                        // (Encoding.Unicode) lines.
                        string strTempFolderName = Path.GetTempPath() + Path.GetRandomFileName();
                        using (ZipFile objZipFile = ZipFile.Read(strOldLicLoc))
                        {
                            ZipEntry objEntry = objZipFile.Entries.First();
                            objEntry.ExtractWithPassword(strTempFolderName, "LEGACY_LICENSE_ZIP_PASSWORD");
                        }
                        string[] licenselines = File.ReadAllLines(Directory.GetFiles(strTempFolderName).First(), Encoding.Unicode);

                        // Lines are read by fixed position: index 7 is the mode, 11 the expiry
                        // date, 10 the company name and 2 the licence count. A file with fewer
                        // than twelve lines throws and ends the conversion. Mode "time_bound" maps
                        // to Limited and anything else to Perpetual; "trial" is tracked separately
                        // in strModeForTrial.
                        String strMode = (licenselines[7].Equals("time_bound", StringComparison.OrdinalIgnoreCase)) ? "Limited" : "Perpetual";
                        String strModeForTrial = (licenselines[7].Equals("trial", StringComparison.OrdinalIgnoreCase)) ? "Trial" : "";
                        if (String.IsNullOrEmpty(strLicenseType)) strLicenseType = strMode;
                        // Despite its name, bIsPerpetualLicenseFound becomes true at the first
                        // file whose mode is not perpetual, and from then on strLicenseType stays
                        // "Limited". Until that happens, strLicenseType holds the mode of the
                        // first file read.
                        if (!bIsPerpetualLicenseFound && !strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase))
                        {
                            bIsPerpetualLicenseFound = true;
                            strLicenseType = strMode;
                        }
                        CultureInfo UScultureInfo = new CultureInfo("en-US");
                        CultureInfo cultureInfo = CultureInfo.CurrentCulture;
                        String x1 = "";
                        List<string> datepatterns = new List<string>();
                        datepatterns = cultureInfo.DateTimeFormat.GetAllDateTimePatterns().ToList();
                        foreach (string item in datepatterns)
                        {
                            x1 += item + Environment.NewLine;
                        }
                        DateTime dtMode;
                        String[] format1 = { "dd/MM/yyyy HH:mm:ss" };
                        // The expiry text is tried in four rounds: the exact "dd/MM/yyyy HH:mm:ss"
                        // form with invariant culture; the same form with en-US culture, assuming
                        // local time; every date-time pattern of the current culture; and finally
                        // those patterns plus two extra ones. If every round fails, dtMode stays
                        // DateTime.MinValue, because TryParseExact sets its out argument to the
                        // default on failure, so the file then counts as long past its date.
                        if (!DateTime.TryParseExact(licenselines[11], format1, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtMode))
                        {
                            if (!DateTime.TryParseExact(licenselines[11], format1, UScultureInfo, DateTimeStyles.AssumeLocal, out dtMode))
                            {
                                bool test = DateTime.TryParseExact(licenselines[11], datepatterns.ToArray(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dtMode);

                                if (!test)
                                {
                                    if (!datepatterns.Contains("dd/MM/yyyy HH:mm:ss"))
                                        datepatterns.Add("dd/MM/yyyy HH:mm:ss");
                                    if (!datepatterns.Contains("yyyy-MM-dd H:mm tt"))
                                        datepatterns.Add("yyyy-MM-dd H:mm tt");
                                    strCustomData = strCustomData + licenselines[11] + Environment.NewLine;
                                    test = DateTime.TryParseExact(licenselines[11], datepatterns.ToArray(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dtMode);
                                }
                            }
                        }

                        // The parsed value is moved to 23:59:59 of its own day, so a licence
                        // ending on day D compares as past its date only after D has fully passed.
                        dtMode = dtMode.Date;
                        dtMode = dtMode.AddHours(23);
                        dtMode = dtMode.AddMinutes(59);
                        dtMode = dtMode.AddSeconds(59);
                        // Only perpetual-mode files contribute support expiry dates, and
                        // duplicates are skipped. The list therefore holds distinct end-of-day
                        // values, which are used later as a perpetual licence's support end.
                        if (strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase) && !m_dtListSupportExpiries.Contains(dtMode))
                        {
                            m_dtListSupportExpiries.Add(dtMode);
                        }

                        // Once a limited-mode file has been seen, each further limited file sets
                        // bIsLicenseExpired from its own date and can raise
                        // objMaxEffectiveEndDate. Perpetual files on this path change neither
                        // value.
                        if (bIsPerpetualLicenseFound)
                        {
                            if (!strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase))
                            {
                                if (dtMode < DateTime.Now)
                                {
                                    bIsLicenseExpired = true;
                                }
                                else
                                {
                                    bIsLicenseExpired = false;
                                }
                                if (dtMode > objMaxEffectiveEndDate)
                                {
                                    objMaxEffectiveEndDate = dtMode;
                                }
                            }
                        }
                        else
                        {
                            // Before any limited file has been seen, files are not treated as
                            // expired. objMaxEffectiveEndDate is still MinValue here, so any
                            // parsed date replaces objMaxModifiedDate, which ends up holding the
                            // date of the last such file read.
                            bIsLicenseExpired = false;
                            if (dtMode > objMaxEffectiveEndDate)
                            {
                                objMaxModifiedDate = dtMode;
                            }
                        }

                        // If the largest limited end date collected so far is still in the future,
                        // bIsLicenseExpired is cleared, so a later-ending limited licence keeps
                        // the current file from counting as expired.
                        if (!strLicenseType.Equals("perpetual", StringComparison.OrdinalIgnoreCase) && objMaxEffectiveEndDate > DateTime.Now)
                        {
                            bIsLicenseExpired = false;
                        }

                        // bIsTrial is never reset inside the loop. Once a trial-mode file past its
                        // date is met, no new feature is added for any later file, although
                        // features that already exist still gain counts.
                        if (strModeForTrial.Equals("trial", StringComparison.OrdinalIgnoreCase) && dtMode < DateTime.Today)
                        {
                            bIsTrial = true;
                        }

                        if (String.IsNullOrEmpty(strCompanyName))
                        {
                            strCompanyName = licenselines[10];
                        }



                        long count = 0;

                        #region FSA Count


                        // Files with the three specific suffixes each count as one licence when
                        // perpetual or not yet past their date. Any other component takes its
                        // count from line index 2. A limited file past its date counts zero. The
                        // specific suffixes are tested on the trimmed name ending.
                        if (objfi.Name.Trim().EndsWith("sqlsoftwarelic.info", StringComparison.OrdinalIgnoreCase))
                        {
                            if (strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase))
                            {
                                count++;
                                iSQLLicCount++;
                            }
                            else if (dtMode > DateTime.Now)
                            {
                                count++;
                                iSQLLicCount++;
                            }
                        }
                        else if (objfi.Name.Trim().EndsWith("fsasoftwarelic.info", StringComparison.OrdinalIgnoreCase))
                        {
                            if (strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase))
                            {
                                count++;
                                iFSALicCount++;
                            }
                            else if (dtMode > DateTime.Now)
                            {
                                count++;
                                iFSALicCount++;
                            }
                        }
                        else if (objfi.Name.Trim().EndsWith("sharepointsoftwarelic.info", StringComparison.OrdinalIgnoreCase))
                        {
                            if (strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase))
                            {
                                count++;
                                iSharepointLicCount++;
                            }
                            else if (dtMode > DateTime.Now)
                            {
                                count++;
                                iSharepointLicCount++;
                            }
                        }
                        else
                        {
                            if (strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase))
                            {
                                Int64.TryParse(licenselines[2], out count);
                            }
                            else if (dtMode > DateTime.Now)
                            {
                                Int64.TryParse(licenselines[2], out count);
                            }
                        }

                        // Names are normalised before lookup: one upper-case name is mapped to its
                        // mixed-case form and underscores are removed, so "A_B" and "AB" merge
                        // into a single feature.
                        if (strComponentType == "EXCHANGE") strComponentType = "Exchange";
                        strComponentType = strComponentType.Replace("_", "");
                        // A component already seen in an earlier file only gains this file's
                        // count. A new component is added only when no past-date trial has been
                        // met and the file is perpetual or not expired; otherwise it is dropped.
                        Feature objFeature = lstFeature.Find(delegate(Feature feat) { return feat.name == strComponentType; });
                        if (objFeature == null)
                        {
                            if (!bIsTrial)
                            {
                                if (strMode.Equals("perpetual", StringComparison.OrdinalIgnoreCase) || !bIsLicenseExpired)
                                {
                                    objFeature = new Feature(strComponentType, true, Features.GetDisplayName(strComponentType), count);
                                    lstFeature.Add(objFeature);
                                }
                            }
                        }
                        else
                        {
                            objFeature.EnabledCount += count;
                        }

                        #endregion

                        Directory.Delete(strTempFolderName, true);
                    }
                }

                // For perpetual licences the later of the two collected dates is kept; for limited
                // licences objMaxEffectiveEndDate alone is used.
                if ((strLicenseType.Equals("perpetual", StringComparison.OrdinalIgnoreCase)))
                {
                    if(objMaxEffectiveEndDate<objMaxModifiedDate)
                        objMaxEffectiveEndDate = objMaxModifiedDate;
                }

                // When no feature survived, nothing is written, and this object's type, dates and
                // features keep their previous values.
                if (lstFeature.Count > 0)
                {
                    var lic = new LASTrialLicense();

                    // A perpetual licence is given DateTime.MaxValue as its end date, and its
                    // support end is the latest perpetual expiry after a descending sort. On this
                    // path every file was perpetual and each added its date, so the list has at
                    // least one entry for First.
                    if ((strLicenseType.Equals("perpetual", StringComparison.OrdinalIgnoreCase)))
                    {
                        lic.EffectiveEndDate = DateTime.MaxValue;
                        m_dtListSupportExpiries.Sort((x, y) => y.CompareTo(x));
                        objMaxEffectiveEndDate = m_dtListSupportExpiries.First();
                    }
                    else
                    {
                        lic.EffectiveEndDate = objMaxEffectiveEndDate;
                    }

                    // The support date is formatted with the current culture's default DateTime
                    // format. RefreshComponents later keeps only the part before the first space
                    // and parses it as M/d/yyyy.
                    string strSupportExpire = objMaxEffectiveEndDate.ToString();

                    lic.LicenseCustomData = GetCustomData(strSupportExpire, strLicenseType, lstFeature);
                    lic.Customer.CompanyName = strCompanyName;
                    // The converted data is handed to CreateNewVersionLicense. The constructor
                    // then reruns NewLicensingImplemented, so a copy written by this step can
                    // become the most accessible location.
                    lic.CreateNewVersionLicense();

                    // Limited maps to "Subscription". LicenseEffectiveEndDate is set only for
                    // subscriptions and keeps its previous value otherwise, while SupportEndDate
                    // takes the chosen date in both cases.
                    LicenseType = strLicenseType.Equals("perpetual", StringComparison.OrdinalIgnoreCase) ? "Perpetual" : "Subscription";
                    LicenseEffectiveStartDate = DateTime.Today;
                    if(LicenseType.Equals("Subscription"))
                    LicenseEffectiveEndDate = objMaxEffectiveEndDate;
                    SupportEndDate = objMaxEffectiveEndDate;

                    // Converted features are merged into any existing table by name, with counts
                    // added together. Every LASFeature value still missing is then added disabled
                    // with count 0, so lookups by any enum name find an entry.
                    if (m_features == null)
                        m_features = new Features();
                    foreach (Feature objF in lstFeature)
                    {
                        if (m_features.ListFeatures.ContainsKey(objF.name))
                        {
                            m_features.ListFeatures[objF.name].EnabledCount += objF.EnabledCount;
                        }
                        else
                        {
                            m_features.AddFeature(objF);
                        }
                    }

                    foreach (object enumVal in Enum.GetValues(typeof(LASFeature)))
                    {
                        if (!m_features.ListFeatures.ContainsKey(enumVal.ToString()))
                        {
                            m_features.AddFeature(new Feature(enumVal.ToString(), false, Features.GetDisplayName((LASFeature)enumVal), 0));
                        }
                    }
                }

                #endregion
            }
            catch (Exception objException)
            {
                Common.WriteLicErrorLog("Function Name : GetAllOldLicenseInfo() -> Error -> " + objException.Message);
                String str = objException.Message;
            }
        }

        /// <summary>
        /// Builds the XML custom-data string for a converted licence. LicenseLimitation holds the
        /// licence type and SupportExpiry the date text; LicenseExpiry gets the same date only for
        /// non-perpetual types. One Component is added per feature, with its underscore-free name
        /// and its enabled count. The object is serialised with XmlSerializer into a StringWriter.
        /// On any failure the error is logged and an empty string is returned. RefreshComponents
        /// reads elements named LicenseLimitation, LicenseExpiry, SupportExpiry and Component from
        /// custom data.
        /// </summary>
        private string GetCustomData(string expiryDate, string licenseType, List<Feature> featureList)
        {
            String strRetVal = String.Empty;

            try
            {
                LicenseCustomField objLicCustomField = new LicenseCustomField();
                objLicCustomField.SupportExpiry = expiryDate;
                objLicCustomField.LicenseLimitation = licenseType;

                if (!licenseType.Equals("perpetual", StringComparison.OrdinalIgnoreCase))
                {
                    objLicCustomField.LicenseExpiry = expiryDate;
                }
                else
                {
                    objLicCustomField.SupportExpiry = expiryDate;
                }

                foreach (Feature objFeatures in featureList)
                {
                    objLicCustomField.ComponentList.Add(new Component() { ComponentName = objFeatures.name.Replace("_", ""), LicenseCount = objFeatures.EnabledCount });
                }

                XmlSerializer serializer = new XmlSerializer(objLicCustomField.GetType());

                using (StringWriter textWriter = new StringWriter())
                {
                    serializer.Serialize(textWriter, objLicCustomField);
                    strRetVal = textWriter.ToString();
                }

                System.GC.Collect();
            }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : GetCustomData() -> Error -> " + objException.Message); }

            return strRetVal;
        }

        /// <summary>
        /// Writes the same licence text to every location in
        /// LicenseEssentials.LicenseCopyLocations. It returns true only when every WriteAlias call
        /// succeeded, and a failed location does not stop the others from being written. An
        /// exception aborts the loop, is logged, sets LastError to code 9201 and returns false.
        /// Activation and refresh all save through here, so every location receives the same text.
        /// </summary>
        internal Boolean SaveLicenseFile(string licenseContent)
        {
            Boolean blnRetVal = false;
            try
            {
                int i_temp_counter = 0;
                foreach (LicenseAlias objLicAlias in LicenseEssentials.LicenseCopyLocations)
                {
                    if (!objLicAlias.WriteAlias(licenseContent))
                    {
                        i_temp_counter++;
                    }
                }

                blnRetVal = (i_temp_counter == 0);
            }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : SaveLicenseFile() -> Error -> " + objException.Message); LastError = new LicenseError(9201, objException); }
            return blnRetVal;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The caller must pass an identity that LicenseEssentials.Caller accepts; otherwise the
        /// constructor throws InvalidOperationException before doing any licence work. The base
        /// class receives the encryption key, product ID, version and system-identifier algorithms
        /// from LicenseEssentials. Every later failure is caught and logged, so a constructed
        /// object may still have no features or an unset licence type.
        /// </summary>
        public LASLicense(string callerId, string callerSalt)
            : base(LicenseEssentials.EncryptionKey, true, true, LicenseEssentials.ProductID, LicenseEssentials.ProductVersion, LicenseEssentials.SystemIdentifierAlgos)
        {
            if (!LicenseEssentials.Caller(callerId, callerSalt))
            {
                throw new InvalidOperationException();
            }

            try
            {
                m_nDaysLeftInEvaluation = -1;
                Attempt = 0;
                // Must run first, because it sets m_LicAliasMostAccssbleLicLoc, which
                // IsEvaluation, the full-licence load and CheckLicenseIntegrity all read.
                Boolean bNewLicensingImplemented = NewLicensingImplemented();
                Boolean bOriginalEvaluationExpired = false;
                m_salt = callerSalt;

                if (!bNewLicensingImplemented)
                {
                    string strMutexName = "F1185575-E1BE-4680-8E7F-CE8CCF1173B8";
                    m_mutSingleTryForLicense = new Mutex(false, "Global\\" + strMutexName);
                    Boolean bMutexAcquired = false;
                    try
                    {
                        // WaitOne with a zero timeout only tries the mutex once, so a second
                        // process starting at the same time skips the conversion instead of
                        // waiting. If the previous holder exited without releasing, WaitOne throws
                        // AbandonedMutexException; it is logged and bMutexAcquired stays false.
                        bMutexAcquired = m_mutSingleTryForLicense.WaitOne(0, false);
                    }
                    catch (Exception objException) { Common.WriteLicErrorLog("Function Name : LASLicense1() -> Error -> " + objException.Message); }

                    try
                    {
                        if (bMutexAcquired)
                        {
                            GetAllOldLicenseInfo(ref bOriginalEvaluationExpired);
                            // Rescans the copy locations, so a licence written by the conversion
                            // can become m_LicAliasMostAccssbleLicLoc; the field carries the
                            // result, not the return value. The mutex is released only on this
                            // acquired path, after the conversion has returned.
                            NewLicensingImplemented();
                            m_mutSingleTryForLicense.ReleaseMutex();
                        }
                    }
                    catch (Exception objException) { Common.WriteLicErrorLog("Function Name : LASLicense2() -> Error -> " + objException.Message); }
                }

                // Each Lazy is created with isThreadSafe set to true and the type's default
                // constructor. m_TrialLicense must exist before IsEvaluation runs just below.
                m_webServiceHelper = new Lazy<WebServiceHelper>(true);
                m_XmlActivationService = new Lazy<XmlActivationService>(true);
                m_xmlLicenseFileService = new Lazy<XmlLicenseFileService>(true);
                m_TrialLicense = new Lazy<LASTrialLicense>(true);

                Boolean bIsEvaluation = false;
                // IsEvaluation loads the chosen copy into m_TrialLicense and reports whether it is
                // a trial. Its result, together with bOriginalEvaluationExpired, selects one of
                // three set-ups: an expired evaluation, a running evaluation, or a full licence
                // that is loaded and validated here.
                if (IsEvaluation())
                {
                    bIsEvaluation = true;
                    WriteErrorLogs("Is Evaluation() reeturned True");
                    // An expired evaluation gets SetEvaluation(-7), trial dates of
                    // DateTime.MinValue and every LASFeature enabled with count 0.
                    if (bOriginalEvaluationExpired)
                    {
                        WriteErrorLogs("bOriginalEvaluationExpired = True");
                        m_features = new Features();
                        SetEvaluation(-7);
                        TrialEffectiveStartDate = DateTime.MinValue;
                        TrialEffectiveEndDate = DateTime.MinValue;
                        LicenseType = "Trial";
                        foreach (Object enumVal in Enum.GetValues(typeof(LASFeature)))
                        {
                            m_features.AddFeature(new Feature(enumVal.ToString(), true, Features.GetDisplayName((LASFeature)enumVal), 0));
                        }
                    }
                    else
                    {
                        WriteErrorLogs("bOriginalEvaluationExpired = FALSE");
                        m_features = new Features();
                        // A value still below zero, such as the constructor's −1 left when the
                        // counter was only just created, is replaced by six. SetEvaluation is
                        // called twice; the second call creates an evaluation only if
                        // IsOldLicenseAvailable still finds no copy, and both calls reload the
                        // most current alias into m_TrialLicense. Every feature is then enabled
                        // with count −1.
                        if (m_nDaysLeftInEvaluation < 0)
                        {
                            m_nDaysLeftInEvaluation = 6;
                        }
                        SetEvaluation(m_nDaysLeftInEvaluation);
                        SetEvaluation(m_nDaysLeftInEvaluation);
                        TrialEffectiveStartDate = m_TrialLicense.Value.EffectiveStartDate;
                        TrialEffectiveEndDate = m_TrialLicense.Value.EffectiveEndDate;
                        LicenseType = "Trial";
                        foreach (Object enumVal in Enum.GetValues(typeof(LASFeature)))
                        {
                            m_features.AddFeature(new Feature(enumVal.ToString(), true, Features.GetDisplayName((LASFeature)enumVal), -1));
                        }
                    }
                }
                else
                {
                    WriteErrorLogs("Is Evaluation() reeturned False");
                    // Loads the most accessible copy into this object. The stored text is first
                    // passed through Common.DecryptString, and the raw text is loaded when
                    // decryption yields an empty string. When no location was found, nothing is
                    // loaded, and ValidateLicense then records in LastError why the licence is
                    // unusable.
                    if (m_LicAliasMostAccssbleLicLoc != null)
                    {
                        WriteErrorLogs("Most Accesible License Location is: " + m_LicAliasMostAccssbleLicLoc.Location);
                        if (m_LicAliasMostAccssbleLicLoc is LASLicenseFSAlias)
                        {
                            String strFileContent = File.ReadAllText(m_LicAliasMostAccssbleLicLoc.Location);
                            String strDecryptedContent = Common.DecryptString(strFileContent);
                            if (String.IsNullOrEmpty(strDecryptedContent))
                            {
                                Load(strFileContent);
                            }
                            else
                            {
                                Load(strDecryptedContent);
                            }
                        }
                        else
                        {
                            string key = string.Empty;
                            if (m_LicAliasMostAccssbleLicLoc.Location.StartsWith(".cilpel"))
                            {
                                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                                {
                                    key = objRegKey.GetValue(LASLicCopy.ReserveLicenseRegValue).ToString();
                                }
                            }
                            else
                            {
                                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                                {
                                    key = objRegKey.GetValue(LASLicCopy.DefaultLicenseRegValue).ToString();
                                }
                            }

                            String strDecryptedContent = Common.DecryptString(key);
                            if (String.IsNullOrEmpty(strDecryptedContent))
                            {
                                Load(key);
                            }
                            else
                            {
                                Load(strDecryptedContent);
                            }
                        }
                    }
                    ValidateLicense();
                }

                // Runs on every path, after a copy has been chosen, so any location that lost its
                // file or registry value is refilled from that copy.
                CheckLicenseIntegrity();

                // For evaluations, the activity log is copied to a backup. File.Copy with
                // overwrite false throws when the backup already exists, and that IOException is
                // only logged, so the first backup made is the one kept.
                if (bIsEvaluation && Directory.Exists("C:\\DllErrorLogs"))
                {
                    try
                    {
                        if (File.Exists(@"C:\DllErrorLogs\DllActivityLogs.txt"))
                        {
                            File.Copy(@"C:\DllErrorLogs\DllActivityLogs.txt", @"C:\DllErrorLogs\DllActivityLogs_RolledbackCopy.txt", false);
                        }
                    }
                    catch (System.IO.IOException iox)
                    {
                        WriteErrorLogs("Is Evaluation() function, IO Exception in copying License File, Exception: " + iox.ToString());
                    }
                    catch (Exception ex)
                    {
                        WriteErrorLogs("Is Evaluation() function, Exception in copying License File, Exception: " + ex.ToString());
                    }
                }
            }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : LASLicense3() -> Error -> " + objException.Message); }
        }

        private Lazy<XmlActivationService> m_XmlActivationService { get; set; }

        private Lazy<XmlLicenseFileService> m_xmlLicenseFileService { get; set; }

        /// <summary>
        /// Reports whether a licence refresh should be tried. It is true whenever
        /// RefreshLicenseAlwaysRequired is set. Otherwise the attempt frequency must be positive,
        /// and the days since SignatureDate (measured in UTC) must exceed either it or a positive
        /// require frequency. With an attempt frequency of 7 and a require frequency of 30, a
        /// signature 10 days old gives true. With an attempt frequency of 0, only
        /// RefreshLicenseAlwaysRequired can make it true.
        /// </summary>
        private bool IsRefreshLicenseAttemptDue
        {
            get
            {
                TimeSpan ts = DateTime.UtcNow.Subtract(SignatureDate);
                if (LicenseEssentials.RefreshLicenseAlwaysRequired ||
                        (LicenseEssentials.RefreshLicenseAttemptFrequency > 0 && (ts.TotalDays > LicenseEssentials.RefreshLicenseAttemptFrequency
                                || (LicenseEssentials.RefreshLicenseRequireFrequency > 0 && ts.TotalDays > LicenseEssentials.RefreshLicenseRequireFrequency))))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Reports whether a refresh is mandatory. It is true whenever RefreshLicenseAlwaysRequired
        /// is set; otherwise the require frequency must be positive and the signature older than
        /// that many days. With a require frequency of 30, a signature 10 days old gives false and
        /// one 31 days old gives true. A frequency of zero or less turns the age test off.
        /// </summary>
        private bool IsRefreshLicenseRequired
        {
            get
            {
                TimeSpan ts = DateTime.UtcNow.Subtract(SignatureDate);
                if (LicenseEssentials.RefreshLicenseAlwaysRequired || (LicenseEssentials.RefreshLicenseRequireFrequency > 0 && ts.TotalDays > LicenseEssentials.RefreshLicenseRequireFrequency))
                    return true;

                return false;
            }
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Feature table keyed by feature name. It is replaced wholesale by the trial branches and
        /// RefreshComponents, merged into by GetAllOldLicenseInfo, and read by FeatureEnabled and
        /// GetFeatureWiseLicenseInfo.
        /// </summary>
        private Features m_features { get; set; }

        #endregion

        #region Public Variables

        /// <summary>
        /// Scans the table for a key equal to featureName, ignoring case, and returns that
        /// feature's Enabled flag. An unknown name gives false. A null table, or a null name
        /// against a non-empty table, also gives false, because the resulting exception is logged
        /// and swallowed.
        /// </summary>
        public Boolean FeatureEnabled(string featureName)
        {
            Boolean blnRetVal = false;
            try
            {
                foreach (KeyValuePair<String, Feature> kvp in m_features.ListFeatures)
                {
                    if (featureName.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        blnRetVal = kvp.Value.Enabled;
                        break;
                    }
                }
            }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : FeatureEnabled() -> Error -> " + objException.Message); }
            return blnRetVal;
        }

        /// <summary>
        /// Compares the base licence's EffectiveEndDate with today's midnight. An end at 00:00
        /// today gives 0 days and is not expired, while any moment yesterday gives a negative value
        /// and is expired.
        /// </summary>
        public Boolean IsExpired()
        {
            Boolean blnRetVal = false;
            try
            { blnRetVal = EffectiveEndDate.Subtract(DateTime.Today).TotalDays < 0; }
            catch (Exception objException) { Common.WriteLicErrorLog("Function Name : IsExpired() -> Error -> " + objException.Message); }
            return blnRetVal;
        }

        /// <summary>
        /// Second licence object into which IsEvaluation, SetEvaluation and
        /// LoadAlternateAccessibeLocations load copies. Its trial flag, dates, licence ID and
        /// aliases drive the evaluation logic, kept separate from the state of this object's own
        /// base class.
        /// </summary>
        internal Lazy<LASTrialLicense> m_TrialLicense { get; set; }

        /// <summary>
        /// Set at the end of each IsEvaluation call from m_TrialLicense.Value.IsEvaluation.
        /// </summary>
        public Boolean IsTrialLicense { get; private set; }

        /// <summary>
        /// Set to today by the legacy conversion and by nothing else in this class.
        /// </summary>
        public DateTime LicenseEffectiveStartDate { get; private set; }

        /// <summary>
        /// Support end taken from the conversion or from the SupportExpiry element in
        /// RefreshComponents; text that does not parse leaves DateTime.MinValue.
        /// </summary>
        public DateTime SupportEndDate { get; private set; }

        /// <summary>
        /// DateTime.MaxValue for perpetual licences, the parsed LicenseExpiry for others, and
        /// DateTime.MinValue when that parse fails.
        /// </summary>
        public DateTime LicenseEffectiveEndDate { get; private set; }

        /// <summary>
        /// Copied from m_TrialLicense in the running-evaluation branches; DateTime.MinValue when
        /// the evaluation has expired.
        /// </summary>
        public DateTime TrialEffectiveStartDate { get; private set; }

        /// <summary>
        /// Paired with TrialEffectiveStartDate and set in the same branches.
        /// </summary>
        public DateTime TrialEffectiveEndDate { get; private set; }

        /// <summary>
        /// Holds "Trial", "Perpetual" or "Subscription" as assigned in this class.
        /// RefreshComponents sets it from LicenseLimitation before using it to type the DDC-family
        /// features.
        /// </summary>
        public String LicenseType { get; set; }

        /// <summary>
        /// Reading this creates m_TrialLicense's value if it does not exist yet, and returns that
        /// object's company name, not the base licence's.
        /// </summary>
        public String CustomerCompanyName { get { return m_TrialLicense.Value.Customer.CompanyName; } }

        #endregion

        #region Private Variables

        /// <summary>
        /// The copy location chosen as readable. NewLicensingImplemented sets it, and
        /// LoadAlternateAccessibeLocations replaces it when a different copy loads. Null means no
        /// copy was found: the constructor then runs the legacy conversion, and IsEvaluation loads
        /// nothing.
        /// </summary>
        private LicenseAlias m_LicAliasMostAccssbleLicLoc { get; set; }

        /// <summary>
        /// Looks for an existing new-format licence copy by walking
        /// LicenseEssentials.LicenseCopyLocations in order. The first file alias whose file exists,
        /// or registry alias whose value is present, is stored in m_LicAliasMostAccssbleLicLoc. The
        /// walk is tried up to three times, and an exception in one pass is logged and leads to the
        /// next. Each location visited costs one second of sleep on top of half a second at the
        /// start and half a second per pass, so a hit on the second of two locations in the first
        /// pass takes about three seconds.
        /// </summary>
        private Boolean NewLicensingImplemented()
        {
            Common.WriteLicErrorLog("Function Name : NewLicensingImplemented() ");
            WriteErrorLogs("IN start of NewLicensingImplemented Function() ");
            Thread.Sleep(500);
            Boolean blnRetVal = false;
            //ensure at least three attempts made
            for (Int32 iAttempt = 0; iAttempt < 3; iAttempt++)
            {
                try
                {
                    WriteErrorLogs("IN start of NewLicensingImplemented Function() , in Try Block");
                    Thread.Sleep(500);

                    if (LicenseEssentials.LicenseCopyLocations.Count == 0)
                    {
                        Thread.Sleep(500);
                        WriteErrorLogs("IN start of NewLicensingImplemented Function() , in Try Block , Got Count Null of License Copy Locations List");
                    }

                    foreach (LicenseAlias objLicAlias in LicenseEssentials.LicenseCopyLocations)
                    {
                        WriteErrorLogs("IN start of NewLicensingImplemented Function() , Iterating over each License Location.");
                        Thread.Sleep(500);
                        if (objLicAlias is LASLicenseFSAlias)
                        {
                            WriteErrorLogs("IN start of NewLicensingImplemented Function() , Iterating over each License Location , found a file system License Alias , Location: " + objLicAlias.Location.ToString());
                            Thread.Sleep(500);
                            LASLicenseFSAlias objFSLicAlias = objLicAlias as LASLicenseFSAlias;
                            if (File.Exists(objFSLicAlias.Location))
                            {
                                m_LicAliasMostAccssbleLicLoc = objFSLicAlias;
                                blnRetVal = true;
                                Common.WriteLicErrorLog("NewLicensingImplemented Function() : find New Licensing Traces in File System Location: " + objFSLicAlias.Location.ToString());
                                break;
                            }
                            else
                            {
                                WriteErrorLogs("NewLicensingImplemented Function() : Unable to find New Licensing Traces in File System Location: " + objFSLicAlias.Location.ToString());
                                Common.WriteLicErrorLog("NewLicensingImplemented Function() : Unable to find New Licensing Traces in File System Location: " + objFSLicAlias.Location.ToString());
                                // For a missing file, the parent folder is created, so later
                                // writes to that path can succeed. The folder is the location up
                                // to its last backslash; a location without a backslash makes
                                // LastIndexOf return −1 and Substring throw, which ends that pass.
                                String strDirectory = objFSLicAlias.Location.Substring(0, objFSLicAlias.Location.LastIndexOf('\\'));
                                if (!Directory.Exists(strDirectory))
                                {
                                    Directory.CreateDirectory(strDirectory);
                                }
                            }
                        }
                        else if (objLicAlias is LASLicenseWinRegAlias)
                        {
                            WriteErrorLogs("IN start of NewLicensingImplemented Function() , Iterating over each License Location , found a Registry License Alias , Location: " + objLicAlias.Location.ToString());
                            Thread.Sleep(500);
                            LASLicenseWinRegAlias objRegLicAlias = objLicAlias as LASLicenseWinRegAlias;
                            if (objRegLicAlias.Location.StartsWith(".cilpel"))
                            {
                                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(objRegLicAlias.Location))
                                {
                                    if (objRegKey == null)
                                    {
                                        Common.WriteLicErrorLog("Function Name : NewLicensingImplemented() -> Error -> Check in Registry .cilpel -> objRegKey is null");
                                    }
                                    if (objRegKey.GetValueNames().Contains(LASLicCopy.ReserveLicenseRegValue))
                                    {
                                        Common.WriteLicErrorLog("Function Name : NewLicensingImplemented() -> objRegKey.GetValueNames ReserveLicenseRegValue");
                                        m_LicAliasMostAccssbleLicLoc = objRegLicAlias;
                                        blnRetVal = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // For registry aliases outside ".cilpel", this checks the fixed
                                // DefaultLicenseReg key for a value named "LicenseInfo", not the
                                // alias's own location, and then records the alias itself as the
                                // hit.
                                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LASLicCopy.DefaultLicenseReg))
                                {
                                    if (objRegKey == null)
                                    {
                                        Common.WriteLicErrorLog("Function Name : NewLicensingImplemented() LASLicCopy.DefaultLicenseReg -> " + LASLicCopy.DefaultLicenseReg);
                                        Common.WriteLicErrorLog("Function Name : NewLicensingImplemented() -> Error -> Check in Registry LicenseInfo -> objRegKey is null");
                                    }
                                    if (objRegKey.GetValueNames().Contains("LicenseInfo"))
                                    {
                                        Common.WriteLicErrorLog("Function Name : NewLicensingImplemented() -> objRegKey.GetValueNames LicenseInfo");
                                        m_LicAliasMostAccssbleLicLoc = objRegLicAlias;
                                        blnRetVal = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    WriteErrorLogs("IN start of NewLicensingImplemented Function() , After Iteration over each License Location.");

                    if (blnRetVal)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    Common.WriteLicErrorLog("Function Name : NewLicensingImplemented() -> Error -> " + ex.Message);
                    WriteErrorLogs("NewLicensingImplemented Function() Exception Encountered: " + ex.ToString());
                }
            }

            if (!blnRetVal)
            {
                WriteErrorLogs("NewLicensingImplemented Function() : Unable to find New Licensing Traces in any of the preferred locations. So, returning false.");
            }

            return blnRetVal;
        }

        /// <summary>
        /// Returns 0 without reading any argument or assigning any ref parameter.
        /// </summary>
        private int GetOldLicenseInformation(String strpath, ref string strDnsName, ref string strnEnabledUserCount, ref string strHardDriveSerialNumber, ref string strHardDriveModelNumber, ref string strNumberOfLic,
                ref string strUniqueId, String m_strDnsName, ref string strLicType, ref string strSupportOrNormal, ref string strCompany, ref string strExpiry)
        {
            int retValue = 0;
            return retValue;
        }

        /// <summary>
        /// Tries every copy location other than the current m_LicAliasMostAccssbleLicLoc, in list
        /// order, loading each into m_TrialLicense: files through LoadFile and registry values
        /// through Load. The first one that loads becomes the new most accessible location and ends
        /// the search. Locations are compared by their Location text. Each failure is logged with
        /// its error text, and the method returns false when none loaded. It reads the current
        /// location's Location for every alias, so it expects that field to be set.
        /// </summary>
        private Boolean LoadAlternateAccessibeLocations()
        {
            Boolean blnRetVal = false;
            try
            {
                WriteErrorLogs("IN start of LoadAlternateAccessibeLocations Function() , in Try Block");

                if (LicenseEssentials.LicenseCopyLocations.Count == 0)
                {
                    WriteErrorLogs("IN start of LoadAlternateAccessibeLocations Function() , in Try Block , Got Count 0, for License Copy Locations List");
                }

                foreach (LicenseAlias objLicAlias in LicenseEssentials.LicenseCopyLocations)
                {
                    WriteErrorLogs("IN start of LoadAlternateAccessibeLocations Function() , Iterating over each License Location.");
                    if (objLicAlias is LASLicenseFSAlias)
                    {
                        WriteErrorLogs("IN start of LoadAlternateAccessibeLocations Function() , Iterating over each License Location , found a file system License Alias , Location: " + objLicAlias.Location.ToString());
                        LASLicenseFSAlias objFSLicAlias = objLicAlias as LASLicenseFSAlias;
                        if (m_LicAliasMostAccssbleLicLoc.Location != objFSLicAlias.Location)
                        {
                            if (File.Exists(objFSLicAlias.Location))
                            {
                                blnRetVal = m_TrialLicense.Value.LoadFile(objFSLicAlias.Location);
                                if (blnRetVal)
                                {
                                    m_LicAliasMostAccssbleLicLoc = objFSLicAlias;
                                    break;
                                }
                                else
                                {
                                    String strError = GetLastError();
                                    WriteErrorLogs("Is LoadAlternateAccessibeLocations() function, failed to load license info file, on: " + DateTime.UtcNow.ToString() + ". location as : " + objFSLicAlias.Location + ". Error: " + strError);
                                }
                            }
                            else
                            {
                                WriteErrorLogs("LoadAlternateAccessibeLocations Function() : Unable to find New Licensing Traces in File System Location: " + objFSLicAlias.Location.ToString());
                            }
                        }
                    }
                    else if (objLicAlias is LASLicenseWinRegAlias)
                    {
                        WriteErrorLogs("IN start of LoadAlternateAccessibeLocations Function() , Iterating over each License Location , found a Registry License Alias , Location: " + objLicAlias.Location.ToString());
                        LASLicenseWinRegAlias objRegLicAlias = objLicAlias as LASLicenseWinRegAlias;
                        if (m_LicAliasMostAccssbleLicLoc.Location != objRegLicAlias.Location)
                        {
                            string key = string.Empty;
                            if (objRegLicAlias.Location.StartsWith(".cilpel"))
                            {
                                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(objRegLicAlias.Location))
                                {
                                    key = objRegKey.GetValue(LASLicCopy.ReserveLicenseRegValue).ToString();
                                }
                            }
                            else
                            {
                                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(objRegLicAlias.Location))
                                {
                                    key = objRegKey.GetValue(LASLicCopy.DefaultLicenseRegValue).ToString();
                                }
                            }
                            // An empty registry value is skipped without attempting a load.
                            if (key != string.Empty)
                            {
                                blnRetVal = m_TrialLicense.Value.Load(key);
                                if (blnRetVal)
                                {
                                    m_LicAliasMostAccssbleLicLoc = objRegLicAlias;
                                    break;
                                }
                                else
                                {
                                    String strError = GetLastError();
                                    WriteErrorLogs("Is LoadAlternateAccessibeLocations() function, failed to load license info registry, on: " + DateTime.UtcNow.ToString() + ". location as : " + objRegLicAlias.Location + ". Error: " + strError);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLicErrorLog("Function Name : LoadAlternateAccessibeLocations() -> Error -> " + ex.Message);
                WriteErrorLogs("LoadAlternateAccessibeLocations Function() Exception Encountered: " + ex.ToString());
            }

            if (!blnRetVal)
            {
                WriteErrorLogs("LoadAlternateAccessibeLocations Function() : Unable to load License Info from any of the License Location. So, returning false.");
            }

            return blnRetVal;
        }

        /// <summary>
        /// Decides whether the installation runs on an evaluation licence by loading the most
        /// accessible copy into m_TrialLicense and reading its IsEvaluation flag. A failed load is
        /// retried twice after 100 ms pauses, then once more after ActivateLicInCaseOfRollBack runs
        /// between two one-second pauses. If every attempt fails, the errors are logged and
        /// LoadAlternateAccessibeLocations is tried. When the result is true, the loaded aliases
        /// and dates are logged and, if the log folder exists, a marker file and a copy of the
        /// licence are saved there. IsTrialLicense is set from the result.
        /// </summary>
        private Boolean IsEvaluation()
        {
            WriteErrorLogs("Is Evaluation() function called.");

            Boolean blnRetVal = false;
            if (m_LicAliasMostAccssbleLicLoc != null)
            {
                WriteErrorLogs("Is Evaluation() function, Most accessible location found as: " + m_LicAliasMostAccssbleLicLoc.Location);

                if (m_LicAliasMostAccssbleLicLoc is LASLicenseFSAlias)
                {
                    WriteErrorLogs("Is Evaluation() function, Most Accessible location is a FSAlias, Location as: " + m_LicAliasMostAccssbleLicLoc.Location);

                    Boolean isSuccessfull = m_TrialLicense.Value.LoadFile(m_LicAliasMostAccssbleLicLoc.Location);
                    // In the worst case this ladder adds 2.2 seconds of pauses (100 + 100 + 1000 +
                    // 1000 ms), plus the time taken by any online activation attempt. A file copy
                    // that loads but reports licence ID 0 later goes through one reactivation and
                    // reload as well.
                    if (!isSuccessfull)
                    {
                        Thread.Sleep(100);
                        isSuccessfull = m_TrialLicense.Value.LoadFile(m_LicAliasMostAccssbleLicLoc.Location);

                        if (!isSuccessfull)
                        {
                            Thread.Sleep(100);
                            isSuccessfull = m_TrialLicense.Value.LoadFile(m_LicAliasMostAccssbleLicLoc.Location);
                        }

                        if (!isSuccessfull)
                        {
                            Thread.Sleep(1000);
                            ActivateLicInCaseOfRollBack();
                            Thread.Sleep(1000);
                            isSuccessfull = m_TrialLicense.Value.LoadFile(m_LicAliasMostAccssbleLicLoc.Location);
                        }

                        if (!isSuccessfull)
                        {
                            int err = m_TrialLicense.Value.LastError.ErrorNumber;
                            int errnum = m_TrialLicense.Value.LastError.ExtendedErrorNumber;
                            string errstr = m_TrialLicense.Value.LastError.ErrorString;

                            WriteErrorLogs("Is Evaluation() function, failed to load license info file, location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". ErrorNo: " + err.ToString() + " , ExtendedErrorNumber: " + errnum.ToString() + " , ErrorString: " + errstr);
                            WriteRolledBackErrorLogs("Is Evaluation() function, failed to load license info file, on: " + DateTime.UtcNow.ToString() + ". location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". ErrorNo: " + err.ToString() + " , ExtendedErrorNumber: " + errnum.ToString() + " , ErrorString: " + errstr);

                            String strError = GetLastError();
                            WriteErrorLogs("Is Evaluation() function, failed to load license info file, location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". Error: " + strError);
                            WriteRolledBackErrorLogs("Is Evaluation() function, failed to load license info file, on: " + DateTime.UtcNow.ToString() + ". location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". Error: " + strError);
                            LoadAlternateAccessibeLocations();
                        }
                    }

                    if (isSuccessfull)
                    {
                        if (m_TrialLicense.Value.LicenseID == 0)
                        {
                            Thread.Sleep(1000);
                            ActivateLicInCaseOfRollBack();
                            Thread.Sleep(1000);
                            isSuccessfull = m_TrialLicense.Value.LoadFile(m_LicAliasMostAccssbleLicLoc.Location);
                        }
                        Common.WriteLicErrorLog("IsEvaluation License ID : " + m_TrialLicense.Value.LicenseID);
                    }
                }
                else
                {
                    WriteErrorLogs("Is Evaluation() function, Most Accessible location is a registry Alias, Location as: " + m_LicAliasMostAccssbleLicLoc.Location);

                    string key = string.Empty;
                    if (m_LicAliasMostAccssbleLicLoc.Location.StartsWith(".cilpel"))
                    {
                        WriteErrorLogs("Is Evaluation() function, Most Accessible location is a registry Alias starting with .cilpel, location as : " + m_LicAliasMostAccssbleLicLoc.Location);
                        using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                        {
                            key = objRegKey.GetValue(LASLicCopy.ReserveLicenseRegValue).ToString();

                            WriteErrorLogs("Is Evaluation() function, Most Accessible location is a registry Alias starting with .cilpel, location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". and LicValues as : " + key);
                        }
                    }
                    else
                    {
                        WriteErrorLogs("Is Evaluation() function, Most Accessible location is a registry Alias not starting with .cilpel, location as : " + m_LicAliasMostAccssbleLicLoc.Location);
                        using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                        {
                            key = objRegKey.GetValue(LASLicCopy.DefaultLicenseRegValue).ToString();

                            WriteErrorLogs("Is Evaluation() function, Most Accessible location is a registry Alias not starting with .cilpel, location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". and LicValues as : " + key);
                        }
                    }

                    // The registry path uses the same retry ladder, calling Load on the stored
                    // text, but has no licence-ID check after a successful load.
                    Boolean isSuccessfull = m_TrialLicense.Value.Load(key);
                    if (!isSuccessfull)
                    {
                        Thread.Sleep(100);
                        isSuccessfull = m_TrialLicense.Value.Load(key);

                        if (!isSuccessfull)
                        {
                            Thread.Sleep(100);
                            isSuccessfull = m_TrialLicense.Value.Load(key);
                        }

                        if (!isSuccessfull)
                        {
                            Thread.Sleep(1000);
                            ActivateLicInCaseOfRollBack();
                            Thread.Sleep(1000);
                            isSuccessfull = m_TrialLicense.Value.Load(key);
                        }

                        if (!isSuccessfull)
                        {
                            int err = m_TrialLicense.Value.LastError.ErrorNumber;
                            int errnum = m_TrialLicense.Value.LastError.ExtendedErrorNumber;
                            string errstr = m_TrialLicense.Value.LastError.ErrorString;

                            WriteErrorLogs("Is Evaluation() function, failed to load license info file, location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". ErrorNo: " + err.ToString() + " , ExtendedErrorNumber: " + errnum.ToString() + " , ErrorString: " + errstr);
                            WriteRolledBackErrorLogs("Is Evaluation() function, failed to load license info file, on: " + DateTime.UtcNow.ToString() + ", location as : " + m_LicAliasMostAccssbleLicLoc.Location + ". ErrorNo: " + err.ToString() + " , ExtendedErrorNumber: " + errnum.ToString() + " , ErrorString: " + errstr);

                            String strError = GetLastError();
                            WriteErrorLogs("Is Evaluation() function, failed to load license info from registry, LicValue = " + Common.DecryptString(key) + ". Error: " + strError);
                            WriteRolledBackErrorLogs("Is Evaluation() function, failed to load license info from registry, on: " + DateTime.UtcNow.ToString() + ", LicValue = " + Common.DecryptString(key) + ". Error: " + strError);
                            LoadAlternateAccessibeLocations();
                        }
                    }
                }
            }
            else
            {
                Common.WriteLicErrorLog("Function Name : IsEvaluation() -> Error -> Is Evaluation() function, Most accessible location found as null.");
                WriteErrorLogs("Is Evaluation() function, Most accessible location found as null.");
                WriteRolledBackErrorLogs("Is Evaluation() function, Most accessible location found as null. on: " + DateTime.UtcNow.ToString());
            }

            // When no copy was found, reading Value creates the lazy object in its default state
            // here, and its IsEvaluation flag gives the answer.
            if (m_TrialLicense != null)
            {
                blnRetVal = m_TrialLicense.Value.IsEvaluation;
            }

            if (blnRetVal)
            {
                WriteRolledBackErrorLogs("Is Evaluation() function, License evaluated to be as Trial. on: " + DateTime.UtcNow.ToString());
                String strAliasesInfo = "";
                String strAliasesData = "<AliasesContent>" + "\r\n";
                foreach (LicenseAlias objLA in m_TrialLicense.Value.Aliases)
                {
                    String strAlaseseHeader = "<AliasContent>";
                    strAlaseseHeader += objLA.Contents;
                    strAlaseseHeader += "</AliasContent>" + "\r\n";
                    strAliasesData += strAlaseseHeader;
                }
                strAliasesData += "</AliasesContent>";

                strAliasesInfo += strAliasesData + "\r\n";
                String strLicStartDate = "<EffectiveStartDate>" + m_TrialLicense.Value.EffectiveStartDate + "</EffectiveStartDate>";
                strAliasesInfo += strLicStartDate + "\r\n";
                String strLicEndDate = "<EffectiveEndDate>" + m_TrialLicense.Value.EffectiveEndDate + "</EffectiveEndDate>";
                strAliasesInfo += strLicEndDate + "\r\n";
                String strLicId = "<LicID>" + m_TrialLicense.Value.LicenseID + "</LicID>";
                strAliasesInfo += strLicId + "\r\n";

                WriteErrorLogs("Is Evaluation() function, bISEvaluation evaluated with License Object value as: " + strAliasesInfo);
                WriteRolledBackErrorLogs("Is Evaluation() function, DateTime: " + DateTime.UtcNow.ToString() + ", bISEvaluation evaluated with License Object value as: " + strAliasesInfo);
                // Writing "TRUE" to RolledBack.txt stops WriteRolledBackErrorLogs from adding
                // further entries, because that method writes only while the marker file is
                // absent.
                if (Directory.Exists("C:\\DllErrorLogs"))
                {
                    System.IO.File.WriteAllText(@"C:\DllErrorLogs\RolledBack.txt", "TRUE");
                }
                if (m_LicAliasMostAccssbleLicLoc != null)
                {
                    if (m_LicAliasMostAccssbleLicLoc is LASLicenseFSAlias)
                    {
                        if (Directory.Exists("C:\\DllErrorLogs"))
                        {
                            try
                            {
                                // Copies with overwrite false, so an existing copy is kept and the
                                // IOException is only logged.
                                File.Copy(m_LicAliasMostAccssbleLicLoc.Location, @"C:\DllErrorLogs\TrialLicense.lnc", false);
                            }
                            catch (System.IO.IOException iox)
                            {
                                WriteErrorLogs("Is Evaluation() function, IO Exception in copying License File, Exception: " + iox.ToString());
                            }
                            catch (Exception ex)
                            {
                                WriteErrorLogs("Is Evaluation() function, Exception in copying License File, Exception: " + ex.ToString());
                            }
                        }
                    }
                    else
                    {
                        if (m_LicAliasMostAccssbleLicLoc.Location.StartsWith(".cilpel"))
                        {
                            using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                            {
                                string cilpelval = objRegKey.GetValue(LASLicCopy.ReserveLicenseRegValue).ToString();
                                if (Directory.Exists("C:\\DllErrorLogs"))
                                {
                                    System.IO.File.WriteAllText(@"C:\DllErrorLogs\RegTrialLicense.lnc", cilpelval);
                                }
                            }
                        }
                        else
                        {
                            using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(m_LicAliasMostAccssbleLicLoc.Location))
                            {
                                string locmach = objRegKey.GetValue(LASLicCopy.DefaultLicenseRegValue).ToString();
                                if (Directory.Exists("C:\\DllErrorLogs"))
                                {
                                    System.IO.File.WriteAllText(@"C:\DllErrorLogs\RegTrialLicense.lnc", locmach);
                                }
                            }
                        }
                    }
                }
            }

            IsTrialLicense = blnRetVal;
            return blnRetVal;
        }

        /// <summary>
        /// Makes sure an evaluation licence exists, then reloads it. When IsOldLicenseAvailable
        /// finds no copy at any location, a fresh LASTrialLicense creates an evaluation with
        /// evaluationPeriod. Then, in every case, the most current of m_TrialLicense's aliases is
        /// loaded into m_TrialLicense. Returns the creation result, so false when a copy already
        /// existed. Every exception is swallowed and returns the value reached so far.
        /// </summary>
        public Boolean SetEvaluation(Int32 evaluationPeriod)
        {
            WriteErrorLogs("In SetEvaluation Function().");
            Boolean blnRetVal = false;
            try
            {
                if (!IsOldLicenseAvailable())
                {
                    WriteErrorLogs("In SetEvaluation Function(), IsOldLicenseAvailable() == False");

                    LASTrialLicense objTrialLicense = new LASTrialLicense();
                    blnRetVal = objTrialLicense.CreateEvaluation(evaluationPeriod, true, false);
                }

                // Written whether or not the evaluation was just created.
                WriteErrorLogs("In SetEvaluation Function(), IsOldLicenseAvailable() == True");

                LicenseAlias liceningMostAccessibleLicense = LicenseAlias.GetMostCurrentAlias(m_TrialLicense.Value.Aliases);
                m_TrialLicense.Value.Load(liceningMostAccessibleLicense.Contents);
            }
            catch { }
            return blnRetVal;
        }

        public int EvaluationPeriod { get { return GetEvaluationPeriod(); } }

        public string DDCExpiryDate { get { return m_strDDCExpiry; } }

        /// <summary>
        /// Computes the days left in the trial from m_TrialLicense's start and end dates. If the
        /// days since start plus the days to the end equal LicenseEssentials.EvaluationPeriod, the
        /// days to the end are returned; otherwise the period minus the days since start is
        /// returned, which ties the result to the start date. With a period of 7 and a start two
        /// days ago, an end five days ahead gives 5; an end ten days ahead gives 2 + 10 = 12, so 7
        /// − 2 = 5. Day counts are truncated toward zero, and the result turns negative once more
        /// days than the period have passed.
        /// </summary>
        private int GetEvaluationPeriod()
        {
            int iEvalPeriod = 0;

            DateTime trialEffectiveStartDate = m_TrialLicense.Value.EffectiveStartDate;
            DateTime trialEffectiveExpiryDate = m_TrialLicense.Value.EffectiveEndDate;
            DateTime today = DateTime.Today;

            int tillTodayDays;
            int tillExpiryDays;
            TimeSpan tsToExpiry = trialEffectiveExpiryDate.Subtract(today);
            tillExpiryDays = (int)tsToExpiry.TotalDays;

            tillTodayDays = (int)today.Subtract(trialEffectiveStartDate).TotalDays;

            if (tillTodayDays + tillExpiryDays == LicenseEssentials.EvaluationPeriod)
            {
                iEvalPeriod = tillExpiryDays;
            }
            else
            {
                iEvalPeriod = LicenseEssentials.EvaluationPeriod - tillTodayDays;
            }
            GC.Collect();
            return iEvalPeriod;
        }

        /// <summary>
        /// Returns true as soon as any copy location reports an existing copy through CheckAlias.
        /// Registry aliases are cast to LASLicenseWinRegAlias and every other alias to
        /// LASLicenseFSAlias. The trailing CheckAlias call repeats the check on the same object. An
        /// exception, such as an alias of neither type failing the cast, ends the scan with the
        /// result found so far.
        /// </summary>
        public Boolean IsOldLicenseAvailable()
        {
            Boolean blnRetVal = false;
            try
            {
                foreach (LicenseAlias objLicAlias in LicenseEssentials.LicenseCopyLocations)
                {
                    if (objLicAlias is LASLicenseWinRegAlias)
                    {
                        LASLicenseWinRegAlias objRegLicAlias = (LASLicenseWinRegAlias)objLicAlias;
                        String strLocation = objRegLicAlias.Location;
                        if (objRegLicAlias.CheckAlias())
                        {
                            blnRetVal = true;
                            break;
                        }
                    }
                    else
                    {
                        LASLicenseFSAlias objFSLicAlias = (LASLicenseFSAlias)objLicAlias;
                        String strLocation = objFSLicAlias.Location;
                        if (objFSLicAlias.CheckAlias())
                        {
                            blnRetVal = true;
                            break;
                        }
                    }

                    if (objLicAlias.CheckAlias())
                    {
                        blnRetVal = true;
                        break;
                    }
                }
            }
            catch
            { }
            return blnRetVal;
        }

        /// <summary>
        /// Reloads the licence from the first copy location, read as a file and decrypted with
        /// Common.DecryptString, so index 0 has to be a file alias. If IsEvaluation then reports a
        /// trial, features are rebuilt as all enabled with count −1 and true is returned; otherwise
        /// the result of an online RefreshLicense is returned. File-read exceptions propagate,
        /// since this method has no catch.
        /// </summary>
        public Boolean ReloadLocalLicense()
        {
            Load(Common.DecryptString(File.ReadAllText(LicenseEssentials.LicenseCopyLocations[0].Location)));

            if (IsEvaluation())
            {
                m_features = new Features();

                TrialEffectiveStartDate = m_TrialLicense.Value.EffectiveStartDate;
                TrialEffectiveEndDate = m_TrialLicense.Value.EffectiveEndDate;

                foreach (Object enumVal in Enum.GetValues(typeof(LASFeature)))
                {
                    m_features.AddFeature(new Feature(enumVal.ToString(), true, Features.GetDisplayName((LASFeature)enumVal), -1));
                }

                return true;
            }

            return RefreshLicense();
        }

        /// <summary>
        /// Activates online. The ID text is parsed to an integer, giving 0 when it is not a number;
        /// the base class performs the activation, and the returned licence text is saved to every
        /// copy location. Returns true only when both steps succeed; any exception gives false.
        /// </summary>
        public Boolean ActivateLicense(string licenseId, string licensePassword)
        {
            try
            {
                Int32 iLicID = 0;
                Int32.TryParse(licenseId, out iLicID);

                string licenseResponse = String.Empty;
                if (ActivateInstallationLicenseFile(iLicID, licensePassword, ref licenseResponse))
                {
                    return SaveLicenseFile(licenseResponse);
                }
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Builds the request text for offline activation; an ID that is not a number is sent as 0.
        /// </summary>
        public string GetOfflineActivationRequest(string licenseId, string licensePassword)
        {
            Int32 iLicID = 0;
            Int32.TryParse(licenseId, out iLicID);
            return GetActivationInstallationLicenseFileRequest(iLicID, licensePassword);
        }

        /// <summary>
        /// Builds the request text for an offline licence refresh through the base class.
        /// </summary>
        public string GetOfflineLicenseRefreshRequest()
        {
            return GetLicenseRefreshRequest();
        }

        /// <summary>
        /// The &amp;&amp; means nothing is saved when processing the refresh response fails.
        /// </summary>
        public bool RefreshLicenseOffline(string responseString)
        {
            string licenseResponse = string.Empty;

            return ProcessLicenseRefreshResponse(responseString, ref licenseResponse) && SaveLicenseFile(licenseResponse);

        }

        /// <summary>
        /// Processes an offline activation response and saves the licence to every copy location.
        /// Only when both succeed does it reset the session code and rebuild features from the
        /// licence custom data.
        /// </summary>
        public Boolean ActivateOffline(string licenseResponse)
        {
            string licenseFile = string.Empty;

            if (ProcessActivateInstallationLicenseFileResponse(licenseResponse, ref licenseFile) && SaveLicenseFile(licenseFile))
            {
                ResetSessionCode();
                RefreshComponents();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refreshes the licence online. A null service object copies the helper's LastError and
        /// returns false. When the refresh call fails with extended error 5010, 5015, 5016 or 5017,
        /// every copy location is deleted and true is returned; any other failure returns false. On
        /// success the new licence is saved everywhere, loaded again and turned into features, and
        /// the load result is returned. Once a service object exists, every exit disposes it and
        /// forces a garbage collection.
        /// </summary>
        public Boolean RefreshLicense()
        {
            Boolean isSuccessful = false;
            using (XmlLicenseFileService xmlLicenseFileService = m_webServiceHelper.Value.CreateXmlLicenseFileServiceObject())
            {
                if (xmlLicenseFileService == null)
                {
                    LastError = m_webServiceHelper.Value.LastError;

                    return false;
                }
                String strLicenseFileResponse = "";
                if (!RefreshLicense(xmlLicenseFileService, ref strLicenseFileResponse))
                {
                    if (LastError.ExtendedErrorNumber == 5010
                        || LastError.ExtendedErrorNumber == 5015
                        || LastError.ExtendedErrorNumber == 5016
                        || LastError.ExtendedErrorNumber == 5017)
                    {
                        foreach (LicenseAlias objLicAlias in LicenseEssentials.LicenseCopyLocations)
                        {
                            objLicAlias.DeleteAlias();
                        }
                        xmlLicenseFileService.Dispose();
                        GC.Collect();
                        return true;
                    }

                    xmlLicenseFileService.Dispose();
                    GC.Collect();
                    return false;
                }

                if (!SaveLicenseFile(strLicenseFileResponse))
                {
                    xmlLicenseFileService.Dispose();
                    GC.Collect();
                    return false;
                }

                // The reload reads LASLicCopy.DefaultLicenseLocation as a file and decrypts it
                // with Common.DecryptString, whichever copy was chosen at construction.
                isSuccessful = Load(Common.DecryptString(File.ReadAllText(LASLicCopy.DefaultLicenseLocation)));
                RefreshComponents();
                xmlLicenseFileService.Dispose();
            }
            GC.Collect();
            return isSuccessful;
        }

        /// <summary>
        /// Rebuilds m_features, the licence type and the end and support dates from custom-data
        /// XML, taken from this licence or, when that is empty, from m_TrialLicense.
        /// LicenseLimitation "Perpetual" gives an unlimited end date. Any other value reads
        /// LicenseExpiry: "Trial" stays Trial, and everything else, including "Limited" written by
        /// GetCustomData, becomes Subscription. Any parsing error, such as a missing element, is
        /// swallowed and leaves m_features only partly built.
        /// </summary>
        private void RefreshComponents()
        {
            String strCustomData = String.Empty;
            if (!String.IsNullOrEmpty(LicenseCustomData))
            {
                strCustomData = LicenseCustomData;
            }
            else if (!String.IsNullOrEmpty(m_TrialLicense.Value.LicenseCustomData))
            {
                strCustomData = m_TrialLicense.Value.LicenseCustomData;
            }

            if (!String.IsNullOrEmpty(strCustomData))
            {
                try
                {
                    XmlDocument objXDoc = new XmlDocument();
                    objXDoc.LoadXml(strCustomData);
                    String strLicLimitation = objXDoc.GetElementsByTagName("LicenseLimitation")[0].InnerText;
                    if (strLicLimitation == "Perpetual")
                    {
                        LicenseEffectiveEndDate = DateTime.MaxValue;
                        LicenseType = strLicLimitation;
                    }
                    else
                    {
                        // Only the text before the first space is kept, and it must match M/d/yyyy
                        // in invariant culture. Month/day/year text followed by a time therefore
                        // parses; text in another order is read as month/day/year when it fits,
                        // and otherwise leaves DateTime.MinValue.
                        String str = objXDoc.GetElementsByTagName("LicenseExpiry")[0].InnerText;
                        if (str.Contains(" "))
                        {
                            str = str.Substring(0, str.IndexOf(" "));
                        }
                        DateTime dtExpiry;
                        DateTime.TryParseExact(str.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtExpiry);
                        LicenseEffectiveEndDate = dtExpiry;
                        LicenseType = (strLicLimitation == "Trial") ? "Trial" : "Subscription";
                    }

                    String strSupportExpiry = objXDoc.GetElementsByTagName("SupportExpiry")[0].InnerText;
                    if (strSupportExpiry.Contains(" "))
                    {
                        strSupportExpiry = strSupportExpiry.Substring(0, strSupportExpiry.IndexOf(" "));
                    }
                    DateTime dtSupportExpiry;
                    DateTime.TryParseExact(strSupportExpiry.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtSupportExpiry);
                    SupportEndDate = dtSupportExpiry;

                    m_features = new Features();
                    // Each Component node is read by child position: the first child is the name,
                    // the second the licence count and the last the DDC expiry. One upper-case
                    // name is normalised to its mixed-case spelling before comparison.
                    foreach (XmlNode objNode in objXDoc.GetElementsByTagName("Component"))
                    {
                        string strComponentName = objNode.FirstChild.InnerText;
                        if (strComponentName.Equals("SHAREPOINT", StringComparison.OrdinalIgnoreCase))
                        {
                            strComponentName = "SharePoint";
                        }
                        // The five DDC-family blocks differ only in the name. An expiry of "N/A"
                        // adds the feature valid until LicenseEffectiveEndDate with the licence's
                        // own type. A date adds it as Subscription with that date. m_strDDCExpiry
                        // keeps the raw text. These entries start with count 0 and receive the
                        // node's count in the general step below, because their name is then
                        // already in the table.
                        if (strComponentName.Equals("DDC", StringComparison.OrdinalIgnoreCase))
                        {
                            string strDDCExpiry = objNode.LastChild.InnerText;
                            m_strDDCExpiry = strDDCExpiry;
                            if (strDDCExpiry.Equals("N/A", StringComparison.OrdinalIgnoreCase))
                            {
                                if (LicenseType.Equals("trial", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Trial));
                                }
                                else if (LicenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Subscription));
                                }
                                else
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Perpetual));
                                }
                            }
                            else
                            {
                                DateTime dtComponentExpiry;
                                DateTime.TryParseExact(strDDCExpiry.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtComponentExpiry);
                                m_features.AddFeature(
                                    new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, false, dtComponentExpiry, false, LASLicenseType.Subscription));
                            }
                        }
                        if (strComponentName.Equals("DDCExchange", StringComparison.OrdinalIgnoreCase))
                        {
                            string strDDCExpiry = objNode.LastChild.InnerText;
                            m_strDDCExpiry = strDDCExpiry;
                            if (strDDCExpiry.Equals("N/A", StringComparison.OrdinalIgnoreCase))
                            {
                                if (LicenseType.Equals("trial", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Trial));
                                }
                                else if (LicenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Subscription));
                                }
                                else
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Perpetual));
                                }
                            }
                            else
                            {
                                DateTime dtComponentExpiry;
                                DateTime.TryParseExact(strDDCExpiry.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtComponentExpiry);
                                m_features.AddFeature(
                                    new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, false, dtComponentExpiry, false, LASLicenseType.Subscription));
                            }
                        }
                        if (strComponentName.Equals("DDCSharePoint", StringComparison.OrdinalIgnoreCase))
                        {
                            string strDDCExpiry = objNode.LastChild.InnerText;
                            m_strDDCExpiry = strDDCExpiry;
                            if (strDDCExpiry.Equals("N/A", StringComparison.OrdinalIgnoreCase))
                            {
                                if (LicenseType.Equals("trial", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Trial));
                                }
                                else if (LicenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Subscription));
                                }
                                else
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Perpetual));
                                }
                            }
                            else
                            {
                                DateTime dtComponentExpiry;
                                DateTime.TryParseExact(strDDCExpiry.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtComponentExpiry);
                                m_features.AddFeature(
                                     new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, false, dtComponentExpiry, false, LASLicenseType.Subscription));
                            }
                        }

                        if (strComponentName.Equals("DdcOneDrive", StringComparison.OrdinalIgnoreCase))
                        {
                            string strDDCExpiry = objNode.LastChild.InnerText;
                            m_strDDCExpiry = strDDCExpiry;
                            if (strDDCExpiry.Equals("N/A", StringComparison.OrdinalIgnoreCase))
                            {
                                if (LicenseType.Equals("trial", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Trial));
                                }
                                else if (LicenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Subscription));
                                }
                                else
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Perpetual));
                                }
                            }
                            else
                            {
                                DateTime dtComponentExpiry;
                                DateTime.TryParseExact(strDDCExpiry.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtComponentExpiry);
                                m_features.AddFeature(
                                     new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, false, dtComponentExpiry, false, LASLicenseType.Subscription));
                            }
                        }

                        if (strComponentName.Equals("DdcDropbox", StringComparison.OrdinalIgnoreCase))
                        {
                            string strDDCExpiry = objNode.LastChild.InnerText;
                            m_strDDCExpiry = strDDCExpiry;
                            if (strDDCExpiry.Equals("N/A", StringComparison.OrdinalIgnoreCase))
                            {
                                if (LicenseType.Equals("trial", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Trial));
                                }
                                else if (LicenseType.Equals("Subscription", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Subscription));
                                }
                                else
                                {
                                    m_features.AddFeature(
                                        new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, true, LicenseEffectiveEndDate, false, LASLicenseType.Perpetual));
                                }
                            }
                            else
                            {
                                DateTime dtComponentExpiry;
                                DateTime.TryParseExact(strDDCExpiry.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtComponentExpiry);
                                m_features.AddFeature(
                                     new Feature(strComponentName, true, Features.GetDisplayName(strComponentName), 0, false, dtComponentExpiry, false, LASLicenseType.Subscription));
                            }
                        }

                        // Four names are left out of count handling and out of the disabled
                        // fill-in below. Every other component adds the integer in its second
                        // child to an existing feature, or creates an enabled one, so repeated
                        // components sum their counts. A count that does not parse adds 0.
                        if (!strComponentName.Equals("DAGFileServer", StringComparison.OrdinalIgnoreCase)
                                && !strComponentName.Equals("DAGSharePoint", StringComparison.OrdinalIgnoreCase)
                                && !strComponentName.Equals("DAGExchange", StringComparison.OrdinalIgnoreCase)
                                && !strComponentName.Equals("LASAlerts", StringComparison.OrdinalIgnoreCase))
                        {
                            string strLicCount = objNode.ChildNodes[1].InnerText;
                            Int64 iLicCount;
                            Int64.TryParse(strLicCount, out iLicCount);

                            if (m_features.ListFeatures.ContainsKey(strComponentName))
                            {
                                m_features.ListFeatures[strComponentName].EnabledCount += iLicCount;
                            }
                            else
                            {
                                m_features.AddFeature(new
                                    Feature(strComponentName, true, Features.GetDisplayName(strComponentName), iLicCount));
                            }
                        }
                    }

                    // Every LASFeature value not yet present, except the same four names, is added
                    // disabled with count 0, so FeatureEnabled and the listing cover the full set.
                    foreach (Object enumVal in Enum.GetValues(typeof(LASFeature)))
                    {
                        if (!m_features.ListFeatures.ContainsKey(enumVal.ToString()) && !enumVal.ToString().Equals("DAGFileServer", StringComparison.OrdinalIgnoreCase) && !enumVal.ToString().Equals("DAGSharePoint", StringComparison.OrdinalIgnoreCase) && !enumVal.ToString().Equals("DAGExchange", StringComparison.OrdinalIgnoreCase) && !enumVal.ToString().Equals("LASAlerts", StringComparison.OrdinalIgnoreCase))
                        {
                            m_features.AddFeature(new Feature(enumVal.ToString(), false, Features.GetDisplayName((LASFeature)enumVal), 0));
                        }
                    }

                    objXDoc = null;

                    System.GC.Collect();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Rebuilds features first, so they match the licence just loaded. It then runs the system
        /// clock, product, system identifier and copy validations in that order; the first failure
        /// copies its LastError and returns false. A licence that passes all four still fails with
        /// error 98003 when it has no custom data, since RefreshComponents then had nothing to
        /// build features from.
        /// </summary>
        public Boolean ValidateLicense()
        {
            RefreshComponents();
            List<SystemValidation> svList = new List<SystemValidation>();
            svList.Add(new SystemClockValidation());
            svList.Add(new LicenseProductValidation(this, ThisProductID));
            svList.Add(new SystemIdentifierValidation(AuthorizedIdentifiers, CurrentIdentifiers, -1));
            svList.Add(new LicenseCopyValidation());


            foreach (SystemValidation sv in svList)
            {
                if (!sv.Validate())
                {
                    LastError = sv.LastError;

                    return false;
                }
            }

            if (String.IsNullOrEmpty(LicenseCustomData))
            {
                LastError = new LicenseError(98003, 98003, new Exception(LASLicenseErrorCodes.GetErrorDescription(98003)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// True whenever LastError has been set; no method here resets it to null.
        /// </summary>
        public bool HasError()
        {
            if (LastError != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps LastError's extended error number to text through LASLicenseErrorCodes; returns an
        /// empty string when there is no error.
        /// </summary>
        public string GetLastError()
        {
            string strErrMsg = string.Empty;

            if (LastError != null)
            {
                return LASLicenseErrorCodes.GetErrorDescription(LastError.ExtendedErrorNumber);
            }

            return strErrMsg;
        }

        /// <summary>
        /// Produces one string per feature for display: the display name, the enabled flag and the
        /// count, joined by the first separator token. For the five DDC-family display names, the
        /// licence type and expiry are also appended, joined by the second token. An expiry of
        /// DateTime.MaxValue is shown as "N/A". A trial feature with DateTime.MinValue takes
        /// m_TrialLicense's end date. Other dates are moved to 23:59:59 of their day and formatted
        /// in the current culture. Errors, such as a null feature table, are swallowed, and the
        /// lines built so far are returned.
        /// </summary>
        public List<string> GetFeatureWiseLicenseInfo()
        {
            List<String> strList = new List<String>();
            try
            {
                foreach (KeyValuePair<String, Feature> kvp in m_features.ListFeatures)
                {
                    String strExpiry;
                    if (kvp.Value.DisplayName.Equals("Data Discovery and Classification", StringComparison.OrdinalIgnoreCase))
                    {
                        strExpiry = kvp.Value.ExpiryDate.ToString();
                        if (kvp.Value.ExpiryDate == DateTime.MaxValue)
                        {
                            strExpiry = "N/A";
                        }
                        else if (kvp.Value.LicenseType.ToString().Equals("Trial", StringComparison.OrdinalIgnoreCase))
                        {
                            if (kvp.Value.ExpiryDate == DateTime.MinValue)
                            {
                                strExpiry = m_TrialLicense.Value.EffectiveEndDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                            else
                            {
                                strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                        }
                        else
                        {
                            strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                        }

                        strList.Add(kvp.Value.DisplayName + "<#LEPBRK#>" + kvp.Value.Enabled + "<#LEPBRK#>" + kvp.Value.EnabledCount + "<#LICBRK#>" + kvp.Value.LicenseType + "<#LICBRK#>" + strExpiry);
                    }
                    else if (kvp.Value.DisplayName.Equals("DDC Exchange", StringComparison.OrdinalIgnoreCase))
                    {
                        strExpiry = kvp.Value.ExpiryDate.ToString();
                        if (kvp.Value.ExpiryDate == DateTime.MaxValue)
                        {
                            strExpiry = "N/A";
                        }
                        else if (kvp.Value.LicenseType.ToString().Equals("Trial", StringComparison.OrdinalIgnoreCase))
                        {
                            if (kvp.Value.ExpiryDate == DateTime.MinValue)
                            {
                                strExpiry = m_TrialLicense.Value.EffectiveEndDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                            else
                            {
                                strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                        }
                        else
                        {
                            strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                        }

                        strList.Add(kvp.Value.DisplayName + "<#LEPBRK#>" + kvp.Value.Enabled + "<#LEPBRK#>" + kvp.Value.EnabledCount + "<#LICBRK#>" + kvp.Value.LicenseType + "<#LICBRK#>" + strExpiry);
                    }
                    else if (kvp.Value.DisplayName.Equals("DDC SharePoint", StringComparison.OrdinalIgnoreCase))
                    {
                        strExpiry = kvp.Value.ExpiryDate.ToString();
                        if (kvp.Value.ExpiryDate == DateTime.MaxValue)
                        {
                            strExpiry = "N/A";
                        }
                        else if (kvp.Value.LicenseType.ToString().Equals("Trial", StringComparison.OrdinalIgnoreCase))
                        {
                            if (kvp.Value.ExpiryDate == DateTime.MinValue)
                            {
                                strExpiry = m_TrialLicense.Value.EffectiveEndDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                            else
                            {
                                strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                        }
                        else
                        {
                            strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                        }

                        strList.Add(kvp.Value.DisplayName + "<#LEPBRK#>" + kvp.Value.Enabled + "<#LEPBRK#>" + kvp.Value.EnabledCount + "<#LICBRK#>" + kvp.Value.LicenseType + "<#LICBRK#>" + strExpiry);
                    }
                    else if (kvp.Value.DisplayName.Equals("DDC OneDrive", StringComparison.OrdinalIgnoreCase))
                    {
                        strExpiry = kvp.Value.ExpiryDate.ToString();
                        if (kvp.Value.ExpiryDate == DateTime.MaxValue)
                        {
                            strExpiry = "N/A";
                        }
                        else if (kvp.Value.LicenseType.ToString().Equals("Trial", StringComparison.OrdinalIgnoreCase))
                        {
                            if (kvp.Value.ExpiryDate == DateTime.MinValue)
                            {
                                strExpiry = m_TrialLicense.Value.EffectiveEndDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                            else
                            {
                                strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                        }
                        else
                        {
                            strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                        }

                        strList.Add(kvp.Value.DisplayName + "<#LEPBRK#>" + kvp.Value.Enabled + "<#LEPBRK#>" + kvp.Value.EnabledCount + "<#LICBRK#>" + kvp.Value.LicenseType + "<#LICBRK#>" + strExpiry);
                    }
                    else if (kvp.Value.DisplayName.Equals("DDC Dropbox", StringComparison.OrdinalIgnoreCase))
                    {
                        strExpiry = kvp.Value.ExpiryDate.ToString();
                        if (kvp.Value.ExpiryDate == DateTime.MaxValue)
                        {
                            strExpiry = "N/A";
                        }
                        else if (kvp.Value.LicenseType.ToString().Equals("Trial", StringComparison.OrdinalIgnoreCase))
                        {
                            if (kvp.Value.ExpiryDate == DateTime.MinValue)
                            {
                                strExpiry = m_TrialLicense.Value.EffectiveEndDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                            else
                            {
                                strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                            }
                        }
                        else
                        {
                            strExpiry = kvp.Value.ExpiryDate.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                        }

                        strList.Add(kvp.Value.DisplayName + "<#LEPBRK#>" + kvp.Value.Enabled + "<#LEPBRK#>" + kvp.Value.EnabledCount + "<#LICBRK#>" + kvp.Value.LicenseType + "<#LICBRK#>" + strExpiry);
                    }
                    else
                    {
                        strList.Add(kvp.Value.DisplayName + "<#LEPBRK#>" + kvp.Value.Enabled + "<#LEPBRK#>" + kvp.Value.EnabledCount);
                    }
                }
            }
            catch
            { }
            return strList;
        }

        /// <summary>
        /// Appends a framed, time-stamped entry to DllActivityLogs.txt, but only when the
        /// C:\DllErrorLogs folder already exists. Before writing, the log is deleted when its
        /// whole-megabyte size (integer division by 1,048,576) exceeds 1, which means from 2 MiB.
        /// After writing, every .txt file in the folder larger than 1 MiB by exact size is deleted,
        /// so a 1.5 MiB activity log survives the first test and is removed right after the new
        /// entry. All exceptions are swallowed.
        /// </summary>
        public void WriteErrorLogs(String strLog)
        {
            try
            {
                string fldrPth = @"C:\DllErrorLogs";
                if (Directory.Exists(fldrPth))
                {
                    fldrPth = fldrPth + @"\DllActivityLogs.txt";
                    if (File.Exists(fldrPth))
                    {
                        FileInfo fi = new FileInfo(fldrPth);
                        long tempFileSize = fi.Length / 1048576;
                        if (tempFileSize > 1)
                        {
                            File.Delete(fldrPth);
                        }
                    }
                    string strLine1 = "\r\n-------------------------------Error------------------------\r\n";
                    strLine1 = strLine1 + DateTime.Now.ToString() + "  " + strLog;
                    strLine1 += "\r\n-----------------------------Error-----------------------------\r\n\r\n";
                    File.AppendAllText(fldrPth, strLine1);

                    IEnumerable<string> fileList = Directory.EnumerateFiles(@"C:\DllErrorLogs", "*.txt");
                    foreach (string filePath in fileList)
                    {
                        if (File.Exists(filePath))
                        {
                            if (GetFileSizeInMB(filePath) > 1)
                            {
                                File.Delete(filePath);
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            { }
            catch (Exception)
            { }
        }

        /// <summary>
        /// File size in mebibytes as a fraction; 1,572,864 bytes gives 1.5. Returns 0 when the file
        /// cannot be read.
        /// </summary>
        internal double GetFileSizeInMB(string str_FilePath)
        {
            double returnValue = 0;
            try
            {
                FileInfo fi = new FileInfo(str_FilePath);
                returnValue = fi.Length / 1024f / 1024f;
            }
            catch (Exception)
            { }
            return returnValue;
        }

        /// <summary>
        /// Appends to DllErrorLogs.txt in the same folder, but only while the RolledBack.txt marker
        /// is absent, so these entries stop once IsEvaluation has written the marker. The log is
        /// deleted first when its whole-megabyte size exceeds 10, which means from 11 MiB.
        /// Exceptions are swallowed.
        /// </summary>
        public void WriteRolledBackErrorLogs(String strLog)
        {
            try
            {
                string fldrPth = @"C:\DllErrorLogs";
                if (Directory.Exists(fldrPth))
                {
                    String strRolledBackPath = fldrPth + @"\RolledBack.txt";
                    if (!File.Exists(strRolledBackPath))
                    {
                        fldrPth = fldrPth + @"\DllErrorLogs.txt";
                        if (File.Exists(fldrPth))
                        {
                            FileInfo fi = new FileInfo(fldrPth);
                            long tempFileSize = fi.Length / 1048576;
                            if (tempFileSize > 10)
                            {
                                File.Delete(fldrPth);
                            }
                        }
                        string strLine1 = "\r\n-------------------------------Error------------------------\r\n";
                        strLine1 = strLine1 + DateTime.Now.ToString() + "  " + strLog;
                        strLine1 += "\r\n-----------------------------Error-----------------------------\r\n\r\n";
                        File.AppendAllText(fldrPth, strLine1);
                    }
                }
            }
            catch (System.IO.IOException)
            { }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Tries an online reactivation from saved values in ExecutionPath\License\LicInfo.dat. The
        /// file must have more than one line, and its first line, decoded with this class's
        /// DecryptString, must equal "online". The second and third lines are then decoded as
        /// licence ID and password and passed to ActivateLicense. A file of exactly two lines
        /// throws on the third read; that exception and every other one are swallowed. IsEvaluation
        /// calls this before its last load attempt.
        /// </summary>
        private void ActivateLicInCaseOfRollBack()
        {
            try
            {
                Common.WriteLicErrorLog("Enter in ActivateLicInCaseOfRollBack ");
                String strLicDatFilePath = ExecutionPath + @"\License\LicInfo.dat";
                if (File.Exists(strLicDatFilePath))
                {
                    String[] strArray = File.ReadAllLines(strLicDatFilePath);
                    if (strArray.Count() > 1)
                    {
                        String strIsOnline = DecryptString(strArray[0]);
                        if (strIsOnline == "online")
                        {
                            String strLicenseId = DecryptString(strArray[1]);
                            String strLicensePwd = DecryptString(strArray[2]);

                            ActivateLicense(strLicenseId, strLicensePwd);

                            Common.WriteLicErrorLog("Enter in Activate License call ");
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Folder of the executing assembly, moved up one level when the path ends with FSA, LUPER
        /// or LADC. For an assembly in ...\App\FSA the result is ...\App. If the assembly location
        /// cannot be read, the current directory is returned.
        /// </summary>
        internal string ExecutionPath
        {
            get
            {
                string strPath = System.Environment.CurrentDirectory;
                try
                {
                    strPath = Assembly.GetExecutingAssembly().Location;
                    strPath = strPath.Substring(0, strPath.LastIndexOf(Path.DirectorySeparatorChar));
                    if (strPath.EndsWith("FSA", StringComparison.OrdinalIgnoreCase) || strPath.EndsWith("LUPER", StringComparison.OrdinalIgnoreCase) || strPath.EndsWith("LADC", StringComparison.OrdinalIgnoreCase))
                    {
                        strPath = strPath.Substring(0, strPath.LastIndexOf(Path.DirectorySeparatorChar));
                    }
                }
                catch (Exception)
                { }
                return strPath;
            }
        }

        /// <summary>
        /// Decodes hex text two digits at a time. Each value is XORed with 9000 and cut to its low
        /// byte; that byte is converted from Encoding.Default to UTF-16, and the first byte of the
        /// result becomes the character. "1F" is 31; 31 XOR 9000 is 9015, whose low byte 55 gives
        /// '7'. Odd-length or non-hex input throws part-way through, and the characters decoded up
        /// to that point are returned.
        /// </summary>
        internal string DecryptString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                string strTemp = inputString;
                while (strTemp.Length != 0)
                {
                    string strsub = strTemp.Substring(0, 2);
                    strTemp = strTemp.Substring(2);

                    Int64 OPInt = Convert.ToInt64(strsub, 16);
                    int OPRes = Convert.ToInt32(OPInt);

                    OPRes = OPRes ^ 9000;

                    byte[] Temparray = new byte[] { (byte)OPRes };
                    byte[] Resarray = Encoding.Convert(Encoding.Default, Encoding.Unicode, Temparray);
                    sb.Append(Convert.ToChar(Resarray[0]));
                }

            }
            catch
            { }

            return sb.ToString();
        }

        /// <summary>
        /// XORs each character's code with 9000, writes it as uppercase hex, and trims leading '2'
        /// and '3' digits from that character's hex. For '7' (55), 55 XOR 9000 is 8991, hex "231F",
        /// which trims to "1F"; DecryptString turns "1F" back into '7'.
        /// </summary>
        internal String EncryptString(String plainString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in plainString)
            {
                Int64 OPInt = Convert.ToInt64(c);

                OPInt = OPInt ^ 9000;
                char cTemp = (char)OPInt;
                int iInt = Convert.ToInt32(cTemp);

                string str1 = iInt.ToString("X").TrimStart("23".ToCharArray());
                sb.Append(str1);
            }
            return sb.ToString();
        }

        #endregion

    }
}
