/*
 * Wraps a licensing library's license object and exposes trial status, customer names, license and
 * support expiry (as text and as ticks), and encrypted feature entries. It also adds a system
 * validation that checks stored license copies agree, XML-serializable custom license fields,
 * error-code messages, and a registry alias that encrypts on write and decrypts on check.
 * LicenseAccessor holds one LASLicense created in its constructor, and every public method reads
 * through it. The expiry methods all round dates to the last second of the day. SupportExpiry and
 * SupportExpiryTicks fall back to LicenseExpiry and LicenseExpiryTicks for any type other than
 * Trial and Perpetual. LicenseCopyValidation reports failure using a code and description from
 * LASLicenseErrorCodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.Licensing;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Serialization;


namespace CommonLicenseMgrCs
{
    /// <summary>
    /// Validation step that passes only when every stored license copy has exactly the same
    /// contents.
    /// </summary>
    public sealed class LicenseCopyValidation : SystemValidation
    {
        public LicenseCopyValidation()
        {
        }

        public override bool Validate()
        {
            // Counts distinct contents across all copy locations. Copies A, A, A give one distinct
            // value and pass, while A, A, B give two and fail. With no locations at all the count
            // is zero, so validation also fails.
            if (LicenseEssentials.LicenseCopyLocations.Select(itm => itm.Contents).Distinct().Count() == 1)
                return true;

            // The same constant fills both code arguments, and the inner exception's message is
            // the text from GetErrorDescription for that code.
            LastError = new LicenseError(LASLicenseErrorCodes.LICENSE_COPY_MISSING_ERROR, LASLicenseErrorCodes.LICENSE_COPY_MISSING_ERROR, new Exception(LASLicenseErrorCodes.GetErrorDescription(LASLicenseErrorCodes.LICENSE_COPY_MISSING_ERROR)));
            return false;
        }
    }
    public sealed class LicenseAccessor
    {

        /// <summary>
        /// Both arguments go unchanged to LASLicense, and this single instance is the only source
        /// every other member reads from.
        /// </summary>
        public LicenseAccessor(string callerId, string callerSalt)
        {
            m_LasLicense = new LASLicense(callerId, callerSalt);
        }

        public bool IsTrialLicense()
        {
            return m_LasLicense.IsTrialLicense;
        }

        /// <summary>
        /// Returns the library's EvaluationPeriod as is; no date arithmetic is done here.
        /// </summary>
        public int TrialDaysLeft()
        {
            return m_LasLicense.EvaluationPeriod;
        }

        /// <summary>
        /// Private auto-property, assigned only in the constructor.
        /// </summary>
        LASLicense m_LasLicense
        {
            get;
            set;
        }

        public bool HasError()
        {
            return m_LasLicense.HasError();
        }

        public string GetLastError()
        {
            return m_LasLicense.GetLastError();
        }

        /// <summary>
        /// Prefers the license's own company name and falls back to the customer record when that
        /// is null or empty.
        /// </summary>
        public string CompanyName()
        {
            if (string.IsNullOrEmpty(m_LasLicense.CustomerCompanyName))
            {
                return m_LasLicense.Customer.CompanyName;
            }
            else
            {
                return m_LasLicense.CustomerCompanyName;
            }
        }

        /// <summary>
        /// Joins the two names with one space, so an empty first or last name leaves a leading or
        /// trailing space.
        /// </summary>
        public string CustomerName()
        {
            return m_LasLicense.Customer.FirstName + " " + m_LasLicense.Customer.LastName;
        }
        /// <summary>
        /// Chooses an end date and formats it as end of day. For Trial it uses the trial end date,
        /// or the license end date when the trial date is unset (MinValue). Otherwise MaxValue
        /// means no expiry and gives "N/A". A license end date on the minimum day falls back to the
        /// trial license value, and any other date is used directly.
        /// </summary>
        public string LicenseExpiry()
        {
            string expiryDate = String.Empty;
            if (m_LasLicense.LicenseType == "Trial")
            {
                if (DateTime.MinValue == m_LasLicense.TrialEffectiveEndDate)
                {
                    // .Date drops the time and the additions give 23:59:59, so a 10:30 end time
                    // becomes 23:59:59 on the same day. ToString formats with the current culture.
                    expiryDate = m_LasLicense.LicenseEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                }
                else
                {
                    expiryDate = m_LasLicense.TrialEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                }
            }
            else if (m_LasLicense.LicenseEffectiveEndDate == DateTime.MaxValue)
            {
                expiryDate = "N/A";
            }
            else if (m_LasLicense.LicenseEffectiveEndDate.Date == DateTime.MinValue.Date)
            {
                expiryDate = m_LasLicense.m_TrialLicense.Value.EffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
            }
            else
            {
                expiryDate = m_LasLicense.LicenseEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
            }
            return expiryDate;
        }
        /// <summary>
        /// Follows LicenseExpiry branch for branch but returns Ticks. The no-expiry case yields 0
        /// instead of "N/A", so callers must read 0 as no expiry.
        /// </summary>
        public long LicenseExpiryTicks()
        {
            long ticks = 0;
            if (m_LasLicense.LicenseType == "Trial")
            {
                if (DateTime.MinValue == m_LasLicense.TrialEffectiveEndDate)
                {
                    ticks = m_LasLicense.LicenseEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
                }
                else
                {
                    ticks = m_LasLicense.TrialEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
                }
            }
            else if (m_LasLicense.LicenseEffectiveEndDate == DateTime.MaxValue)
            {
                ticks = 0;
            }
            else if (m_LasLicense.LicenseEffectiveEndDate.Date == DateTime.MinValue.Date)
            {
                ticks = m_LasLicense.m_TrialLicense.Value.EffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
            }
            else
            {
                ticks = m_LasLicense.LicenseEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
            }
            return ticks;
        }
        /// <summary>
        /// Trial licenses use trial or license dates, and Perpetual uses SupportEndDate. Every
        /// other type defers to LicenseExpiryTicks and inherits its 0 for no expiry.
        /// </summary>
        public long SupportExpiryTicks()
        {
            if (m_LasLicense.LicenseType == "Trial")
            {
                if (DateTime.MinValue == m_LasLicense.TrialEffectiveEndDate)
                {
                    return m_LasLicense.LicenseEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
                }
                else if (m_LasLicense.LicenseEffectiveEndDate.Date == DateTime.MinValue.Date)
                {
                    return m_LasLicense.m_TrialLicense.Value.EffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
                }
                else
                {
                    return m_LasLicense.TrialEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
                }
            }
            else if (m_LasLicense.LicenseType == "Perpetual")
            {
                // Perpetual licenses report support end separately from the license end, rounded
                // to 23:59:59 like the other dates.
                return m_LasLicense.SupportEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Ticks;
            }
            else
            {
                return LicenseExpiryTicks();
            }
        }
        /// <summary>
        /// Text counterpart of SupportExpiryTicks with the same branch order. Types other than
        /// Trial and Perpetual get LicenseExpiry's text, including "N/A".
        /// </summary>
        public string SupportExpiry()
        {
            if (m_LasLicense.LicenseType == "Trial")
            {
                if (DateTime.MinValue == m_LasLicense.TrialEffectiveEndDate)
                {
                    return m_LasLicense.LicenseEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                }
                else if (m_LasLicense.LicenseEffectiveEndDate.Date == DateTime.MinValue.Date)
                {
                    return m_LasLicense.m_TrialLicense.Value.EffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                }
                else
                {
                    return m_LasLicense.TrialEffectiveEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
                }
            }
            else if (m_LasLicense.LicenseType == "Perpetual")
            {
                return m_LasLicense.SupportEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString();
            }
            else
            {
                return LicenseExpiry();
            }
        }

        /// <summary>
        /// Returns the encrypted text of the first feature entry that starts with a fixed prefix.
        /// It returns an empty string when nothing matches or when anything throws. The four
        /// methods below repeat this pattern with other prefixes.
        /// </summary>
        public string GetDDCLicenseInfo()
        {
            string sFeature = string.Empty;
            try
            {
                // Each call fetches the feature list again from the library; nothing is cached
                // between these methods.
                IList<string> ls = GetFeatureList();

                foreach (var feature in ls)
                {
                    // StartsWith here is case-sensitive and uses culture-sensitive comparison. The
                    // break keeps only the first matching entry.
                    if (feature.StartsWith("Data Discovery and Classification"))
                    {
                        sFeature = Common.EncryptString(feature);
                        break;
                    }
                }
            }
            catch { }
            return sFeature;
        }

        /// <summary>
        /// Same pattern as GetDDCLicenseInfo with a different prefix; the first match is encrypted
        /// and any exception yields an empty string.
        /// </summary>
        public string GetDDCExchangeLicenseInfo()
        {
            string sFeature = string.Empty;
            try
            {
                IList<string> ls = GetFeatureList();

                foreach (var feature in ls)
                {
                    if (feature.StartsWith("DDC Exchange"))
                    {
                        sFeature = Common.EncryptString(feature);
                        break;
                    }
                }
            }
            catch { }
            return sFeature;
        }

        /// <summary>
        /// Same pattern with its own prefix; an entry must begin with the exact text to match.
        /// </summary>
        public string GetDDCSharePointLicenseInfo()
        {
            string sFeature = string.Empty;
            try
            {
                IList<string> ls = GetFeatureList();

                foreach (var feature in ls)
                {
                    if (feature.StartsWith("DDC SharePoint"))
                    {
                        sFeature = Common.EncryptString(feature);
                        break;
                    }
                }
            }
            catch { }
            return sFeature;
        }

        /// <summary>
        /// Same pattern with its own prefix; it returns an empty string when the list has no match.
        /// </summary>
        public string GetDDCOneDriveLicenseInfo()
        {
            string sFeature = string.Empty;
            try
            {
                IList<string> ls = GetFeatureList();

                foreach (var feature in ls)
                {
                    if (feature.StartsWith("DDC OneDrive"))
                    {
                        sFeature = Common.EncryptString(feature);
                        break;
                    }
                }
            }
            catch { }
            return sFeature;
        }

        /// <summary>
        /// Same pattern with its own prefix; the last of the five prefix-based lookups.
        /// </summary>
        public string GetDDCDropboxLicenseInfo()
        {
            string sFeature = string.Empty;
            try
            {
                IList<string> ls = GetFeatureList();

                foreach (var feature in ls)
                {
                    if (feature.StartsWith("DDC Dropbox"))
                    {
                        sFeature = Common.EncryptString(feature);
                        break;
                    }
                }
            }
            catch { }
            return sFeature;
        }

        /// <summary>
        /// Returns the raw type string that the expiry methods compare against "Trial" and
        /// "Perpetual".
        /// </summary>
        public string LicenseType()
        {
            return m_LasLicense.LicenseType;
        }

        /// <summary>
        /// Passes the library's feature list straight through; the prefix lookups above search this
        /// list.
        /// </summary>
        public List<string> GetFeatureList()
        {
            return m_LasLicense.GetFeatureWiseLicenseInfo();
        }

    }

    /// <summary>
    /// XML shape for custom license data; each field's XmlElement attribute sets its element name.
    /// </summary>
    public class LicenseCustomField
    {
        [XmlElement("LicenseLimitation")]
        public string LicenseLimitation;

        [XmlElement("LicenseExpiry")]
        public string LicenseExpiry;

        [XmlElement("SupportExpiry")]
        public string SupportExpiry;

        /// <summary>
        /// XmlElement on a list writes each item as a repeated Component element directly under the
        /// parent, with no wrapper. The initializer means input with no Component elements leaves
        /// an empty list rather than null.
        /// </summary>
        [XmlElement("Component")]
        public List<Component> ComponentList = new List<Component>();
    }



    /// <summary>
    /// One component entry. The two Inherit flags sit beside explicit expiry and type values, and
    /// this class only carries them without applying any rule.
    /// </summary>
    public class Component
    {
        [XmlElement("ComponentName")]
        public string ComponentName;

        /// <summary>
        /// Typed as long, so XmlSerializer fails on element text that is not an integer.
        /// </summary>
        [XmlElement("LicenseCount")]
        public long LicenseCount;

        [XmlElement("InheritExpiryDate")]
        public bool InheritExpiryDate;

        [XmlElement("ComponentExpiryDate")]
        public string ComponentExpiryDate;

        [XmlElement("InheritLicenseType")]
        public bool InheritLicenseType;

        [XmlElement("ComponentLicenseType")]
        public string ComponentLicenseType;
    }
    /// <summary>
    /// Codes 98000 to 98003 are this assembly's own; the rest come from the library's
    /// LicensingErrorCodes and are all mapped to text here.
    /// </summary>
    static class LASLicenseErrorCodes
    {
        internal const int LICENSE_COPY_SAVE_ERROR = 98000;
        internal const int LICENSE_COPY_DELETE_ERROR = 98001;
        internal const int LICENSE_COPY_MISSING_ERROR = 98002;
        internal const int LICENSE_INFORMATION_INCOMPLETE = 98003;
        /// <summary>
        /// Case 0 returns a connectivity hint, and an unmatched code becomes "Unknown error (n).",
        /// so 12345 gives "Unknown error (12345).".
        /// </summary>
        internal static string GetErrorDescription(int errorCode)
        {
            string strDescription = string.Empty;
            switch (errorCode)
            {
                case 0:
                    strDescription = "Make sure you are connected to the internet and try again.";
                    break;
                case LASLicenseErrorCodes.LICENSE_COPY_SAVE_ERROR:
                    strDescription = "License information could not be saved. Please contact support@vendor.example.";
                    break;
                case LASLicenseErrorCodes.LICENSE_COPY_DELETE_ERROR:
                    strDescription = "License inaccessible. Please contact support@vendor.example.";
                    break;
                case LASLicenseErrorCodes.LICENSE_COPY_MISSING_ERROR:
                    strDescription = "License incomplete or tempered with. Please contact support@vendor.example.";
                    break;
                case LASLicenseErrorCodes.LICENSE_INFORMATION_INCOMPLETE:
                    strDescription = "License information is incomplete. Please contact support@vendor.example.";
                    break;
                // Case labels must be distinct compile-time constants, so adding a case whose
                // value equals an existing one, including 0 or 98000 to 98003, will not compile.
                case LicensingErrorCodes.INVALID_KEY_ID_ERROR:
                    strDescription = "Invalid encryption key ID.";
                    break;
                case LicensingErrorCodes.ENCRYPTION_REQUIRED_ERROR:
                    strDescription = "Encryption required.";
                    break;
                case LicensingErrorCodes.SIGNATURE_REQUIRED_ERROR:
                    strDescription = "Signature required.";
                    break;
                case LicensingErrorCodes.DECRYPTION_FAILED_ERROR:
                    strDescription = "Decryption failed.";
                    break;
                case LicensingErrorCodes.VERIFICATION_FAILED_ERROR:
                    strDescription = "Verification of digital signature failed.";
                    break;
                case LicensingErrorCodes.INVALID_PARAMETERS_ERROR:
                    strDescription = "Invalid parameters.";
                    break;
                case LicensingErrorCodes.SECURITY_FAILURE_ERROR:
                    strDescription = "Security check failure.";
                    break;
                case LicensingErrorCodes.INVALID_COMPUTER_ID_ERROR:
                    strDescription = "Invalid computer ID.";
                    break;
                case LicensingErrorCodes.INVALID_ACTIVATION_DATA_ERROR:
                    strDescription = "Invalid activation data.";
                    break;
                case LicensingErrorCodes.INVALID_CUSTOMER_ID_ERROR:
                    strDescription = "Unregistered customer.";
                    break;
                case LicensingErrorCodes.INVALID_PRODUCT_ID_ERROR:
                    strDescription = "Invalid product ID.";
                    break;
                case LicensingErrorCodes.INVALID_PRODUCT_OPTION_ID_ERROR:
                    strDescription = "Invalid product option ID";
                    break;
                case LicensingErrorCodes.INVALID_VERSION_ERROR:
                    strDescription = "Invalid product version.";
                    break;
                case LicensingErrorCodes.NO_ACTIVATIONS_REMAINING_ERROR:
                    strDescription = "No remaining activations.";
                    break;
                case LicensingErrorCodes.INVALID_ID_TYPE_ERROR:
                    strDescription = "Invalid product option ID type.";
                    break;
                case LicensingErrorCodes.INVALID_INSTALLATION_ID_ERROR:
                    strDescription = "Invalid installation ID.";
                    break;
                case LicensingErrorCodes.DEACTIVATED_INSTALLATION_ERROR:
                    strDescription = "Deactivated installation.";
                    break;
                case LicensingErrorCodes.INVALID_STATUS_ERROR:
                    strDescription = "Invalid license status.";
                    break;
                case LicensingErrorCodes.NO_DEACTIVATIONS_REMAINING_ERROR:
                    strDescription = "No remaining deactivations.";
                    break;
                case LicensingErrorCodes.EXPIRED_ERROR:
                    strDescription = "License ID has expired.";
                    break;
                case LicensingErrorCodes.AUTHENTICATION_ERROR:
                    strDescription = "Internal authentication failed.";
                    break;
                case LicensingErrorCodes.INVALID_IP_ERROR:
                    strDescription = "Invalid IP address detected.";
                    break;
                case LicensingErrorCodes.INVALID_SYSTEM_TIME_ERROR:
                    strDescription = "Invalid system time.";
                    break;
                case LicensingErrorCodes.NOT_ENABLED_ERROR:
                    strDescription = "License not enabled.";
                    break;
                case LicensingErrorCodes.INVALID_XML_ERROR:
                    strDescription = "Invalid XML document.";
                    break;
                case LicensingErrorCodes.PLUGIN_FAILED_ERROR:
                    strDescription = "Plug-in failed.";
                    break;
                case LicensingErrorCodes.INVALID_PLUGIN_ERROR:
                    strDescription = "Plug-in processing failed.";
                    break;
                case LicensingErrorCodes.INVALID_SESSION_ERROR:
                    strDescription = "Invalid network session.";
                    break;
                case LicensingErrorCodes.NO_NETWORK_SEATS_ERROR:
                    strDescription = "No nework seats remaining.";
                    break;
                case LicensingErrorCodes.INVALID_TRIGGER_CODES_ERROR:
                    strDescription = "Invalid trigger code data.";
                    break;
                default:
                    strDescription = "Unknown error (" + errorCode + ").";
                    break;
            }
            return strDescription;
        }
    }

    /// <summary>
    /// Registry alias that stores license text encrypted. Writes encrypt and checks decrypt with
    /// Common's pair, so both sides must use the same scheme.
    /// </summary>
    class LASLicenseWinRegAlias : LicenseWindowsRegistryAlias
    {
        /// <summary>
        /// Every argument goes to the base constructor unchanged.
        /// </summary>
        internal LASLicenseWinRegAlias(string location, AuthorEncryptionKey encryptionKey, bool useEncryption, RegistryHive root, RegistryViews registryView, string value) : base(location, encryptionKey, useEncryption, root, registryView, value) { }

        protected override bool CheckAlias(string alias) // read.
        {
            // The stored alias is decrypted first, so the base check receives plain text.
            return base.CheckAlias(Common.DecryptString(alias));
        }

        public override bool WriteAlias(string license)
        {
            // Encrypts the license before the base writes it, the reverse of CheckAlias.
            return base.WriteAlias(Common.EncryptString(license));
        }
    }
}
