/*
 * Manages licenses kept as XML files on this device, on top of a single QlmLicense engine
 * instance. Offline activation and release start from an HTML request page whose leading comment
 * carries the copy count, activation ID and deactivation code. A server round trip turns that
 * request into license XML, and loading the response stores it as the activation key plus ".cxl"
 * in the storage folder. Reading walks every such file, loads the product's public keys from an
 * XML file beside the assembly, and checks the license against this computer's legacy-bound ID.
 * Each surviving product property becomes a FeatureInfo, and per-feature counts summed from that
 * list are cached for eight hours.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using QlmLicenseLib;

using static System.DateTime;
using static Microsoft.VisualBasic.CompilerServices.Operators;
using static Microsoft.VisualBasic.CompilerServices.Conversions;
using static Microsoft.VisualBasic.CompilerServices.ProjectData;
using static Microsoft.VisualBasic.CompilerServices.Utils;
using static Microsoft.VisualBasic.Information;
using static Microsoft.VisualBasic.Interaction;
using static Microsoft.VisualBasic.DateAndTime;

namespace ZenteZa
{
    /// <summary>
    /// Owns one engine, one cache and one storage folder per instance; the engine's public keys are
    /// overwritten by every license read, so reads depend on the order of earlier reads.
    /// </summary>
    public class MimevexLicenseManager
    {
        /// <summary>
        /// Folder holding the .cxl license files, fixed once in the constructor and created there
        /// if absent.
        /// </summary>
        private readonly string m_StorageLocation;
        /// <summary>
        /// Per-feature license counts keyed by feature name, filled by
        /// GetNumberOfAvailableLicenses.
        /// </summary>
        private readonly MemoryCache m_Cache;
        private readonly ILogger m_Logger;
        /// <summary>
        /// Shared engine used for reading, parsing, activation and release; SetKeys changes its
        /// keys before each file is read.
        /// </summary>
        private readonly QlmLicense m_LicenseManager;
        private bool _LogEnabled;

        /// <summary>
        /// With no logger every Log call is silently dropped, whatever LogEnabled says.
        /// </summary>
        public MimevexLicenseManager()
            : this(null)
        {
        }

        public MimevexLicenseManager(ILogger logger)
        {
            m_StorageLocation = string.Empty;
            m_Cache = new MemoryCache("LicenseCache", null);
            m_LicenseManager = new QlmLicense();
            LogEnabled = true;
            m_Logger = logger;
            // The engine is set up to talk to the licensing web service, store keys to all
            // locations and prefer embedded keys; server validation and analytics are switched
            // off.
            m_LicenseManager.DefaultWebServiceUrl = "http://licensing-uat.example/QlmLicenseServer/qlmservice.asmx";
            m_LicenseManager.LicenseEngineLibrary = ELicenseEngineLibrary.CommunicateWithWebService;
            m_LicenseManager.CommunicationEncryptionKey = "{COMMUNICATION-ENCRYPTION-KEY}";
            m_LicenseManager.StoreKeysLocation = EStoreKeysTo.All;
            m_LicenseManager.StoreKeysOptions = EStoreKeysOptions.DoNotOverwriteEmbeddedKeys | EStoreKeysOptions.LoadEmbeddedKeysFirst;
            m_LicenseManager.ValidateOnServer = false;
            m_LicenseManager.PublishAnalytics = false;
            m_LicenseManager.EvaluationPerUser = true;
            m_LicenseManager.EnableMultibyte = true;
            m_LicenseManager.ExpiryDateRoundHoursUp = true;
            m_LicenseManager.EnableSoapExtension = true;
            m_LicenseManager.EnableClientLanguageDetection = true;

            // If no LicenseStorageLocation is defined use the "CommonDocuments" instead
            if (CompareString(My.MySettingsProperty.Settings.LicenseStorageLocation, string.Empty, false) == 0)
            {
                // Fallback path: throws if CommonDocuments resolves to an empty or blank path,
                // because no storage folder could be built from it.
                if (CompareString(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments).Trim(), string.Empty, false) == 0)
                    throw new DirectoryNotFoundException(string.Format("CommonDocuments folder is not set in environment for {0}", Environment.UserName));

                m_StorageLocation = string.Format("{0}\\Contoso Works\\CLS", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            }
            else
            {
                m_StorageLocation = My.MySettingsProperty.Settings.LicenseStorageLocation;
            }

            // The folder is created up front so later GetFiles calls and license writes do not
            // fail on a missing directory.
            var storageLocationDir = new DirectoryInfo(m_StorageLocation);
            if (!storageLocationDir.Exists)
                storageLocationDir.Create();
            
            Log("ZenteZa successfully initialized.", LogLevel.Debug);
        }

        public string TrustedStorageLocation
        {
            get
            {
                return m_StorageLocation;
            }
        }

        /// <summary>
        ///   Returns the name of this system, including the ComputerID
        /// </summary>
        public string DeviceName
        {
            get
            {
                // Combines the local host name with the legacy computer ID, giving text such as
                // "HOST (ID)".
                return string.Format("{0} ({1})", Dns.GetHostEntry("").HostName, m_LicenseManager.GetComputerID(ELicenseBinding.Legacy));
            }
        }

        public bool LogEnabled
        {
            get
            {
                return _LogEnabled;
            }
            set
            {
                _LogEnabled = value;
            }
        }

        /// <summary>
        ///   Returns the count of the available licenses of a feature
        /// </summary>
        public int GetNumberOfAvailableLicenses(string featureName)
        {
            // Stays 0 when no license file lists the feature.
            int numberOfLicenses = default;
            var t1 = DateAndTime.Now;
            List<FeatureInfo> result;
            // A null result means a cache miss; the boxed integer is read back on a hit.
            var itemFromCache = RuntimeHelpers.GetObjectValue(m_Cache.Get(featureName, null));
            if (IsNothing(RuntimeHelpers.GetObjectValue(itemFromCache)))
            {
                // A miss triggers a full scan of all license files, which is far slower than a
                // hit.
                result = GetLicenseOverview();
                foreach (var item in result)
                {
                    // Matching is case-sensitive. An entry with a null InstallCount sets the
                    // running total to 1; otherwise its count is added, so entries of 2 and 3 give
                    // 5.
                    if (CompareString(item.FeatureName, featureName, false) == 0)
                        if (IsNothing(item.InstallCount))
                            numberOfLicenses = 1;
                        else
                            numberOfLicenses += item.InstallCount.GetValueOrDefault();
                }

                var expTime = DateAndTime.Now.AddHours(8);
                Log(string.Format("Adding Item {0} (Value = {1}, ExpiryTime = {2}) to Cache.", featureName,
                    numberOfLicenses, expTime), LogLevel.Debug);
                // A result of 0 is cached as well, so a license loaded later is not counted for
                // this feature until the entry expires eight hours after it was added.
                m_Cache.Add(featureName, numberOfLicenses, expTime);
            }
            else
            {
                numberOfLicenses = ToInteger(itemFromCache);
            }

            // Logs elapsed milliseconds and whether the value came from the cache.
            Log(
                Conversions.ToString(ConcatenateObject(
                    ConcatenateObject($"GetNumberOfAvailableLicenses for {featureName} took {DateAndTime.Now.Subtract(t1).TotalMilliseconds} ms [",
                        IIf(IsNothing(RuntimeHelpers.GetObjectValue(itemFromCache)), "cache miss", "cache hit")),
                    $"] (Result = {numberOfLicenses})")), LogLevel.Debug);

            return numberOfLicenses;
        }

        /// <summary>
        ///   Returns the list of the licenses
        /// </summary>
        public List<FeatureInfo> GetLicenseOverview()
        {
            // Collects one FeatureInfo per valid, unexpired, enabled property across all files.
            var results = new List<FeatureInfo>();
            var clsLocationDi = new DirectoryInfo(m_StorageLocation);
            // Activation keys already seen in this scan, used to report duplicates.
            var processedActivationKeys = new List<string>();
            // Only .cxl files directly in the storage folder are read; subfolders are ignored.
            var files = clsLocationDi.GetFiles("*.cxl");
            for (int i = 0; i < files.Length; i++)
            {
                var fi = files[i];
                using (var sr = fi.OpenText())
                {
                    var xmlResponse = sr.ReadToEnd();
                    LicenseInfo licenseInfo;
                    string strInfo = "";
                    string strReport = "";
                    // Must run before ReadLicenseXml so the engine holds the public keys of this
                    // file's product.
                    SetKeys(xmlResponse);
                    licenseInfo =
                        (LicenseInfo)m_LicenseManager.ReadLicenseXml(xmlResponse,
                            m_LicenseManager.GetComputerID(QlmLicenseLib.ELicenseBinding.Legacy), ref strInfo);

                    // A server error code or an empty computer key means the file is not usable;
                    // it is only logged and skipped.
                    if (licenseInfo.ServerErrorCode != 0 | CompareString(licenseInfo.ComputerKey, "", false) == 0)
                    {
                        if (CompareString(licenseInfo.ComputerKey, "", false) == 0)
                        {
                            Log($"DormeliaLicenseInfo.ComputerKey is empty for file: {fi.FullName}, DormeliaLicenseInfo.ServerErrorCode = {licenseInfo.ServerErrorCode}, DormeliaLicenseInfo.ErrorMessage = {licenseInfo.ErrorMessage}", LogLevel.Warning);
                            if (strInfo.Length > 0)
                                Log(strInfo, LogLevel.Warning);
                        }
                        else
                        {
                            // ParseResults builds a readable report from the engine's info text
                            // for the warning log.
                            ILicenseInfo parsedInfo = licenseInfo;
                            m_LicenseManager.ParseResults(strInfo, ref parsedInfo, ref strReport);
                            licenseInfo = (LicenseInfo)parsedInfo;
                            Log(strReport, LogLevel.Warning);
                        }
                    }
                    else if (CompareString(fi.Name, licenseInfo.ActivationKey + ".cxl", false) == 0)
                    {
                        if (!processedActivationKeys.Contains(licenseInfo.ActivationKey))
                        {
                            // Make sure file is assigned to correct computer
                            if (CompareString(licenseInfo.RegisteredComputerID, m_LicenseManager.GetComputerID(ELicenseBinding.Legacy), false) == 0)
                            {
                                
                                // strInfo is reused here; any message from property parsing causes
                                // the whole file to be skipped after logging.
                                var pp = (QlmProductProperties)m_LicenseManager.ParseProductProperties(xmlResponse, ref strInfo);
                                if (CompareString(strInfo, "", false) != 0)
                                    Log(strInfo, LogLevel.Warning);
                                else
                                {
                                    foreach (var prop in pp.GetProperties())
                                    {
                                        // Mapped count: null means not counted (string properties
                                        // and bool "True"), 0 means disabled (any other bool
                                        // value), and int properties use their own value.
                                        int? fPropertyValue;
                                        if (CompareString(prop.Type, "string", false) == 0)
                                            fPropertyValue = null;
                                        else if (CompareString(prop.Type, "bool", false) == 0)
                                            fPropertyValue = (int?)IIf(
                                                 ConditionalCompareObjectEqual(prop.PropValue, "True", false),
                                                 null, 0);
                                        else if (CompareString(prop.Type, "int", false) == 0)
                                            fPropertyValue = (int?)prop.PropValue;
                                        else
                                        {
                                            // An unknown property type throws and aborts the whole
                                            // overview, not just this file.
                                            throw new NotImplementedException(string.Format("Type {0} not implemented!",
                                                prop.Type));
                                        }

                                        // The later of the license's and the property's expiry
                                        // wins; if the property has none (MinValue), a set license
                                        // expiry is used.
                                        DateTime? expiryDate = prop.ExpiryDate;
                                        if (licenseInfo.ExpiryDate > prop.ExpiryDate)
                                            expiryDate = licenseInfo.ExpiryDate;

                                        bool featureIsExpired;
                                        // MinValue on both means no expiry, reported as a null
                                        // ExpiryDate and never expired.
                                        if (expiryDate == DateTime.MinValue)
                                        {
                                            expiryDate = null;
                                            featureIsExpired = false;
                                        }
                                        else
                                        {
                                            featureIsExpired = DateAndTime.Now > expiryDate.Value;
                                        }

                                        // A feature is kept only if it is uncounted or has a
                                        // positive count and is not expired; for example a bool
                                        // "False" (0) or an int 0 is dropped without any log.
                                        if ((fPropertyValue is null || fPropertyValue > 0) && !featureIsExpired)
                                        {
                                            // Version text joins the license's major and minor
                                            // numbers, e.g. 3 and 1 give "3.1".
                                            results.Add(new FeatureInfo(prop.Name, licenseInfo.MajorVersion + "." + licenseInfo.MinorVersion, fPropertyValue, prop.LastValueUpdate, fi.CreationTime, expiryDate));
                                        }
                                        else
                                        {
                                            // Only expired features are logged; disabled ones are
                                            // dropped quietly.
                                            if (featureIsExpired)
                                                Log(string.Format("Expired Feature ignored: {0} ExpiryDate: {1}, count: {2}", prop.Name, expiryDate, fPropertyValue),
                                                    LogLevel.Debug);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A file registered to another computer is skipped but still
                                // counts as processed.
                                Log($"RegisteredComputerID {licenseInfo.RegisteredComputerID} does not match ID {m_LicenseManager.GetComputerID(ELicenseBinding.Legacy)}! File: {fi.FullName}", LogLevel.Warning);
                            }

                            // Recorded even after a computer-ID mismatch, so any later file with
                            // the same key is reported as a duplicate.
                            processedActivationKeys.Add(licenseInfo.ActivationKey);
                        }
                        else
                        {
                            Log($"Duplicated activation Key in CLS Folder: {licenseInfo.ActivationKey}", LogLevel.Warning);
                        }
                    }
                    else
                    {
                        Log($"Filename {fi.Name} != activation Key {licenseInfo.ActivationKey}!", LogLevel.Warning);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Sets the engine's PublicKey and RsaPublicKey for the product named in the given license
        /// XML; throws if that XML has no productName.
        /// </summary>
        private void SetKeys(string licenseStringXml)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(licenseStringXml);
            XmlNode xmlPubKeyNode = xmlDoc.SelectSingleNode("/QuickLicenseManager/productName");
            if (IsNothing(xmlPubKeyNode))
                throw new ZenteZaException("productName not found in License XML file!");

            string productName = xmlPubKeyNode.InnerText;
            // The product list is looked up in the folder of the executing assembly; the Uri round
            // trip turns the location into a local file path.
            string path = new Uri(Assembly.GetExecutingAssembly().Location).LocalPath;
            // DormeliaProducts.xml is read from the folder of the executing assembly on every call. A
            // missing file throws.
            var fi = new FileInfo(Path.Combine(Path.GetDirectoryName(path), "DormeliaProducts.xml"));
            // The product file is read and parsed again on every call, once per license file
            // during a scan.
            string xmlResponse = "";
            using (var sr = fi.OpenText())
            {
                xmlResponse = sr.ReadToEnd();
            }

            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlResponse);
            // Looks up the product entry whose Name equals the license's product name.
            xmlPubKeyNode = xmlDoc.SelectSingleNode(string.Format("/DormeliaProducts/Product[Name='{0}']/PublicKey", productName));
            if (IsNothing(xmlPubKeyNode))
            {
                // When a key is missing only a warning is logged, and the engine keeps whatever
                // key an earlier call set.
                Log(string.Format("PublicKey for {0} not found in DormeliaProducts.xml!", productName), LogLevel.Warning);
            }
            else
            {
                m_LicenseManager.PublicKey = xmlPubKeyNode.InnerText;
            }

            xmlPubKeyNode = xmlDoc.SelectSingleNode(string.Format("/DormeliaProducts/Product[Name='{0}']/RsaPublicKey", productName));
            if (IsNothing(xmlPubKeyNode))
            {
                Log(string.Format("RsaPublicKey for {0} not found in DormeliaProducts.xml!", productName), LogLevel.Warning);
            }
            else
            {
                m_LicenseManager.RsaPublicKey = xmlPubKeyNode.InnerText;
            }
        }

        /// <summary>
        ///   Create a capability request that normally has to be send to the ZenteZa Server
        /// </summary>
        public void CreateCapabilityRequest(string activationId, int numberOfCopies, ref byte[] requestBuffer, bool useUatSystem = false)
        {
            // Hyphens are stripped, so "AB-CD" is used as "ABCD" for both the file name and the
            // request.
            activationId = activationId.Replace("-", "");
            // GetLicenseFilePath throws for IDs that would resolve outside the storage folder.
            var file = new FileInfo(GetLicenseFilePath(activationId));
            // An existing local license file is removed whether the request activates or releases.
            if (file.Exists)
                file.Delete();
            else
            {
                // A release (0 copies) needs an installed license file; activation does not.
                if (numberOfCopies == 0)
                    throw new ZenteZaException(string.Format("Can't uninstall License {0} - Key not found!", activationId));
            }

            // The deactivation code is built for this computer's legacy-bound ID and goes into
            // both the request comment and the release link.
            var deactivationCode = m_LicenseManager.CreateDeactivationCode(activationId, m_LicenseManager.GetComputerID(ELicenseBinding.Legacy), ELicenseBinding.Legacy);
            string requestString = CreateRequestString(useUatSystem, numberOfCopies, activationId, deactivationCode, m_LicenseManager.GetComputerID(ELicenseBinding.Legacy));
            // The HTML request is returned as UTF-8 bytes through the ref parameter.
            requestBuffer = Encoding.UTF8.GetBytes(requestString);
            Log($"Request for activation Id {activationId} with {numberOfCopies} copies created.", LogLevel.Information);
        }

        /// <summary>
        ///   Load the result of a previous created capability request/ With this the license
        ///   will be stored on the device
        /// </summary>
        public void LoadCapababilityResponse(byte[] responseBuffer)
        {
            // A UTF-8 byte order mark is removed first so the bytes decode into text that LoadXml
            // can parse.
            RemoveUtf8Bom(ref responseBuffer);
            string activationKey;
            string xmlResponse = Encoding.UTF8.GetString(responseBuffer);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlResponse);
            XmlNode node;
            node = xmlDoc.SelectSingleNode("/QuickLicenseManager/activationKey");
            if (IsNothing(node))
                throw new ZenteZaException("Activation Key not found in File!");

            activationKey = node.InnerText;
            node = xmlDoc.SelectSingleNode("/QuickLicenseManager/serverDate");
            if (IsNothing(node))
                throw new ZenteZaException("Server Date not found in File!");

            // The server date is parsed as written and compared against the current UTC time minus
            // 15 minutes.
            var sDate = DateTime.Parse(node.InnerText);

            // Ignore responses that are too old
            if (DateTime.Compare(sDate, DateAndTime.Now.ToUniversalTime().Subtract(TimeSpan.FromMinutes(15))) < 0)
                throw new ZenteZaException("Server Response is too old!");
            
            // Stored under the activation key from the response, so GetLicenseOverview accepts the
            // file name.
            string fileName = GetLicenseFilePath(activationKey);
            var file = new FileInfo(fileName);
            if (file.Exists)
                file.Delete();
            // The old file is deleted first because OpenWrite does not truncate, and a shorter
            // response would otherwise leave trailing bytes.
            using (var fs = file.OpenWrite())
            {
                fs.Write(responseBuffer, 0, responseBuffer.Length);
            }

            Log("Response processed.", LogLevel.Debug);
        }

        /// <summary>
        /// Performs the online part of a request built by CreateCapabilityRequest: looks up the
        /// license, activates or releases it for this computer, then downloads the license file
        /// into binResponse.
        /// </summary>
        public void GetCapabilityResponseFromServer(byte[] binRequest, ref byte[] binResponse, bool useUatSystem = false)
        {
            string url;

            string xmlResponse = "";
            string xmlRequest = Encoding.UTF8.GetString(binRequest);
            // Parses the request's leading comment. For "<!-- 2_ABC_DEF -->" the first "_" is at
            // index 6, the slice from index 4 is " 2" giving 2 copies, and the activation ID is
            // "ABC".
            var data = xmlRequest.Substring(xmlRequest.IndexOf("_") + 1);
            int numberOfCopies = ToInteger(xmlRequest.Substring(4, xmlRequest.IndexOf("_") - 4));
            string userMessage = "";
            var activationId = data.Substring(0, data.IndexOf("_"));
            if (useUatSystem)
                url = "http://licensing-uat.example/QlmLicenseServer/qlmservice.asmx";
            else
            {
                url = $"https://software.contoso.example/QlmLicenseServer/qlmservice.asmx";
            }

            Log($"Sending Request to {url}", LogLevel.Debug);
            string parsedResult = "";
            LicenseInfo lInfo;
            // Queries the server for the license's product and version data.
            lInfo = (LicenseInfo)m_LicenseManager.GetLicenseInfo(url, activationId, false, ref parsedResult, ref xmlResponse);
            // If no license info came back, the parsed server message is thrown to the caller
            // together with a hint to check the key.
            if (IsNothing(lInfo))
            {
                ILicenseInfo ril = lInfo;
                m_LicenseManager.ParseResults(xmlResponse, ref ril, ref userMessage);
                lInfo = (LicenseInfo)ril;
                if (CompareString(userMessage, "", false) != 0)
                {
                    userMessage = string.Format("Can't get License information for Key '{0}' - Response from Server:{1}{2}{3}{4}{5}Please check if the Key was typed in correctly!",
                        activationId, Environment.NewLine, Environment.NewLine, userMessage, Environment.NewLine, Environment.NewLine);
                    throw new ZenteZaException(userMessage);
                }
            }

            // The product must be defined from the server's data before activation or release.
            m_LicenseManager.DefineProduct(lInfo.ProductID, "", lInfo.MajorVersion, lInfo.MinorVersion, "", "");
            // Zero copies releases the license for this computer; any other count activates it
            // under the local host name.
            if (numberOfCopies == 0)
                m_LicenseManager.ReleaseLicense(url, activationId, m_LicenseManager.GetComputerID(ELicenseBinding.Legacy), ref xmlResponse);
            else
            {
                m_LicenseManager.ActivateLicense(url, activationId,
                        m_LicenseManager.GetComputerID(ELicenseBinding.Legacy), Dns.GetHostEntry("").HostName, "", "", ref xmlResponse);
            }

            ILicenseInfo lInfIface = lInfo;
            m_LicenseManager.ParseResults(xmlResponse, ref lInfIface, ref userMessage);
            lInfo = (LicenseInfo)lInfIface;
            // Any server error from activation or release stops the process before the license
            // file is requested.
            if (lInfo.ServerErrorCode != 0)
                throw new ZenteZaException(userMessage);

            // binResponse is only assigned when the download succeeds; otherwise the caller's
            // buffer is left unchanged.
            if (m_LicenseManager.GetLicenseFile(url, activationId, lInfo.ComputerKey, m_LicenseManager.GetComputerID(ELicenseBinding.Legacy), ref xmlResponse))
                binResponse = Encoding.UTF8.GetBytes(xmlResponse);
            lInfIface = lInfo;
            m_LicenseManager.ParseResults(xmlResponse, ref lInfIface, ref userMessage);
            lInfo = (LicenseInfo)lInfIface;
            // A deprecated-client code is tolerated here; any other server error throws.
            if (lInfo.ServerErrorCode != 0 && lInfo.ServerErrorCode != EServerErrorCode.ClientVersionDeprecated)
                throw new ZenteZaException(userMessage);
        }

        /// <summary>
        /// Collects file versions of .dll and .exe files from the vendor folders under both 64-bit
        /// and 32-bit Program Files.
        /// </summary>
        private NameValueCollection GetInstalledApexSwVersions()
        {
            var executableList = new NameValueCollection();
            var progFilesDir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Contoso Works");
            // x64 Programme
            if (progFilesDir.Exists)
            {
                foreach (var di in progFilesDir.GetDirectories())
                    GetExecutableVersions(di, ref executableList);
            }

            // x86 Programme
            progFilesDir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Contoso Works");
            if (progFilesDir.Exists)
            {
                foreach (var di in progFilesDir.GetDirectories())
                    GetExecutableVersions(di, ref executableList);
            }

            return executableList;
        }

        /// <summary>
        /// Adds every .dll and .exe in the folder and, recursively, in all its subfolders.
        /// </summary>
        private void GetExecutableVersions(DirectoryInfo di, ref NameValueCollection list)
        {
            var executables = di.GetFiles();
            int i = 0;
            for (; i < executables.Length; i++)
            {
                var exeFile = executables[i];
                if (CompareString(exeFile.Extension, ".dll", false) == 0 | CompareString(exeFile.Extension, ".exe", false) == 0)
                {
                    var exeVersion = FileVersionInfo.GetVersionInfo(exeFile.FullName);
                    // Keys are the path after the vendor folder marker, skipping the marker's six
                    // characters; paths containing "x86" get " (x86)" appended.
                    // NameValueCollection joins values for a repeated key.
                    if (exeFile.FullName.IndexOf("x86") > 0)
                        list.Add(exeFile.FullName.Substring(exeFile.FullName.IndexOf(@"Works\") + 6) + " (x86)", exeVersion.FileVersion);
                    else
                    {
                        list.Add(exeFile.FullName.Substring(exeFile.FullName.IndexOf(@"Works\") + 6), exeVersion.FileVersion);
                    }
                }
            }

            var subDirs = di.GetDirectories();
            for (i = 0; i < subDirs.Length; i++)
            {
                GetExecutableVersions(subDirs[i], ref list);
            }
        }

        /// <summary>
        /// Builds the full path of a license file and throws unless it lies directly in the storage
        /// folder; keys such as "..\x" or "sub\k" are rejected.
        /// </summary>
        private string GetLicenseFilePath(string activationKey)
        {
            string baseDir = Path.GetFullPath(m_StorageLocation);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, activationKey + ".cxl"));
            string fileDir = Path.GetDirectoryName(fullPath);
            if (fileDir is null || !string.Equals(TrimEndingDirectorySeparator(fileDir), TrimEndingDirectorySeparator(baseDir), StringComparison.OrdinalIgnoreCase))
                throw new ZenteZaException(string.Format("Invalid activation Key: {0}", activationKey));
            return fullPath;
        }

        // Path.TrimEndingDirectorySeparator is not in net48.
        private static string TrimEndingDirectorySeparator(string p)
        {
            // Removes trailing separators so folder paths compare equal with or without them.
            return p.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Strips a leading UTF-8 byte order mark in place by replacing the caller's array; buffers
        /// without one are left untouched.
        /// </summary>
        private static void RemoveUtf8Bom(ref byte[] buffer)
        {
            var preamble = Encoding.UTF8.GetPreamble();
            var hasBom = true;
            // The UTF-8 preamble is three bytes, so the first three bytes of the buffer are
            // compared.
            int endIdx = checked(preamble.Length - 1);
            for (int i = 0; i <= endIdx; i++)
            {
                if (buffer[i] != preamble[i])
                {
                    hasBom = false;
                    break;
                }
            }

            // remove byte order mark
            if (hasBom)
            {
                // Shifts the content left over the mark, then copies it into a shorter array, so
                // 10 bytes with a mark become 7.
                Array.Copy(buffer, preamble.Length, buffer, 0, checked(buffer.Length - preamble.Length));
                buffer = (byte[])CopyArray(buffer, new byte[checked(buffer.Length - preamble.Length - 1 + 1)]);
            }
        }

        /// <summary>
        /// Produces the offline request page; its first line is the comment that
        /// GetCapabilityResponseFromServer parses.
        /// </summary>
        private static string CreateRequestString(bool useUatSystem, int numberOfCopies, string activationId, string deactivationCode, string machineId)
        {
            // The format "copies_activationId_deactivationCode" must stay in this order, because
            // the server-side parser splits on the first two underscores.
            string strRequest = $@"<!-- {numberOfCopies}_{activationId}_{deactivationCode} -->{Environment.NewLine}";
            string serverUrl;
            if (useUatSystem)
                serverUrl = "http://licensing-uat.example/QlmCustomerSite";
            else
            {
                serverUrl = $"https://software.contoso.example/QlmCustomerSite";
            }

            strRequest += $"<!DOCTYPE html>{Environment.NewLine}";
            strRequest += $"{Environment.NewLine}";
            strRequest += $"<html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\">{Environment.NewLine}";
            strRequest += $"<head>{Environment.NewLine}";
            strRequest += $"  <meta charset=\"utf-8\" />{Environment.NewLine}";
            strRequest += $"  <title>DORMELIA Offline License Management</title>{Environment.NewLine}";
            strRequest += $"</head>{Environment.NewLine}";
            strRequest += $"<body>{Environment.NewLine}";
            strRequest += $"  <h1>Offline License Management</h1><br/><b>for License {activationId}<br/>on {Dns.GetHostEntry("").HostName} ({machineId})</b><br/><br/>{Environment.NewLine}";
            strRequest += $"  To Activate your License code, please follow this link:<br />{Environment.NewLine}";
            // The activation and release links carry the activation ID and machine ID, and the
            // release link also carries the deactivation code.
            strRequest += $"  <a href=\"{serverUrl}/QlmWebActivation.aspx?is_avkey={activationId}&is_pcid={machineId}&is_file=1\">Activate</a>{Environment.NewLine}";
            strRequest += $"  <br /><br /><br />{Environment.NewLine}";
            strRequest += $"  To Deactivate your License code, please follow this link:<br />{Environment.NewLine}";
            strRequest += $"  <a href=\"{serverUrl}/QlmReleaseLicense.aspx?is_avkey={activationId}&is_pcid={machineId}&is_deactcode={deactivationCode}\">Deactivate</a>{Environment.NewLine}";
            strRequest += $"</body>{Environment.NewLine}";
            strRequest += $"</html>{Environment.NewLine}";
            return strRequest;
        }

        /// <summary>
        /// Writes only when a logger was given and LogEnabled is true.
        /// </summary>
        private void Log(string logMessage, LogLevel logLevel)
        {
            if (m_Logger is not null)
                if (LogEnabled)
                    m_Logger.Log(logLevel, logMessage);
        }
    }

    /// <summary>
    /// Raised for license-specific failures such as missing XML nodes, stale responses, invalid
    /// keys and server errors.
    /// </summary>
    [Serializable()]
    public class ZenteZaException: Exception
    {
        public ZenteZaException() { }
        public ZenteZaException(string message) : base(message) { }
        public ZenteZaException(string message, Exception innerException) : base(message, innerException) { }
        protected ZenteZaException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
