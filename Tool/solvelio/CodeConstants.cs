/*
 * Gathers the shared runtime message ids, configuration resource ids, XML namespace and schema
 * strings, and the directory of the running assembly into one struct that callers read without
 * creating an instance. Each runtime message id is WSSRUNTIME_BASE plus a fixed offset, and each
 * configuration resource id is WSSCFG_BASE plus an offset. LOCATION is the only member worked out
 * at run time; every other member is a compile-time constant.
 */
using solvelio.Constants;
using System.IO;
using System.Reflection;


namespace solvelio
{
    public struct CodeConstants
    {
        // Messsage id macros

        // <summary>
        // Component macro, used to generate message id
        // </summary>
        public const int WSSRUNTIME_COMPONENT = 40;
        /// <summary>
        /// Runtime message ids count up from this base in steps of one, so WSSRUNTIME_INITIALISING
        /// is 500 and WSSRUNTIME_WRONGVERSION, at offset 18, is 518. A new message takes the next
        /// free offset, 19 (519), so existing ids keep their values.
        /// </summary>
        public const int WSSRUNTIME_BASE = 500;
        public const int WSSRUNTIME_INITIALISING = WSSRUNTIME_BASE;
        public const int WSSRUNTIME_INITIALISED = WSSRUNTIME_BASE + 1;
        public const int WSSRUNTIME_CHECKINGINPUTDATA = WSSRUNTIME_BASE + 2;
        public const int WSSRUNTIME_WAITINGTOBECALLED = WSSRUNTIME_BASE + 3;
        public const int WSSRUNTIME_TRIGGEREDREADINGINPUTS = WSSRUNTIME_BASE + 4;
        public const int WSSRUNTIME_TRANSFORMINGINPUTDATA = WSSRUNTIME_BASE + 5;
        public const int WSSRUNTIME_SENDINGCALLNOFN = WSSRUNTIME_BASE + 6;
        public const int WSSRUNTIME_NOFNWEBSVCCALLSCOMPLETE = WSSRUNTIME_BASE + 7;
        public const int WSSRUNTIME_EXCEPTIONRAISEDMSG_OUTPUTXML = WSSRUNTIME_BASE + 8;
        public const int WSSRUNTIME_ANERROROCCURED = WSSRUNTIME_BASE + 9;
        public const int WSSRUNTIME_INITIALISATIONFAILED = WSSRUNTIME_BASE + 10;
        public const int WSSRUNTIME_EXCEPTIONRAISEDMSG_TRANSCFAILED = WSSRUNTIME_BASE + 11;
        public const int WSSRUNTIME_STEPSTART = WSSRUNTIME_BASE + 12;
        public const int WSSRUNTIME_COMPLETED = WSSRUNTIME_BASE + 13;
        public const int WSSRUNTIME_TRANSFORMINGINPUTDATAFAILED = WSSRUNTIME_BASE + 14;
        public const int WSSRUNTIME_NOFNWEBSVCCALLSCOMPLETEWITHFAILED = WSSRUNTIME_BASE + 15;
        public const int WSSRUNTIME_STEPFAIL_NOFNWEBSVCCALLSCOMPLETE = WSSRUNTIME_BASE + 16;
        public const int WSSRUNTIME_MULTIOPBADOUTPUT = WSSRUNTIME_BASE + 17;
        public const int WSSRUNTIME_WRONGVERSION = WSSRUNTIME_BASE + 18;


        // Used to select messages from component 0  - system messages
        public const int CID_SYSTEM = 0;
        public const int IDS_REGPROVIDER = 41;
        public const int IDS_CATEGORY_EXECUTE = 17233;

        /// <summary>
        /// Plain page positions, General at 0 and Mapping at 2; they are separate from the
        /// WSSCFG_TAB* resource ids further down.
        /// </summary>
        public const int MappingTabPageIndex = 2;
        public const int GeneralTabPageIndex = 0;

        // Wst namespaces

        public const string PREFIX = "iwwct";				// prefix for WST namespaces
        public const int MAXNAME = 250;				// maximum name length

        /// <summary>
        /// JsonParserData compares a schema's target namespace with this value and clears it on a
        /// match. WsctAppInfoHelper writes the core version annotation under this namespace.
        /// </summary>
        public const string NSORBISWSTCFG = "http://www.allador-software.com/WebSvcCon";
        public const string NSORBISWSCTPREFIX = "orbWSC";
        /// <summary>
        /// Name of the appinfo entry that WsctAppInfoHelper.SetCoreVersionAnnotation fills with the
        /// version code.
        /// </summary>
        public const string NSORBISVERSIONANNOTATION = "Version";

        public const string SCHEMA_ROOT_ELEMENT_NAME = "WebService";
        public const string DTL_SCHEMA_URI = "http://allador-software.com/Schemas/DTL";
        /// <summary>
        /// The standard XML Schema namespace. HttpHeadersHelper.IsAnyType writes the same URI
        /// inline rather than reading this constant.
        /// </summary>
        public const string DEFULT_NAMESPACE = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// Set once, when the struct's static fields are initialised, to the directory of the
        /// assembly that holds this code. It is a writable static field rather than a const because
        /// the path is only known at run time.
        /// </summary>
        public static string LOCATION = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        #region Resource name strings

