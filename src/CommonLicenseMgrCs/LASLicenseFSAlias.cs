using System;
using System.IO;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Utils;

namespace CommonLicenseMgrCs
{
    class LASLicenseFSAlias : LicenseFileSystemAlias
    {
        internal LASLicenseFSAlias(string location, AuthorEncryptionKey encryptionKey, bool useEncryption)
            : base(location, encryptionKey, useEncryption) { }

        public override bool CheckAlias()
        {
            bool aliasFileExists = false;
            string file_contents = String.Empty;
            try
            {
                aliasFileExists = File.Exists(this.Location);
                if (aliasFileExists)
                {
                    file_contents = Common.DecryptString(File.ReadAllText(this.Location));
                }
            }
            catch { }

            return (aliasFileExists && base.CheckAlias(file_contents));
        }

        public override bool WriteAlias(string license)
        {
            string path = this.Location;
            string folderPath = path.Substring(0, path.LastIndexOf('\\'));
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return base.WriteAlias(Common.EncryptString(license));
        }
    }
}
