// Stand-in for the SoftwareKey Protection PLUS client SDK (com.softwarekey.Client.Licensing), which no registry serves:
// a licence, kept as one line of XML signed with HMAC-SHA256 under the author's key, and the activation and refresh
// requests and replies it exchanges with the licence server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseFileService;

namespace com.softwarekey.Client.Licensing
{
    public class Product
    {
        public int ProductID { get; set; }
    }

    public class Customer
    {
        public string CompanyName { get; set; } = "";

        public string FirstName { get; set; } = "";

        public string LastName { get; set; } = "";
    }

    public class License
    {
        private readonly AuthorEncryptionKey m_EncryptionKey;
        private readonly string m_ProductVersion;
        private readonly List<SystemIdentifierAlgorithm> m_Algorithms;
        private string m_SessionCode = Guid.NewGuid().ToString("N");

        // This stand-in always checks the signature and the product, whatever the two flags say.
        public License(AuthorEncryptionKey encryptionKey, bool verifySignature, bool checkProduct, int productId, string productVersion, List<SystemIdentifierAlgorithm> algorithms)
        {
            m_EncryptionKey = encryptionKey;
            ThisProductID = productId;
            m_ProductVersion = productVersion;
            m_Algorithms = algorithms;
        }

        public int ThisProductID { get; private set; }

        public Product Product { get; } = new Product();

        public Customer Customer { get; } = new Customer();

        public int LicenseID { get; protected set; }

        public string InstallationID { get; protected set; } = "";

        public string InstallationName { get; protected set; } = "";

        public DateTime EffectiveStartDate { get; protected set; }

        public DateTime EffectiveEndDate { get; protected set; }

        public DateTime SignatureDate { get; protected set; }

        public int UserDefinedNumber1 { get; protected set; }

        public string LicenseCustomData { get; protected set; } = "";

        public List<SystemIdentifier> AuthorizedIdentifiers { get; protected set; } = new List<SystemIdentifier>();

        public List<SystemIdentifier> CurrentIdentifiers
        {
            get { return m_Algorithms.SelectMany(algorithm => algorithm.GetIdentifiers()).ToList(); }
        }

        public LicenseError LastError { get; protected set; }

        /// <summary>Takes the fields of a licence signed under the key for this product; else sets LastError and keeps them.</summary>
        public virtual bool Load(string licenseText)
        {
            XElement license = Verify(m_EncryptionKey, licenseText);
            if (license == null)
                return Fail(LicensingErrorCodes.VERIFICATION_FAILED_ERROR, "The licence is not signed with this product's key.");
            if ((int)license.Attribute("ProductID") != ThisProductID)
                return Fail(LicensingErrorCodes.INVALID_PRODUCT_ID_ERROR, "The licence is for another product.");

            Product.ProductID = (int)license.Attribute("ProductID");
            LicenseID = (int)license.Attribute("LicenseID");
            InstallationID = Text(license, "InstallationID");
            InstallationName = Text(license, "InstallationName");
            EffectiveStartDate = (DateTime)license.Attribute("EffectiveStartDate");
            EffectiveEndDate = (DateTime)license.Attribute("EffectiveEndDate");
            SignatureDate = (DateTime)license.Attribute("SignatureDate");
            UserDefinedNumber1 = (int)license.Attribute("UserDefinedNumber1");
            LicenseCustomData = Text(license, "LicenseCustomData");
            Customer.CompanyName = Text(license, "CompanyName");
            Customer.FirstName = Text(license, "FirstName");
            Customer.LastName = Text(license, "LastName");
            AuthorizedIdentifiers = license.Elements("Identifier")
                .Select(identifier => new SystemIdentifier((string)identifier.Attribute("Name"), Text(identifier, "Value"))).ToList();
            return true;
        }

        public bool LoadFile(string path)
        {
            return Load(File.ReadAllText(path));
        }

