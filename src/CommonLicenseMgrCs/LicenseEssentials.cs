using System;
using System.Collections.Generic;
using System.Linq;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Utils;
using Microsoft.Win32;

namespace CommonLicenseMgrCs
{
    /// <summary>
    /// Licensing settings of the LAS product: its key, product, evaluation, refresh frequencies, callers and license copies.
    /// </summary>
    internal static class LicenseEssentials
    {
        internal static readonly AuthorEncryptionKey EncryptionKey = new AuthorEncryptionKey("SysazoAuditor Suite License");

        internal static readonly int ProductID = 1;

        internal static readonly string ProductVersion = "1.0";

        internal static readonly List<SystemIdentifierAlgorithm> SystemIdentifierAlgos = new List<SystemIdentifierAlgorithm>() { new ComputerNameIdentifierAlgorithm() };

        /// <summary>
        /// Evaluation duration (days).
        /// </summary>
        internal static readonly int EvaluationPeriod = 7;

        internal static readonly bool RefreshLicenseAlwaysRequired = false;

        /// <summary>
        /// Days after which a license refresh is attempted, and required; 0 for never.
        /// </summary>
        internal static readonly int RefreshLicenseAttemptFrequency = 0;

        internal static readonly int RefreshLicenseRequireFrequency = 0;

        /// <summary>
        /// Checks that the caller is a component of the suite and gives a salt.
        /// </summary>
        internal static bool Caller(string callerId, string callerSalt)
        {
            return Enum.GetNames(typeof(LASFeature)).Contains(callerId) && !String.IsNullOrEmpty(callerSalt);
        }

        /// <summary>
        /// A new list of the license copies each time: the default license file first.
        /// </summary>
        internal static List<LicenseAlias> LicenseCopyLocations
        {
            get
            {
                return new List<LicenseAlias>()
                {
                    new LASLicenseFSAlias(LASLicCopy.DefaultLicenseLocation, EncryptionKey, false),
                    new LASLicenseFSAlias(LASLicCopy.ProgDataLicLocation, EncryptionKey, false),
                    new LASLicenseFSAlias(LASLicCopy.ReserveLicLocation, EncryptionKey, false),
                    new LASLicenseWinRegAlias(LASLicCopy.DefaultLicenseReg, EncryptionKey, false, RegistryHive.LocalMachine, RegistryViews.Default, LASLicCopy.DefaultLicenseRegValue),
                    new LASLicenseWinRegAlias(LASLicCopy.ReserveLicenseReg, EncryptionKey, false, RegistryHive.ClassesRoot, RegistryViews.Default, LASLicCopy.ReserveLicenseRegValue)
                };
            }
        }
    }
}
