/*
 * Holds uint ids as compile-time constants, grouped by name prefix such as SE, OD and DS. Their
 * type matches the uint component and resource id arguments that PropertyTools passes to
 * LanguageProvider.GetStringDefault. The values are neither sorted nor all distinct, so a new
 * entry's value must be checked against the whole list, not just the neighbouring line.
 */
namespace talridor
{
    /// <summary>
    /// Language Constants
    /// </summary>
    internal class LanguageConstants
    {
        /// <summary>
        /// Shares the value 38 with IDS_WSCT_DS_DATEDIALOG_TIMENAME. Because these are const, each
        /// use is compiled into the calling code, so a changed value only takes effect once that
        /// code is rebuilt.
        /// </summary>
        internal const uint IDS_WSCT = 38;

        /// <summary>
        /// Holds 23 to 25. Both 22 and 26 are taken, so no free value is left next to this group.
        /// </summary>
        internal const uint IDS_WCST_QUESTION = 23;
        internal const uint IDS_WCST_ERROR = 24;
        internal const uint IDS_WCST_INFORMATION = 25;

        /// <summary>
        /// Ids 1 to 16 follow declaration order. From 12 on, the names use the IDS_WCST_SE prefix,
        /// so a search on one prefix alone misses some of these entries.
        /// </summary>
        internal const uint IDS_WSCT_SE_MAIN_TIP = 1;
        internal const uint IDS_WSCT_SE_INFERENCE_TIP = 2;
        internal const uint IDS_WSCT_SE_INCORPORATE_TIP = 3;
        internal const uint IDS_WSCT_SE_INFERENCE_BTN = 4;
        internal const uint IDS_WSCT_SE_INCORPORATE_BTN = 5;
        internal const uint IDS_WSCT_SE_SEND_TEST_BTN = 6;
        internal const uint IDS_WSCT_SE_BROWSE_BTN = 7;
        internal const uint IDS_WSCT_SE_VALIDATE_BTN = 8;
        internal const uint IDS_WSCT_SE_SCHEMA_TAB = 9;
        internal const uint IDS_WSCT_SE_OUTPUT_XML_TAB = 10;
        internal const uint IDS_WSCT_SE_OUTPUT_XML_DESCR = 11;
        internal const uint IDS_WCST_SE_CLEAR_SCHEMAS_WARN = 12;
        internal const uint IDS_WCST_SE_CANNOT_OPEN_FILE = 13;
        internal const uint IDS_WCST_SE_SCHEMA_NOT_VALID = 14;
        internal const uint IDS_WCST_SE_SCHEMA_VALID = 15;
        internal const uint IDS_WCST_SE_CANNOT_INFER_SCHEMA = 16;

        /// <summary>
        /// 17 continues the 1 to 16 run, while the next two entries jump to 124 and 125.
        /// </summary>
        internal const uint IDS_WCST_SE_VALIDATE_SCHEMA_FIRST = 17;

        internal const uint IDS_WCST_SE_MULTIPLE_SCHEMAS_INFERED = 124;
        internal const uint IDS_WCST_SE_SCHEMA_REFERENCE_DETECTED = 125;

        /// <summary>
        /// Declared out of numeric order: the XML/XSD filter is 27 and the plain XML filter is 26.
        /// </summary>
        internal const uint IDS_WCST_SE_XML_XSD_FILTER = 27;
        internal const uint IDS_WCST_SE_XML_FILTER = 26;

        /// <summary>
        /// Ids 18 to 21 fill the gap before 22. IDS_WCST_OD_INPUT_DATA at 19 has the same value as
        /// IDS_CONTENT_TYPE at the end of the class.
        /// </summary>
        internal const uint IDS_WCST_TIP_TIP = 18;
        internal const uint IDS_WCST_OD_INPUT_DATA = 19;
        internal const uint IDS_WCST_OD_OUTPUT_DATA = 20;
        internal const uint IDS_WCST_OD_ERROR_DATA = 21;

