using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

namespace CommonLicenseMgrCs
{
    /// <summary>
    /// A collection of features.
    /// </summary>
    class Features
    {
        #region fields
        Dictionary<string, Feature> m_Features = new Dictionary<string, Feature>(StringComparer.OrdinalIgnoreCase);
        #endregion fields

        #region constructor
        public Features() { }
        #endregion constructor

        #region properties
        public Dictionary<string, Feature> ListFeatures
        {
            get
            {
                return m_Features;
            }
        }

        #endregion properties

        #region methods
        /// <summary>
        /// Checks status of a feature by name.
        /// </summary>
        /// <param name="featureName">Name of feature</param>
        /// <returns>Status of feature. True for enabled, False for disabled.</returns>
        public bool CheckStatus(string featureName)
        {
            return (m_Features.ContainsKey(featureName) && m_Features[featureName].Enabled);
        }

        /// <summary>
        /// Add feature
        /// </summary>
        public void AddFeature(Feature feature)
        {
            m_Features.Add(feature.name, feature);
        }

        internal static string GetDisplayName(System.Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute),
                false);

            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        internal static string GetDisplayName(string shortName)
        {
            string displayName = shortName;
            switch (shortName)
            {
                case "ADGP":
                case "AD_GP":
                    displayName = "Active Directory & Group Policy";
                    break;
                case "Exchange":
                case "EXCHANGE":
                    displayName = "Exchange Server";
                    break;
                case "ExchangeOnline":
                case "EXCHANGEONLINE":
                    displayName = "Exchange Online";
                    break;
                case "LADC":
                    displayName = "Active Directory Cleaner";
                    break;
                case "FSA":
                    displayName = "File Server";
                    break;
                case "LUPER":
                    displayName = "User Password Expiration Reminder";
                    break;
                case "SharePoint":
                case "SHAREPOINT":
                    displayName = "SharePoint Server";
                    break;
                case "SharePointOnline":
                case "SHAREPOINTONLINE":
                    displayName = "SharePoint Online";
                    break;
                case "SQL":
                    displayName = "SQL Server";
                    break;
                case "AzureAD":
                case "AzureAd":
                    displayName = "Azure Active Directory";
                    break;
                case "SkypeBusiness":
                    displayName = "Skype For Business";
                    break;
                case "AWSS3":
                    displayName = "AWS S3";
                    break;
                case "GSuite":
                    displayName = "GSuite";
                    break;
                case "DDC":
                case "Ddc":
                    displayName = "Data Discovery and Classification";
                    break;
                case "UniversalAudit":
                case "UniversalAUDIT":
                    displayName = "Universal Audit";
                    break;
                case "DDCExchange":
                case "DdcExchange":
                    displayName = "DDC Exchange";
                    break;
                case "DDCSharepoint":
                case "DDCSharePoint":
                case "DDC Sharepoint":
                case "DdcSharepoint":
                case "DdcSharePoint":
                case "Ddc Sharepoint":
                    displayName = "DDC SharePoint";
                    break;
                case "DDCOneDrive":
                case "DDCOnedrive":
                case "DDC Onedrive":
                case "DdcOnedrive":
                case "DdcOneDrive":
                case "Ddc Onedrive":
                case "Ddc OneDrive":
                    displayName = "DDC OneDrive";
                    break;
                case "DDCDropBox":
                case "DDCDropbox":
                case "DDC Dropbox":
                case "DdcDropbox":
                case "DdcDropBox":
                case "Ddc Dropbox":
                case "Ddc DropBox":
                    displayName = "DDC Dropbox";
                    break;
                case "MS Teams":
                case "MSTeams":
                    displayName = "MS Teams";
                    break;
            }

            return displayName;
        }

        internal static bool GetFeatureEnabled(XmlNode node, LASFeature feature)
        {
            bool val = false;
            if (node == null || String.IsNullOrEmpty(node.InnerXml))
            {
                return false;
            }

            XmlNode childNode = node.SelectSingleNode("Component" + feature);
            if (childNode != null && !bool.TryParse(childNode.InnerText, out val))
            {
                return false;
            }

            return val;
        }
        #endregion methods
    }

    /// <summary>
    /// Class which keeps data of a feature.
    /// </summary>
    public class Feature
    {
        #region Fields
        string m_Name = "";
        bool m_Enabled;
        long m_EnabledCount;
        bool m_bInheritExpiryDate;
        DateTime m_dtExpiryDate;
        bool m_bInheritLicenseType;
        LASLicenseType m_licenseType;
        string m_DisplayName = "";
        #endregion Fields

        #region Constructors
        public Feature(string name, bool enabled, string displayName, long enabledCount)
        {
            m_Name = name;
            m_DisplayName = displayName;
            m_Enabled = enabled;
            m_EnabledCount = enabledCount;
        }

        public Feature(string name, bool enabled, string displayName, int enabledCount, bool inheritLicenseExpiry, DateTime expiryDate, bool inheritLicenseType, LASLicenseType licenseType)
            : this(name, enabled, displayName, enabledCount)
        {
            if (!inheritLicenseExpiry && expiryDate.Equals(DateTime.MinValue))
            {
                throw new ArgumentException("Expiry date must be assigned when component is not inheriting expiry date from original license.", "expiryDate");
            }

            m_bInheritExpiryDate = inheritLicenseExpiry;
            m_dtExpiryDate = expiryDate;
            m_bInheritLicenseType = inheritLicenseType;
            m_licenseType = licenseType;
        }

        #endregion Constructors

        #region Properites
        public string name
        {
            get
            {
                return m_Name;
            }
        }

        public long EnabledCount
        {
            get
            {
                return m_EnabledCount;
            }
            set
            {
                m_EnabledCount = value;
            }
        }

        public string DisplayName
        {
            get
            { return m_DisplayName; }
            set
            { m_DisplayName = value; }
        }

        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
            }
        }

        #region License specific properties

        public bool InheritLicenseType
        {
            get
            {
                return m_bInheritLicenseType;
            }
        }

        public LASLicenseType LicenseType
        {
            get
            {
                return m_licenseType;
            }
        }

        public bool InheritExpiryDate
        {
            get
            {
                return m_bInheritExpiryDate;
            }
        }

        public DateTime ExpiryDate
        {
            get
            {
                return m_dtExpiryDate;
            }
        }

        #endregion License specific properties
        #endregion Properites
    }
}
