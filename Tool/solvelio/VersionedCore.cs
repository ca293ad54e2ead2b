/*
 * Loads a version-specific core assembly from a pool directory and creates its runtime and parser
 * objects by reflection, returning them through shared interfaces. The constructor loads the
 * assembly and then publishes the new object as the static Current, so the most recently built
 * instance wins. Each factory calls CreateInstance with a fixed type name and a set of constructor
 * arguments; a type name that is not found gives null. Static helpers map version codes to numbers
 * and use them to decide the DTL engine and input versions.
 */
using solvelio.Interfaces;
using solvelio.Interfaces.Parsers;
using solvelio.Shared.Interfaces;
using System.IO;
using System.Net;
using System.Reflection;
using Lanrinex;

namespace solvelio
{
    public class VersionedCore
    {
        /// <summary>
        /// The version code exactly as given, for example "105". It picks the assembly file and
        /// decides whether a JSON parser is offered.
        /// </summary>
        private string _version;
        private string _assemblyPoolPath;
        private Assembly _coreAssembly;

        public const string CORE_VERSION_10 = "10";
        public const string CORE_VERSION_10_SR1 = "101";
        public const string CORE_VERSION_10_SR2 = "102";
        public const string CORE_VERSION_10_SR3 = "103";
        public const string CORE_VERSION_10_SR4 = "104";
        public const string CORE_VERSION_10_SR5 = "105";
        public const string CORE_VERSION_10_SR6 = "106";
        public const string CORE_VERSION_10_SR8 = "108";
        public const string CORE_VERSION_10_SR9 = "109";
        public const string CORE_VERSION_10_SR10 = "110";

        public const string CORE_VERSION_11 = "11";

        /// <summary>
        /// Assigned by each constructor, and null until the first instance is built.
        /// </summary>
        public static VersionedCore Current { get; set; }

        public VersionedCore(string assemblyPoolPath, string version)
        {
            _version = version;
            _assemblyPoolPath = assemblyPoolPath;
            initializeCoreAssembly();

            // Assigned only after the load succeeds. If Assembly.LoadFrom fails, the exception
            // leaves the constructor and the previous Current stays in place.
            Current = this;
        }

        /// <summary>
        /// The file name is iwwp followed by the version code, so version "105" loads iwwp105.dll
        /// from the pool path. LoadFrom throws if that file cannot be loaded.
        /// </summary>
        private void initializeCoreAssembly()
        {
            // The file name is iwwp plus the version code, so version "105" loads dratedor5.dll from
            // the pool path.
            _coreAssembly = Assembly.LoadFrom(Path.Combine(_assemblyPoolPath, string.Format("iwwp{0}.dll", _version)));
        }

        #region 10.1 and up speicific

        /// <summary>
        /// Create an instance of WebServiceOutputXmlDocument.
        /// dratedor.dll - doesn't implement this class
        /// dratedor1.dll - version 10.1 does not have it.
        /// </summary>
        /// <param name="rootNodeName"></param>
        /// <returns></returns>
        public IWebServiceOutputXmlDocument CreateWebServiceOutputXmlDocument(string rootNodeName)
        {
            // Reflection picks the public instance constructor whose parameters match the argument
            // array, here just rootNodeName. If no such constructor exists, the call fails at run
            // time rather than at compile time.
            return (IWebServiceOutputXmlDocument)_coreAssembly.CreateInstance("Tool.Classes.Runtime.WebServiceOutputXmlDocument",
                                                                                false,
                                                                                BindingFlags.Instance | BindingFlags.Public,
                                                                                null,
                                                                                new object[] { rootNodeName },
                                                                                null,
                                                                                null);
        }

        /// <summary>
        /// Create an instance of IWSDLReader
        /// </summary>
        /// <param name="source"></param>
        /// <param name="isLocal"></param>
        /// <param name="requiresAuthorization"></param>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public IWSDLReader CreateWSDLReader(string source, bool isLocal, bool requiresAuthorization, ICredentials credentials)
        {
            // The arguments must follow the order of the target constructor's parameters: source,
            // isLocal, requiresAuthorization, then credentials.
            return (IWSDLReader)_coreAssembly.CreateInstance("Tool.Parsers.WSDLReader",
                                                                false,
                                                                BindingFlags.Instance | BindingFlags.Public,
                                                                null,
                                                                new object[] { source, isLocal, requiresAuthorization, credentials },
                                                                null,
                                                                null);
        }

        /// <summary>
        /// Create an instance of IWSDLParser
        /// </summary>
        /// <param name="source"></param>
        /// <param name="isLocalSource"></param>
        /// <param name="lanrinex"></param>
        /// <returns></returns>
        public IWSDLParser CreateWSDLParser(string source, bool isLocalSource, Lanrinex.Lanrinex lanrinex)
        {
            // This overload and the next one create the same type and differ only in arguments.
            // This one passes source details; the next passes an existing reader.
            return (IWSDLParser)_coreAssembly.CreateInstance("Tool.Parsers.WSDLParser",
                                                                false,
                                                                BindingFlags.Instance | BindingFlags.Public,
                                                                null,
                                                                new object[] { source, isLocalSource, lanrinex },
                                                                null,
                                                                null);
        }

