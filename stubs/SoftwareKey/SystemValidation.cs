// Stand-in for the SoftwareKey Protection PLUS client SDK (com.softwarekey.Client.Licensing), which no registry serves:
// the system validations, and the identifiers of this computer that a licence is authorized for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace com.softwarekey.Client.Licensing
{
    public abstract class SystemValidation
    {
        public LicenseError LastError { get; protected set; }

        public abstract bool Validate();

        protected bool Fail(int errorCode, string message)
        {
            LastError = new LicenseError(errorCode, errorCode, new Exception(message));
            return false;
        }
    }

    /// <summary>Fails when the clock reads earlier than the last write of this SDK's own file.</summary>
    public class SystemClockValidation : SystemValidation
    {
        public override bool Validate()
        {
            return DateTime.UtcNow >= File.GetLastWriteTimeUtc(typeof(SystemClockValidation).Assembly.Location)
                || Fail(LicensingErrorCodes.INVALID_SYSTEM_TIME_ERROR, "The system clock has been set back.");
        }
    }

    public class LicenseProductValidation : SystemValidation
    {
        private readonly License m_License;
        private readonly int m_ProductID;

        public LicenseProductValidation(License license, int productId)
        {
            m_License = license;
            m_ProductID = productId;
        }

        public override bool Validate()
        {
            return m_License.Product.ProductID == m_ProductID
                || Fail(LicensingErrorCodes.INVALID_PRODUCT_ID_ERROR, "The licence is for another product.");
        }
    }

    public class SystemIdentifierValidation : SystemValidation
    {
        private readonly List<SystemIdentifier> m_Authorized;
        private readonly List<SystemIdentifier> m_Current;
        private readonly int m_MatchesRequired;

        /// <param name="matchesRequired">How many current identifiers must be authorized; -1 for all of them.</param>
        public SystemIdentifierValidation(List<SystemIdentifier> authorized, List<SystemIdentifier> current, int matchesRequired = 1)
        {
            m_Authorized = authorized;
            m_Current = current;
            m_MatchesRequired = matchesRequired;
        }

        public override bool Validate()
        {
            int matches = m_Current.Count(c => m_Authorized.Any(a => a.Name == c.Name && a.Value == c.Value));
            return matches >= (m_MatchesRequired < 0 ? m_Current.Count : m_MatchesRequired)
                || Fail(LicensingErrorCodes.INVALID_COMPUTER_ID_ERROR, "The licence is authorized for another computer.");
        }
    }

    public class SystemIdentifier
    {
        public SystemIdentifier(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    public abstract class SystemIdentifierAlgorithm
    {
        public abstract List<SystemIdentifier> GetIdentifiers();
    }

    /// <summary>Identifies this computer by its name.</summary>
    public class ComputerNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        public override List<SystemIdentifier> GetIdentifiers()
        {
            return new List<SystemIdentifier>() { new SystemIdentifier("ComputerName", Environment.MachineName) };
        }
    }
}