        /// <summary>
        /// The configuration ids use the same component number, 40, as the runtime ids but a base
        /// of 0. They therefore run from 0 to 53 and do not overlap the runtime range of 500 to
        /// 518.
        /// </summary>
        public const int WSSCFG_COMPONENT = 40;
        public const int WSSCFG_BASE = 0;
        public const int WSSCFG_INVSTEPANME = WSSCFG_BASE + 0;		// Specified required name is utilized by another step
        public const int WSSCFG_INVCONFIG = WSSCFG_BASE + 1;		// Invalid configuration.
        public const int WSSCFG_INVOPER = WSSCFG_BASE + 2;		// Invalid operation
        public const int WSSCFG_INVDOCSRC = WSSCFG_BASE + 3;		// Invalid document source.
        public const int WSSCFG_INVFILEPATH = WSSCFG_BASE + 4;		// Invalid file name path in input tips document
        public const int WSSCFG_NODOCSRC = WSSCFG_BASE + 5;		// This step has no document source configured
        public const int WSSCFG_INVDTLCONF = WSSCFG_BASE + 6;		// This step has no DTL configured
        public const int WSSCFG_INVSTEPFAIL = WSSCFG_BASE + 7;		// This step has no VB function configured
        public const int WSSCFG_INVTASKFAIL = WSSCFG_BASE + 8;		// DTL main task failed.   
        public const int WSSCFG_INVNAMEUNIQUE = WSSCFG_BASE + 9;		// WST Name should be unique.
        public const int WSSCFG_STEPCHANGED = WSSCFG_BASE + 10;

        /// <summary>
        /// Offsets pick up again at 12. Each value is simply 0 plus its offset, so
        /// WSSCFG_TABMAPPING is 30 and WSSCFG_TOOLNAME is 33.
        /// </summary>
        public const int WSSCFG_TABGENERAL = WSSCFG_BASE + 12;
        public const int WSSCFG_STEPINPUTCB = WSSCFG_BASE + 13;
        public const int WSSCFG_STEPINPUT = WSSCFG_BASE + 14;
        public const int WSSCFG_STEPNAME = WSSCFG_BASE + 15;
        public const int WSSCFG_STEPDESC = WSSCFG_BASE + 16;
        public const int WSSCFG_TABWEBSERVICE = WSSCFG_BASE + 17;
        public const int WSSCFG_FILEINPDOCSGR = WSSCFG_BASE + 18;
        public const int WSSCFG_CONTENT = WSSCFG_BASE + 19;
        public const int WSSCFG_INPFILEPATH = WSSCFG_BASE + 20;
        public const int WSSCFG_INPTIP = WSSCFG_BASE + 21;
        public const int WSSCFG_CALLFREQGP = WSSCFG_BASE + 22;
        public const int WSSCFG_CALLFREQSINGLE = WSSCFG_BASE + 23;
        public const int WSSCFG_CALLFREQPERHIGHEST = WSSCFG_BASE + 24;
        public const int WSSCFG_OPERATIONGGP = WSSCFG_BASE + 25;
        public const int WSSCFG_OPERATION = WSSCFG_BASE + 26;
        public const int WSSCFG_WEBSERVICEGP = WSSCFG_BASE + 27;
        public const int WSSCFG_WEBSERVICETIP = WSSCFG_BASE + 28;
        public const int WSSCFG_WEBSERVICE = WSSCFG_BASE + 29;
        public const int WSSCFG_TABMAPPING = WSSCFG_BASE + 30;
        public const int WSSCFG_TABOPTIONS = WSSCFG_BASE + 31;
        public const int WSSCFG_STEPCFG = WSSCFG_BASE + 32;
        public const int WSSCFG_TOOLNAME = WSSCFG_BASE + 33;
        public const int WSSCFG_MAPPINGCHANGE = WSSCFG_BASE + 34;
        public const int WSSCFG_ToolInput = WSSCFG_BASE + 35;
        public const int WSSCFG_DataInput = WSSCFG_BASE + 36;
        public const int WSSCFG_DSXMLCHANGED = WSSCFG_BASE + 37;
        public const int WSSCFG_NOTALLNODESMAPPED = WSSCFG_BASE + 38;
        public const int WSSCFG_DiscardFunctionConfiguration = WSSCFG_BASE + 39;
        public const int WSSCFG_DiscardFunctionConfigurationTitle = WSSCFG_BASE + 40;
        public const int WSSCFG_PARSER_LINKS = WSSCFG_BASE + 41;
        public const int WSSCFG_PARSER_LINK = WSSCFG_BASE + 42;
        public const int WSSCFG_PARSER_CATEGORY = WSSCFG_BASE + 43;
        public const int WSSCFG_PARSER_PROPERTIES = WSSCFG_BASE + 44;
        public const int WSSCFG_DTL_MAPPINGTIP = WSSCFG_BASE + 45;
        public const int WSSCFG_DTL_InValidErrorSchema = WSSCFG_BASE + 46;
        public const int WSSCFG_DTL_InValidOutputSchema = WSSCFG_BASE + 47;
        public const int WSSCFG_LoadingPleaseWait = WSSCFG_BASE + 48;
        public const int WSSCFG_Loading = WSSCFG_BASE + 49;
        public const int WSSCFG_PreparingDialog = WSSCFG_BASE + 50;
        public const int WSSCFG_UpdatingDataInputSchema = WSSCFG_BASE + 51;
        public const int WSSCFG_STEPREFRESH = WSSCFG_BASE + 52;
        /// <summary>
        /// The highest configuration id is 53, so a new entry would take offset 54.
        /// </summary>
        public const int WSSCFG_REFRESHTIP = WSSCFG_BASE + 53;

        #endregion
    }
}
