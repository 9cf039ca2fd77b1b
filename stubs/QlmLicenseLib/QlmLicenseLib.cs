// Stand-in for the commercial licensing library QlmLicenseLib, which is not part of this code.
// It declares only the types and members that 002_ZenteZa calls, written from those calls, and it
// always refuses: no licence is read as valid, no computer ID, key or code is made, and nothing is
// sent anywhere. By-reference arguments are `ref` because the callers pass them with `ref`.
using System;

namespace QlmLicenseLib
{
    public enum ELicenseEngineLibrary
    {
        CommunicateWithWebService
    }

    public enum EStoreKeysTo
    {
        All
    }

    [Flags]
    public enum EStoreKeysOptions
    {
        DoNotOverwriteEmbeddedKeys = 1,
        LoadEmbeddedKeysFirst = 2
    }

    public enum ELicenseBinding
    {
        Legacy
    }

    public enum EServerErrorCode
    {
        ClientVersionDeprecated = 1
    }

    public interface ILicenseInfo
    {
    }

    public class LicenseInfo : ILicenseInfo
    {
        internal LicenseInfo(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public EServerErrorCode ServerErrorCode { get; }

        // Empty: no key was made, so the caller counts the licence as not valid.
        public string ComputerKey { get; } = "";

        public string ErrorMessage { get; }

        public string ActivationKey { get; } = "";

        public string RegisteredComputerID { get; } = "";

        public DateTime ExpiryDate { get; }

        public int MajorVersion { get; }

        public int MinorVersion { get; }

        public int ProductID { get; }
    }

    public class QlmProductProperty
    {
        public string Name { get; }

        public string Type { get; }

        public object PropValue { get; }

        public DateTime ExpiryDate { get; }

        public DateTime LastValueUpdate { get; }
    }

    public class QlmProductProperties
    {
        public QlmProductProperty[] GetProperties()
        {
            return new QlmProductProperty[0];
        }
    }

    public class QlmLicense
    {
        private const string Refusal = "Licence refused: QlmLicenseLib is a stand-in that validates no licence.";

        public string DefaultWebServiceUrl { get; set; }
        public string CommunicationEncryptionKey { get; set; }
        public string PublicKey { get; set; }
        public string RsaPublicKey { get; set; }
        public ELicenseEngineLibrary LicenseEngineLibrary { get; set; }
        public EStoreKeysTo StoreKeysLocation { get; set; }
        public EStoreKeysOptions StoreKeysOptions { get; set; }
        public bool ValidateOnServer { get; set; }
        public bool PublishAnalytics { get; set; }
        public bool EvaluationPerUser { get; set; }
        public bool EnableMultibyte { get; set; }
        public bool ExpiryDateRoundHoursUp { get; set; }
        public bool EnableSoapExtension { get; set; }
        public bool EnableClientLanguageDetection { get; set; }

        public string GetComputerID(ELicenseBinding binding)
        {
            return "";
        }

        public ILicenseInfo ReadLicenseXml(string xml, string computerId, ref string errorMessage)
        {
            errorMessage = Refusal;
            return new LicenseInfo(Refusal);
        }

        public bool ParseResults(string results, ref ILicenseInfo info, ref string message)
        {
            message = Refusal;
            return false;
        }

        public QlmProductProperties ParseProductProperties(string xml, ref string errorMessage)
        {
            errorMessage = Refusal;
            return new QlmProductProperties();
        }

        public string CreateDeactivationCode(string key, string computerId, ELicenseBinding binding)
        {
            return "";
        }

        public ILicenseInfo GetLicenseInfo(string url, string key, bool flag, ref string parsedResult, ref string response)
        {
            return null;
        }

        public bool DefineProduct(int productId, string productName, int majorVersion, int minorVersion, string encryptionKey, string guid)
        {
            return false;
        }

        /// <summary>
        /// This stub's body is empty, so response keeps the value the caller passed in; the
        /// library's ReleaseLicense contacts the license web service and puts its reply in
        /// response.
        /// </summary>
        public void ReleaseLicense(string url, string key, string computerId, ref string response)
        {
        }

        /// <summary>
        /// This stub's body is empty, so nothing is activated and response is left as passed; the
        /// library's ActivateLicense sends the key to the license web service and puts its reply in
        /// response.
        /// </summary>
        public void ActivateLicense(string url, string key, string computerId, string computerName, string version, string userData, ref string response)
        {
        }

        public bool GetLicenseFile(string url, string key, string computerKey, string computerId, ref string response)
        {
            return false;
        }
    }
}