        /// <summary>
        /// 22 closes the low OD run. The remaining OD ids sit in 93 to 107, with 93 declared after
        /// 94 to 96.
        /// </summary>
        internal const uint IDS_WCST_OD_CANNOT_ADD_TO_CONTAINER = 22;
        internal const uint IDS_WCST_OD_BATCH = 94;
        internal const uint IDS_WCST_OD_CHANGESET = 95;
        internal const uint IDS_WCST_OD_CONTAINER = 96;
        internal const uint IDS_WCST_OD_OPERATION_DESIGNER = 93;
        internal const uint IDS_WCST_OD_OPERATION_TIP = 97;
        internal const uint IDS_WCST_OD_INPUT_DATA_TIP = 98;
        internal const uint IDS_WCST_OD_OUTPUT_DATA_TIP = 99;
        internal const uint IDS_WCST_OD_ERROR_DATA_TIP = 100;
        internal const uint IDS_WCST_OD_TIP = 101;
        internal const uint IDS_WCST_OD_MO_TITLE = 102;
        internal const uint IDS_WCST_OD_SO_TITLE = 103;
        internal const uint IDS_WCST_OD_MO_SPLITTER_TITLE = 104;
        internal const uint IDS_WCST_OD_SO_SPLITTER_TITLE = 105;
        internal const uint IDS_WCST_OD_TIP_TEXT = 106;
        internal const uint IDS_WCST_OD_MAPPING_REFRESH = 107;

        /// <summary>
        /// Description ids 28 to 32 pair with the name ids 52 to 56 further down, in the same
        /// order: name, type, length, format, required.
        /// </summary>
        internal const uint IDS_WCST_DS_BASEELEMENT_NAMEDESC = 28;
        internal const uint IDS_WCST_DS_BASEELEMENT_TYPEDESC = 29;
        internal const uint IDS_WCST_DS_BASEELEMENT_LENGTHDESC = 30;
        internal const uint IDS_WCST_DS_BASEELEMENT_FORMATDESC = 31;
        internal const uint IDS_WCST_DS_BASEELEMENT_REGUIREDDESC = 32;

        /// <summary>
        /// Ids 33 to 45 run without a gap. Within them, 38 coincides with IDS_WSCT and 40 with
        /// IDS_WSCT40.
        /// </summary>
        internal const uint IDS_WSCT_DATEDIALOG_DATEFOR = 33;
        internal const uint IDS_WSCT_DS_DATEDIALOG_DATENAME = 34;
        internal const uint IDS_WSCT_DS_DATEDIALOG_DATETIMEFOR = 35;
        internal const uint IDS_WSCT_DS_DATEDIALOG_DATETIMENAME = 36;
        internal const uint IDS_WSCT_DS_DATEDIALOG_TIMEFOR = 37;
        internal const uint IDS_WSCT_DS_DATEDIALOG_TIMENAME = 38;
        internal const uint IDS_WSCT_DS_DATEDIALOG_DESCRIPTION = 39;
        internal const uint IDS_WSCT_DS_DATEDIALOG_INPUTHEADER = 40;
        internal const uint IDS_WSCT_DS_DATEDIALOG_MASKHEADER = 41;
        internal const uint IDS_WSCT_DS_DATEDIALOG_ANYCHARACTER = 42;
        internal const uint IDS_WSCT_DS_DATEDIALOG_MASKGROUP = 43;
        internal const uint IDS_WSCT_DS_DATEDIALOG_MASKLABEL = 44;
        internal const uint IDS_WSCT_DS_DATEDIALOG_SAMPLELABEL = 45;

        /// <summary>
        /// From 46 the values run unbroken through 92.
        /// </summary>
        internal const uint IDS_WSCT_OK = 46;
        internal const uint IDS_WSCT_CANCEL = 47;

        internal const uint IDS_WSCT_DS_MSGEMPTYFORMAT = 48;
        internal const uint IDS_WSCT_DS_NODE_NAME= 49;
        internal const uint IDS_WSCT_DS_NODE_NAMEDESC= 50;
        internal const uint IDS_WSCT_DS_LENGTHEXCEEDED = 51;

        internal const uint IDS_WSCT_DS_BASEELEMENT_NAME = 52;
        internal const uint IDS_WSCT_DS_BASEELEMENT_TYPE = 53;
        internal const uint IDS_WSCT_DS_BASEELEMENT_LENGTH = 54;
        internal const uint IDS_WSCT_DS_BASEELEMENT_FORMAT = 55;
        internal const uint IDS_WSCT_DS_BASEELEMENT_REGUIRED = 56;

        /// <summary>
        /// Format labels take 57 to 63 in a row, followed directly by 64 for the wrong-regex error.
        /// </summary>
        internal const uint IDS_WSCT_DS_FORMAT_UNFORMATTED = 57;
        internal const uint IDS_WSCT_DS_FORMAT_MAIL = 58;
        internal const uint IDS_WSCT_DS_FORMAT_URL = 59;
        internal const uint IDS_WSCT_DS_FORMAT_PHONE = 60;
        internal const uint IDS_WSCT_DS_FORMAT_YEAR = 61;
        internal const uint IDS_WSCT_DS_FORMAT_LETTERS = 62;
        internal const uint IDS_WSCT_DS_FORMAT_DIGITS= 63;
        internal const uint IDS_WSCT_DS_ERROR_WRONGREGEX = 64;

