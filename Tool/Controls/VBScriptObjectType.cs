/*
 * Builds a tree of VBScriptObjectType nodes from text lines for browsing script elements. The top
 * level always has nine fixed main categories. Some of these hold fixed sub-groups named by
 * two-letter codes, whose labels come from AbberevationToNameMapper. Leaves come from DataAdapter,
 * which picks the non-comment, six-field, pipe-separated lines whose second field equals a code.
 * The Http Utilities category instead holds a fixed list of names. Group nodes carry empty
 * DraggableData, and leaves carry their own name.
 */
using System;
using System.Collections.Generic;

namespace Tool.Controls
{
    class VBScriptCollectionBuilder
    {
        string[] _data;
        /// <summary>
        /// The adapter holds the same array reference, and all leaf lookups read through it. A null
        /// array only fails later, when GetChildren enumerates it.
        /// </summary>
        DataAdapter _dataAdapter;

        public VBScriptCollectionBuilder(string[] data)
        {
            _data = data;
            _dataAdapter = new DataAdapter(data);
        }

        /// <summary>
        /// Builds a new tree on every call, and the order here is the display order. Each leaf
        /// category rescans the whole data array once, so the cost grows with the number of codes
        /// times the number of lines.
        /// </summary>
        public List<VBScriptObjectType> BuildScriptObjectCollection()
        {
            return new List<VBScriptObjectType>()
            {
                new VBScriptObjectType(Language.Text(LanguageConstants.Functions), string.Empty, BuildScriptObjectCollection(MainCategories.Functions)),
                new VBScriptObjectType(Language.Text(LanguageConstants.Statements), string.Empty, BuildScriptObjectCollection(MainCategories.Statements)),
                new VBScriptObjectType(Language.Text(LanguageConstants.Properties), string.Empty, BuildScriptObjectCollection(MainCategories.Properties)),
                new VBScriptObjectType(Language.Text(LanguageConstants.Constants), string.Empty, BuildScriptObjectCollection(MainCategories.Constants)),
                new VBScriptObjectType(Language.Text(LanguageConstants.Operators), string.Empty, BuildScriptObjectCollection(MainCategories.Operators)),
                new VBScriptObjectType(Language.Text(LanguageConstants.Methods), string.Empty, BuildScriptObjectCollection(MainCategories.Methods)),
                new VBScriptObjectType(Language.Text(LanguageConstants.Keywords), string.Empty, BuildScriptObjectCollection(MainCategories.Keywords)),
                new VBScriptObjectType(Language.Text(LanguageConstants.JScriptObject), string.Empty, BuildScriptObjectCollection(MainCategories.Object)),
                new VBScriptObjectType(Language.Text(LanguageConstants.HttpUtilities), string.Empty, BuildScriptObjectCollection(MainCategories.HttpUtilities))
            };
        }

