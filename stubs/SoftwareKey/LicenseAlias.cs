// Stand-in for the SoftwareKey Protection PLUS client SDK (com.softwarekey.Client.Licensing), which no registry serves:
// the aliases, copies of the licence kept in a file or in a registry value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using com.softwarekey.Client.Utils;
using Microsoft.Win32;

namespace com.softwarekey.Client.Licensing
{
    public abstract class LicenseAlias
    {
        private readonly AuthorEncryptionKey m_EncryptionKey;

        // The text is stored as it is given: the callers encrypt it themselves, whatever useEncryption says.
        protected LicenseAlias(string location, AuthorEncryptionKey encryptionKey, bool useEncryption)
        {
            Location = location;
            m_EncryptionKey = encryptionKey;
        }

        public string Location { get; private set; }

        /// <summary>The signature date of the licence found when last checked (MinValue when none), or the time it was last written.</summary>
        public DateTime LastUpdated { get; protected set; }

        /// <summary>The text stored at the location now, "" when there is none.</summary>
        public abstract string Contents { get; }

        public virtual bool CheckAlias()
        {
            return CheckAlias(Contents);
        }

        protected virtual bool CheckAlias(string license)
        {
            XElement verified = License.Verify(m_EncryptionKey, license);
            LastUpdated = verified == null ? DateTime.MinValue : (DateTime)verified.Attribute("SignatureDate");
            return verified != null;
        }

        public virtual bool WriteAlias(string license)
        {
            Store(license);
            LastUpdated = DateTime.UtcNow;
            return true;
        }

        protected abstract void Store(string license);

        public abstract bool DeleteAlias();

        /// <summary>The alias last updated; the first when all are equal.</summary>
        public static LicenseAlias GetMostCurrentAlias(List<LicenseAlias> aliases)
        {
            LicenseAlias mostCurrent = aliases[0];
            foreach (LicenseAlias alias in aliases)
            {
                if (alias.LastUpdated > mostCurrent.LastUpdated)
                    mostCurrent = alias;
            }
            return mostCurrent;
        }
    }

    public class LicenseFileSystemAlias : LicenseAlias
    {
        public LicenseFileSystemAlias(string location, AuthorEncryptionKey encryptionKey, bool useEncryption)
            : base(location, encryptionKey, useEncryption) { }

        public override string Contents
        {
            get { return File.Exists(Location) ? File.ReadAllText(Location) : ""; }
        }

        protected override void Store(string license)
        {
            File.WriteAllText(Location, license);
        }

        public override bool DeleteAlias()
        {
            File.Delete(Location);
            return true;
        }
    }

    public enum RegistryViews
    {
        Default = RegistryView.Default
    }

    public class LicenseWindowsRegistryAlias : LicenseAlias
    {
        private readonly RegistryHive m_Root;
        private readonly RegistryViews m_RegistryView;
        private readonly string m_Value;

        public LicenseWindowsRegistryAlias(string location, AuthorEncryptionKey encryptionKey, bool useEncryption, RegistryHive root, RegistryViews registryView, string value)
            : base(location, encryptionKey, useEncryption)
        {
            m_Root = root;
            m_RegistryView = registryView;
            m_Value = value;
        }

        public override string Contents
        {
            get
            {
                using (RegistryKey key = OpenBaseKey().OpenSubKey(Location))
                    return key == null ? "" : Convert.ToString(key.GetValue(m_Value, ""));
            }
        }

        protected override void Store(string license)
        {
            using (RegistryKey key = OpenBaseKey().CreateSubKey(Location))
                key.SetValue(m_Value, license);
        }

        public override bool DeleteAlias()
        {
            using (RegistryKey key = OpenBaseKey().OpenSubKey(Location, true))
            {
                if (key != null)
                    key.DeleteValue(m_Value, false);
            }
            return true;
        }

        private RegistryKey OpenBaseKey()
        {
            return RegistryKey.OpenBaseKey(m_Root, (RegistryView)m_RegistryView);
        }
    }
}