        /// <summary>
        /// Create an instance of IWSDLParser
        /// </summary>
        /// <param name="wsdlReader"></param>
        /// <param name="lanrinex"></param>
        /// <returns></returns>
        public IWSDLParser CreateWSDLParser(IWSDLReader wsdlReader, Lanrinex.Lanrinex lanrinex)
        {
            return (IWSDLParser)_coreAssembly.CreateInstance("Tool.Parsers.WSDLParser",
                                                                false,
                                                                BindingFlags.Instance | BindingFlags.Public,
                                                                null,
                                                                new object[] { wsdlReader, lanrinex },
                                                                null,
                                                                null);
        }

        public ISDATAParser CreateSDATAParser(string source, bool isLocalSource, HttpWebService lanrinex)
        {
            return (ISDATAParser)_coreAssembly.CreateInstance("Tool.Parsers.SDATAParser",
                false,
                BindingFlags.Instance | BindingFlags.Public,
                null,
                new object[] { source, isLocalSource, lanrinex },
                null,
                null);
        }

        public IODATAParser CreateODATAParser(string source, bool isLocalSource, HttpWebService lanrinex)
        {
            // Unlike the other parsers, this type sits in the nested namespace Tool.Parsers.ODATA.
            return (IODATAParser)_coreAssembly.CreateInstance("Tool.Parsers.ODATA.ODATAParser",
                false,
                BindingFlags.Instance | BindingFlags.Public,
                null,
                new object[] { source, isLocalSource, lanrinex },
                null,
                null);
        }

        public IWebServiceOperationCaller CreateWebServiceOperationCaller()
        {
            // The empty argument array selects the public parameterless constructor.
            return (IWebServiceOperationCaller)_coreAssembly.CreateInstance("Tool.Classes.Runtime.WebServiceOperationCall",
                                                                false,
                                                                BindingFlags.Instance | BindingFlags.Public,
                                                                null,
                                                                new object[] { },
                                                                null,
                                                                null);
        }

        public IJsonParser CreateJSONParser()
        {
            // Codes that map below 108 return null without any load attempt. That covers "10"
            // through "106" and unknown codes, which map to 0; "108", "109", "110" and "11" (1100)
            // go on.
            if (CoreVersionToNumber(_version) < 108)
                return null;

            return (IJsonParser)_coreAssembly.CreateInstance("Tool.Parsers.JsonParser",
                                                                false,
                                                                BindingFlags.Instance | BindingFlags.Public,
                                                                null,
                                                                new object[] { },
                                                                null,
                                                                null);
        }

        public int GetRequiredDtlEngineVersion()
        {
            return GetRequiredDtlEngineVersion(_version);
        }

        /// <summary>
        /// Only "10", "101", "102" and "103" need engine 1. Every other string, including null,
        /// "11" and unknown codes, gets 2.
        /// </summary>
        public static int GetRequiredDtlEngineVersion(string version)
        {
            if (version == CORE_VERSION_10 ||
               version == CORE_VERSION_10_SR1 ||
               version == CORE_VERSION_10_SR2 ||
               version == CORE_VERSION_10_SR3)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Only "104", "105", "106", "108" and "110" give input version 2. Every other code,
        /// including "109", "11", null and unknown ones, gives 1.
        /// </summary>
        public static int GetInputVersion(string version)
        {
            if (version == null)
            {
                return 1;
            }
            else if (version == CORE_VERSION_10_SR4 ||
                version == CORE_VERSION_10_SR5 ||
                version == CORE_VERSION_10_SR6 ||
                version == CORE_VERSION_10_SR8 ||
                version == CORE_VERSION_10_SR10)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        #endregion

        /// <summary>
        /// The 10.x codes map to 100 through 110 in order, and "11" maps far above them at 1100.
        /// Any other string, null included, falls to the default case and maps to 0.
        /// </summary>
        public static int CoreVersionToNumber(string coreVersion)
        {
            switch (coreVersion)
            {
                case CORE_VERSION_10:
                    return 100;
                case CORE_VERSION_10_SR1:
                    return 101;
                case CORE_VERSION_10_SR2:
                    return 102;
                case CORE_VERSION_10_SR3:
                    return 103;
                case CORE_VERSION_10_SR4:
                    return 104;
                case CORE_VERSION_10_SR5:
                    return 105;
                case CORE_VERSION_10_SR6:
                    return 106;
                case CORE_VERSION_10_SR8:
                    return 108;
                case CORE_VERSION_10_SR9:
                    return 109;
                case CORE_VERSION_10_SR10:
                    return 110;
                case CORE_VERSION_11:
                    return 1100;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The test is strictly less than, so equal versions are not older. IsOlderThan("106",
        /// "108") checks 106 &lt; 108 and returns true. An unknown first code (0) counts as older
        /// than any known one, while two unknown codes give 0 &lt; 0, which is false.
        /// </summary>
        public static bool IsOlderThan(string versionToCheck, string olderThanVersion)
        {
            var checkingVersion = CoreVersionToNumber(versionToCheck);
            var targetVersion = CoreVersionToNumber(olderThanVersion);

            return checkingVersion < targetVersion;
        }
    }
}