        internal const uint IDS_WSCT_DS_DATEFORMAT_SERIAL = 65;
        internal const uint IDS_WSCT_DS_DATEFORMAT_JULIAN = 66;
        internal const uint IDS_WSCT_DS_DATEFORMAT_JULIANERROR = 67;
        /// <summary>
        /// The yes and no ids sit among the date-format entries, apart from OK and Cancel at 46 and
        /// 47.
        /// </summary>
        internal const uint IDS_WSCT_YES = 68;
        internal const uint IDS_WSCT_NO = 69;
        internal const uint IDS_WSCT_DS_MSGREMOVESUBTREE = 70;
        internal const uint IDS_WSCT_DS_DATEFORMAT_PLEASESELECT = 71;
        internal const uint IDS_WSCT_DS_DATEFORMAT_CUSTOM = 72;

        /// <summary>
        /// 73 is a different value from IDS_WSCT_DATEDIALOG_DATEFOR at 33. The two names differ
        /// only by the DS segment.
        /// </summary>
        internal const uint IDS_WSCT_DS_DATEDIALOG_DATEFOR = 73;

        internal const uint IDS_WSCT_DS_ELEMENTS_LABELELEMENT = 74;
        internal const uint IDS_WSCT_DS_ELEMENTS_LABELNODE = 75;
        internal const uint IDS_WSCT_DS_MSGEMPTYELEMENT = 76;
        internal const uint IDS_WSCT_DS_MSGREPEATEDNODENAME = 77;
        internal const uint IDS_WSCT_DS_MSGINVALIDELEMENTNAME = 78;
        internal const uint IDS_WSCT_DS_MSGEMPTYLENGTH = 79;
        internal const uint IDS_WSCT_DS_MSGINVALIDLENGTH = 80;
        internal const uint IDS_WSCT_DS_MSGEMPTYNODENAME = 81;
        internal const uint IDS_WSCT_DS_MSGINVALIDNODENAME = 82;
        internal const uint IDS_WSCT_DS_MSGEMPTYTAGE = 83;
        internal const uint IDS_WSCT_DS_MSGEMPTYTAGPOSITION = 84;
        internal const uint IDS_WSCT_DS_MSGEMPTYTAGINVALID = 85;

        /// <summary>
        /// Tree commands take 86 to 90. The tree import and export ids are 122 and 123, declared
        /// further down.
        /// </summary>
        internal const uint IDS_WSCT_DS_TREE_NODENAME= 86;
        internal const uint IDS_WSCT_DS_TREE_ELEMENTNAME = 87;
        internal const uint IDS_WSCT_DS_TREE_ADDELEMENT = 88;
        internal const uint IDS_WSCT_DS_TREE_REMOVE = 89;
        internal const uint IDS_WSCT_DS_TREE_ADDNODE = 90;

        internal const uint IDS_WSCT_DS_SCHEMA_IS_INVALID = 91;
        internal const uint IDS_WSCT_DS_CREATED_SCHEMA_IS_INVALID = 92;

        /// <summary>
        /// This group jumps to 111 to 114, and 110 is declared after it.
        /// </summary>
        internal const uint IDS_WSCT_DS_STRUCTURE = 111;
        internal const uint IDS_WSCT_DS_PREVIEW_NOT_AVAILABLE = 112;
        internal const uint IDS_WSCT_DS_CUSTOM_SCHEMA_IMPORTED = 113;
        internal const uint IDS_WSCT_DS_CUSTOM_SCHEMA_IMPORT_FAILED = 114;

        internal const uint IDS_WSCT_UP_BROWSE_DOTS = 110;

        /// <summary>
        /// These differ from IDS_WSCT_SE_SCHEMA_TAB (9) and IDS_WSCT_SE_OUTPUT_XML_TAB (10), whose
        /// names are nearly identical, so the exact name decides which id is used.
        /// </summary>
        internal const uint IDS_WCST_SE_SCHEMA_TAB = 120;
        internal const uint IDS_WCST_SE_OUTPUTXML_TAB = 121;

        internal const uint IDS_WCST_DS_TREE_IMPORT = 122;
        internal const uint IDS_WCST_DS_TREE_EXPORT = 123;
        /// <summary>
        /// Same value as IDS_WSCT_DS_DATEDIALOG_INPUTHEADER, so either name yields the id 40.
        /// </summary>
        internal const uint IDS_WSCT40 = 40;

        /// <summary>
        /// Same value as IDS_WCST_OD_INPUT_DATA, so any lookup given either name receives the id
        /// 19.
        /// </summary>
        internal const uint IDS_CONTENT_TYPE = 19;
    }
}