        /// <summary>
        /// Recurses at most two levels. For example, "Functions" adds a group for "fa" whose
        /// children come from BuildScriptObjectCollection("fa"). No case matches "fa", so the
        /// default branch returns GetChildren("fa").
        /// </summary>
        private List<VBScriptObjectType> BuildScriptObjectCollection(string parentName)
        {
            List<VBScriptObjectType> vbScriptObjectTypeList = new List<VBScriptObjectType>();
            switch (parentName)
            {
                case MainCategories.Functions:
                    // The mapper lookup gives the group label, and the same code is passed down as
                    // the data category. A code missing from the mapper throws here.
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fa"], string.Empty,
                        BuildScriptObjectCollection("fa")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fc"], string.Empty,
                        BuildScriptObjectCollection("fc")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fp"], string.Empty,
                        BuildScriptObjectCollection("fp")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fs"], string.Empty,
                        BuildScriptObjectCollection("fs")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["ft"], string.Empty,
                        BuildScriptObjectCollection("ft")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fm"], string.Empty,
                        BuildScriptObjectCollection("fm")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fo"], string.Empty,
                        BuildScriptObjectCollection("fo")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fn"], string.Empty,
                        BuildScriptObjectCollection("fn")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["fi"], string.Empty,
                        BuildScriptObjectCollection("fi")));
                    break;
                case MainCategories.Statements:
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["sl"], string.Empty,
                        BuildScriptObjectCollection("sl")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["sc"], string.Empty,
                        BuildScriptObjectCollection("sc")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["sd"], string.Empty,
                        BuildScriptObjectCollection("sd")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["sm"], string.Empty,
                        BuildScriptObjectCollection("sm")));
                    break;
                case MainCategories.Properties:
                    // Properties, Methods, Keywords and Object have no sub-groups. The empty list
                    // is replaced by the adapter's leaf list for a single code.
                    vbScriptObjectTypeList = _dataAdapter.GetChildren("pp");
                    break;
                case MainCategories.Constants:
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["co"], string.Empty,
                        BuildScriptObjectCollection("co")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["cc"], string.Empty,
                        BuildScriptObjectCollection("cc")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["ct"], string.Empty,
                        BuildScriptObjectCollection("ct")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["cd"], string.Empty,
                        BuildScriptObjectCollection("cd")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["cm"], string.Empty,
                        BuildScriptObjectCollection("cm")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["cb"], string.Empty,
                        BuildScriptObjectCollection("cb")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["cs"], string.Empty,
                        BuildScriptObjectCollection("cs")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["cr"], string.Empty,
                        BuildScriptObjectCollection("cr")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["cv"], string.Empty,
                        BuildScriptObjectCollection("cv")));
                    break;
                case MainCategories.Operators:
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["oa"], string.Empty,
                        BuildScriptObjectCollection("oa")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["oc"], string.Empty,
                        BuildScriptObjectCollection("oc")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["on"], string.Empty,
                        BuildScriptObjectCollection("on")));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType(AbberevationToNameMapper.Mapper["ol"], string.Empty,
                        BuildScriptObjectCollection("ol")));
                    break;
                case MainCategories.Methods:
                    vbScriptObjectTypeList = _dataAdapter.GetChildren("mt");
                    break;
                case MainCategories.Keywords:
                    vbScriptObjectTypeList = _dataAdapter.GetChildren("kw");
                    break;
                case MainCategories.Object:
                    vbScriptObjectTypeList = _dataAdapter.GetChildren("jt");
                    break;
                case MainCategories.HttpUtilities:
                    // These leaves are fixed and never read from the data. The one-argument
                    // constructor makes each one's DraggableData equal to its name.
                    vbScriptObjectTypeList.Add(new VBScriptObjectType("URLEncode"));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType("GenerateGuid"));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType("GenerateNonce"));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType("Base64Encode"));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType("URLSafeBase64Encode"));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType("HMACSHA1Encode"));
                    vbScriptObjectTypeList.Add(new VBScriptObjectType("RSASHA1Encode"));
                    break;
                default:
                    // Any string that isn't a main-category constant is treated as a category
                    // code. A code that matches no data line yields an empty list, not an error.
                    vbScriptObjectTypeList = _dataAdapter.GetChildren(parentName);
                    break;  
            }
            return vbScriptObjectTypeList;
        }

        /// <summary>
        /// These values must stay equal to the switch cases above, and no sub-group code may equal
        /// one of them, or recursion would take the wrong branch. They serve only as keys; the
        /// displayed labels come from Language.Text.
        /// </summary>
        class MainCategories
        {
            public const string Functions = "Functions";
            public const string Statements = "Statements";
            public const string Properties = "Properties";
            public const string Constants = "Constants";
            public const string Operators = "Operators";
            public const string Methods = "Methods";
            public const string Keywords = "Keywords";
            public const string Object = "Object";
            public const string HttpUtilities = "Http Utilities";
        }
    }

    class DataAdapter
    {
        private string[] _data;
        /// <summary>
        /// Lines starting with this prefix are skipped in GetChildren before any splitting.
        /// </summary>
        private const string COMMENT = ";";
        private const char SPLITTER = '|';

        public DataAdapter(string[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Scans every line in data order and keeps duplicates, so two matching lines with the same
        /// name give two leaves. For the line "a|fa|Name|d|e|f" and parent "fa", the line has six
        /// fields, field 1 is "fa", and the leaf is named "Name".
        /// </summary>
        public List<VBScriptObjectType> GetChildren(string parent)
        {
            List<VBScriptObjectType> childList = new List<VBScriptObjectType>();
            
            foreach (string line in _data)
            {
                if (!line.StartsWith(COMMENT) && BelongsToCategory(line, parent))
                {
                    // GetDataItems can't return null here, because BelongsToCategory already
                    // confirmed six fields, so index 2 exists. Each matching line is split three
                    // times.
                    VBScriptObjectType child = new VBScriptObjectType(GetDataItems(line)[2]);
                    childList.Add(child);
                }
            }
            return childList;
        }

        private bool BelongsToCategory(string dataLine, string category)
        {
            // The && short-circuits, so index 1 is read only after the six-field check has passed.
            return IsValidDataLine(dataLine) && dataLine.Split(SPLITTER)[1] == category;
        }

        private bool IsValidDataLine(string dataLine)
        {
            // Exactly six fields are required. An empty line splits into one field, and a stray
            // pipe inside a value gives seven. Both are dropped without notice.
            return (dataLine.Split(SPLITTER).Length == 6 ? true : false);
        }

        private string[] GetDataItems(string dataLine)
        {
            if (IsValidDataLine(dataLine))
            {
                return dataLine.Split(SPLITTER);
            }
            else
            {
                // Invalid lines give null, so a caller that skips the validity check must handle
                // it.
                return null;
            }
        }
    }

    /// <summary>
    /// A node in the browse tree. Group nodes hold sub-nodes in Children, and leaves have an empty
    /// Children list.
    /// </summary>
    class VBScriptObjectType
    {
        public string Name
        {
            get; set;
        }

        public string DraggableData
        {
            get;
            set;
        }

        public List<VBScriptObjectType> Children
        {
            get; set;
        }

        /// <summary>
        /// Neither constructor sets Parent, so it stays null unless a caller assigns it.
        /// </summary>
        public VBScriptObjectType Parent
        {
            get; 
            set;
        }
        public VBScriptObjectType(string name)
        {
            Name = name;
            DraggableData = name;
            Children = new List<VBScriptObjectType>();
        }

        /// <summary>
        /// Stores the given list itself, not a copy, so later changes to that list show in this
        /// node.
        /// </summary>
        public VBScriptObjectType(string name, string draggableData, List<VBScriptObjectType> children)
        {
            Name = name;
            DraggableData = draggableData;
            Children = children;
        }
    }
}