        /// <summary>The signed licence text of the current fields. Text is kept in base64, so the line is printable ASCII.</summary>
        protected string ToText()
        {
            XElement license = new XElement("License",
                new XAttribute("ProductID", Product.ProductID),
                new XAttribute("LicenseID", LicenseID),
                new XAttribute("InstallationID", Base64(InstallationID)),
                new XAttribute("InstallationName", Base64(InstallationName)),
                new XAttribute("EffectiveStartDate", EffectiveStartDate),
                new XAttribute("EffectiveEndDate", EffectiveEndDate),
                new XAttribute("SignatureDate", SignatureDate),
                new XAttribute("UserDefinedNumber1", UserDefinedNumber1),
                new XAttribute("LicenseCustomData", Base64(LicenseCustomData)),
                new XAttribute("CompanyName", Base64(Customer.CompanyName)),
                new XAttribute("FirstName", Base64(Customer.FirstName)),
                new XAttribute("LastName", Base64(Customer.LastName)),
                IdentifierElements(AuthorizedIdentifiers));
            license.Add(new XAttribute("Signature", m_EncryptionKey.Sign(license.ToString(SaveOptions.DisableFormatting))));
            return license.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The licence's element when the text is a licence signed under the key; else null.</summary>
        internal static XElement Verify(AuthorEncryptionKey encryptionKey, string licenseText)
        {
            try
            {
                XElement license = XElement.Parse(licenseText);
                XAttribute signature = license.Attribute("Signature");
                signature.Remove();
                bool signed = license.Name == "License" && signature.Value == encryptionKey.Sign(license.ToString(SaveOptions.DisableFormatting));
                return signed ? license : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetActivationInstallationLicenseFileRequest(int licenseId, string password)
        {
            return Request("ActivateInstallationLicenseFile", new XAttribute("LicenseID", licenseId), new XAttribute("Password", password));
        }

        public string GetLicenseRefreshRequest()
        {
            return Request("RefreshLicense", new XAttribute("LicenseID", LicenseID));
        }

        public bool ActivateInstallationLicenseFile(int licenseId, string password, ref string licenseFile)
        {
            using (XmlActivationService service = new XmlActivationService())
                return ProcessActivateInstallationLicenseFileResponse(
                    service.ActivateInstallationLicenseFile(GetActivationInstallationLicenseFileRequest(licenseId, password)), ref licenseFile);
        }

        public bool RefreshLicense(XmlLicenseFileService service, ref string licenseFile)
        {
            return ProcessLicenseRefreshResponse(service.RefreshLicense(GetLicenseRefreshRequest()), ref licenseFile);
        }

        public bool ProcessActivateInstallationLicenseFileResponse(string response, ref string licenseFile)
        {
            return ProcessResponse(response, ref licenseFile);
        }

        public bool ProcessLicenseRefreshResponse(string response, ref string licenseFile)
        {
            return ProcessResponse(response, ref licenseFile);
        }

        public void ResetSessionCode()
        {
            m_SessionCode = Guid.NewGuid().ToString("N");
        }

        private string Request(string name, params XAttribute[] attributes)
        {
            return new XElement(name, attributes,
                new XAttribute("ProductID", ThisProductID),
                new XAttribute("ProductVersion", m_ProductVersion),
                new XAttribute("InstallationID", InstallationID),
                new XAttribute("SessionCode", m_SessionCode),
                IdentifierElements(CurrentIdentifiers)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>A refusal sets LastError; a grant hands on the licence it carries.</summary>
        private bool ProcessResponse(string response, ref string licenseFile)
        {
            XElement reply = null;
            try { reply = XElement.Parse(response); }
            catch (Exception) { }
            if (reply == null || reply.Name != "Reply" || reply.Attribute("ResultCode") == null)
                return Fail(LicensingErrorCodes.INVALID_XML_ERROR, "The text is not a reply of the licence server.");

            int resultCode = (int)reply.Attribute("ResultCode");
            if (resultCode != 0)
                return Fail(resultCode, (string)reply.Attribute("Message"));

            licenseFile = (string)reply.Attribute("LicenseFile");
            return true;
        }

        private bool Fail(int errorCode, string message)
        {
            LastError = new LicenseError(errorCode, errorCode, new Exception(message));
            return false;
        }

        private static IEnumerable<XElement> IdentifierElements(List<SystemIdentifier> identifiers)
        {
            return identifiers.Select(identifier =>
                new XElement("Identifier", new XAttribute("Name", identifier.Name), new XAttribute("Value", Base64(identifier.Value))));
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static string Text(XElement element, string name)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String((string)element.Attribute(name)));
        }
    }

    public class WritableLicense : License
    {
        public WritableLicense(AuthorEncryptionKey encryptionKey, bool verifySignature, bool checkProduct, int productId, string productVersion, List<SystemIdentifierAlgorithm> algorithms)
            : base(encryptionKey, verifySignature, checkProduct, productId, productVersion, algorithms) { }

        public List<LicenseAlias> Aliases { get; } = new List<LicenseAlias>();

        public new DateTime EffectiveEndDate
        {
            get { return base.EffectiveEndDate; }
            set { base.EffectiveEndDate = value; }
        }

        public new string LicenseCustomData
        {
            get { return base.LicenseCustomData; }
            set { base.LicenseCustomData = value; }
        }

        public void AddAlias(LicenseAlias alias)
        {
            Aliases.Add(alias);
        }

        public void CheckAliases(out int mirrored, out int missing)
        {
            mirrored = 0;
            missing = 0;
            foreach (LicenseAlias alias in Aliases)
            {
                if (alias.CheckAlias())
                    mirrored++;
                else
                    missing++;
            }
        }

        /// <summary>Signs the current fields and writes them to every alias; an alias that throws is not written.</summary>
        /// <param name="overwrite">Every alias is overwritten in either form.</param>
        public void WriteAliases(out int written, out int total, bool overwrite = true)
        {
            string license = Sign();
            written = 0;
            total = Aliases.Count;
            foreach (LicenseAlias alias in Aliases)
            {
                try
                {
                    if (alias.WriteAlias(license))
                        written++;
                }
                catch (Exception) { }
            }
        }

        public void WriteAliasToLicenseFile(LicenseAlias alias, string path)
        {
            File.WriteAllText(path, alias.Contents);
        }

        public bool WriteLicenseFile(string path)
        {
            File.WriteAllText(path, Sign());
            return true;
        }

        /// <summary>The licence text signed now, authorized for this computer's identifiers.</summary>
        private string Sign()
        {
            SignatureDate = DateTime.UtcNow;
            AuthorizedIdentifiers = CurrentIdentifiers;
            return ToText();
        }
    }
}
