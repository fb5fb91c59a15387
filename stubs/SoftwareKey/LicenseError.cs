// Stand-in for the SoftwareKey Protection PLUS client SDK (com.softwarekey.Client.Licensing), which no registry serves:
// a licensing error and the error codes of the SDK and of the licence server.
using System;

namespace com.softwarekey.Client.Licensing
{
    public class LicenseError
    {
        public LicenseError(int errorNumber, Exception exception)
            : this(errorNumber, 0, exception) { }

        public LicenseError(int errorNumber, int extendedErrorNumber, Exception exception)
        {
            ErrorNumber = errorNumber;
            ExtendedErrorNumber = extendedErrorNumber;
            ErrorString = exception.Message;
        }

        public int ErrorNumber { get; private set; }

        public int ExtendedErrorNumber { get; private set; }

        public string ErrorString { get; private set; }
    }

    public static class LicensingErrorCodes
    {
        public const int INVALID_KEY_ID_ERROR = 1;
        public const int ENCRYPTION_REQUIRED_ERROR = 2;
        public const int SIGNATURE_REQUIRED_ERROR = 3;
        public const int DECRYPTION_FAILED_ERROR = 4;
        public const int VERIFICATION_FAILED_ERROR = 5;
        public const int INVALID_PARAMETERS_ERROR = 6;
        public const int SECURITY_FAILURE_ERROR = 7;
        public const int INVALID_COMPUTER_ID_ERROR = 8;
        public const int INVALID_ACTIVATION_DATA_ERROR = 9;
        public const int INVALID_CUSTOMER_ID_ERROR = 10;
        public const int INVALID_PRODUCT_ID_ERROR = 11;
        public const int INVALID_PRODUCT_OPTION_ID_ERROR = 12;
        public const int INVALID_VERSION_ERROR = 13;
        public const int NO_ACTIVATIONS_REMAINING_ERROR = 14;
        public const int INVALID_ID_TYPE_ERROR = 15;
        public const int INVALID_INSTALLATION_ID_ERROR = 16;
        public const int DEACTIVATED_INSTALLATION_ERROR = 17;
        public const int INVALID_STATUS_ERROR = 18;
        public const int NO_DEACTIVATIONS_REMAINING_ERROR = 19;
        public const int EXPIRED_ERROR = 20;
        public const int AUTHENTICATION_ERROR = 21;
        public const int INVALID_IP_ERROR = 22;
        public const int INVALID_SYSTEM_TIME_ERROR = 23;
        public const int NOT_ENABLED_ERROR = 24;
        public const int INVALID_XML_ERROR = 25;
        public const int PLUGIN_FAILED_ERROR = 26;
        public const int INVALID_PLUGIN_ERROR = 27;
        public const int INVALID_SESSION_ERROR = 28;
        public const int NO_NETWORK_SEATS_ERROR = 29;
        public const int INVALID_TRIGGER_CODES_ERROR = 30;
    }
}
