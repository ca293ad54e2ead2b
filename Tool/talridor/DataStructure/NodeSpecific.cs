/*
 * Defines the base tree node whose properties are edited in a property grid, and the converter
 * that shows its Required flag as localized Yes/No text. RequiredUtils supplies the two bool
 * options and the text mappings in both directions, and RequiredConverter uses them so that the
 * grid lists true and false but shows and accepts the localized words. Node keeps its name in step
 * with the TreeNode text and key, and holds per-property display attributes in CustomProperties.
 * It writes and reads its state through a serialization pair that must use the same keys.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Rectangle = System.Drawing.Rectangle;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;


using DynamicPropertyGrid;
using PropertyAttributes = DynamicPropertyGrid.PropertyAttributes;

namespace talridor.DataStructure 
{
    internal class RequiredUtils
    {
        private static Allador.Utils.LanguageProvider lang =
            new Allador.Utils.LanguageProvider(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "iwwct");

        /// <summary>
        /// The only two values the grid offers, with true first.
        /// </summary>
        public static List<bool> AllOptions()
        {
            return new List<bool>
            {
                true, false
            };
        }

        /// <summary>
        /// Maps each localized word to a fixed id, and ConvertFrom tests the id rather than the
        /// text. If both lookups gave the same text, the initializer would throw ArgumentException
        /// for the duplicate key.
        /// </summary>
        public static Dictionary<string, int> GetNameToIdMappings()
        {
            return new Dictionary<string, int>
            {
                {lang.GetStringDefault(LanguageConstants.IDS_WSCT,LanguageConstants.IDS_WSCT_YES, "<Yes>"), 68},
                {lang.GetStringDefault(LanguageConstants.IDS_WSCT,LanguageConstants.IDS_WSCT_NO, "<No>"), 69}
            };
        }

        public static Dictionary<bool, string> GetValueToNameMappings()
        {
            return new Dictionary<bool, string>
            {
                {true, lang.GetStringDefault(LanguageConstants.IDS_WSCT,LanguageConstants.IDS_WSCT_YES, "<Yes>")},
                {false, lang.GetStringDefault(LanguageConstants.IDS_WSCT,LanguageConstants.IDS_WSCT_NO, "<No>")}
            };
        }
    }
    public class RequiredConverter : BooleanConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

	    // Indicate that only the values supplied by the GetStandardValues() method will be acceptable to the property.
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(RequiredUtils.AllOptions());
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Empty or null text means true, the same value Node's constructor sets.
            if (string.IsNullOrEmpty((string)value)) 
            {
               return true;
            }
            if (value is string)
            {
                // Example: the localized Yes maps to 68 and gives true. Text that is neither the
                // current Yes nor the current No throws KeyNotFoundException from the lookup.
                Dictionary<string, int> mappings = RequiredUtils.GetNameToIdMappings();
                string val = (string)value;
                if (mappings[val] == 68) 
                { 
                    return true;
                }
                else if (mappings[val] == 69) 
                {
                    return false;
                }
                return base.ConvertFrom(context, culture, value);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is bool) 
            {
                if (value == null)
                {
                    return RequiredUtils.AllOptions()[0];
                }
                // Returns the localized word for the bool, whatever destinationType is asked for.
                return RequiredUtils.GetValueToNameMappings()[(bool)value];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Base class for all tree nodes.
    /// </summary>
    [Serializable()]
    [DefaultProperty("Name")]
    public class Node : System.Windows.Forms.TreeNode, ICustomProperty
    {
        public const uint MAX_FIELD_LENGTH = 500;
        /// <summary>
        /// Longest name the Name setter accepts; longer text throws ArgumentException.
        /// </summary>
        public const uint MAX_NAME_LENGTH = 100;

        private Allador.Utils.LanguageProvider _lang =
            new Allador.Utils.LanguageProvider(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "iwwct");
        
        /// <summary>
        /// Keyed by property name. Each entry holds the resource ids and default texts used for
        /// that property's display name and description.
        /// </summary>
        private Dictionary<string, PropertyAttributes> _customProperties =
            new Dictionary<string, PropertyAttributes>();

        /// <summary>
        /// Gives the placeholder name "&lt;NewNode&gt;"; multi is false, so TagPosition stays null.
        /// </summary>
        public Node()
            : this("<NewNode>", true, null, null, false)
        {
            
        }

        public Node(string name, bool delimited, string delimiter, string endOfRow, bool multi)
        {
            this.Name = name;
            this.Required = true;
            // Replaces the field's initial dictionary, so each node starts with exactly the Name
            // and Required entries added below.
            this.CustomProperties = new Dictionary<string, PropertyAttributes>();

            this.CustomProperties.Add("Name", new PropertyAttributes
            {
                DisplayNameComponentId = 38,
                DisplayNameResourceId = 49,
                DisplayNameDefault = "<Name>",
                DescriptionsComponentId = 38,
                DescriptionsResourceId = 50,
                DescriptionsDefault = "<Enter name of this node in the output>"
            });

            this.CustomProperties.Add("Required", new PropertyAttributes
            {
                DisplayNameComponentId = 38,
                DisplayNameResourceId = 56,
                DisplayNameDefault = "<Required>",
                DescriptionsComponentId = 38,
            });
            // Only multi nodes get a tag position here; otherwise TagPosition stays null.
            if (multi)
            {
                this.TagPosition = 1;
            }

        }

        /// Constructor used for deserialization.
        protected Node(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }

            // The keys must match those Serialize writes. Name goes through its setter, so Text
            // and base.Name are restored too, while a stored null or empty name leaves them unset.
            this._customProperties = (Dictionary<string, PropertyAttributes>)info.GetValue("customProperties", typeof(Dictionary<string, PropertyAttributes>));
            this.Name = (string)info.GetString("name");
            this.NodeTag = (string)info.GetString("nodeTag");
            this.TagPosition = (int?)info.GetValue("tagPosition", typeof(int?));
            this.Required = (bool)info.GetBoolean("required");
        }

        protected override void Serialize(SerializationInfo info, StreamingContext context)
        {
            base.Serialize(info, context);
            info.AddValue("customProperties", this._customProperties, typeof(Dictionary<string, PropertyAttributes>));
            info.AddValue("name", this._name);
            info.AddValue("nodeTag", this.NodeTag);
            info.AddValue("tagPosition", this.TagPosition);
            info.AddValue("required", this.Required);
        }

        string _name;

        /// <summary>
        /// RefreshProperties.All makes the grid reload every property after a change.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName("<Name>")]
        public new string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Null or empty text is ignored and the old name kept, with no error raised.
                if (value != null && value != "")
                {
                    if (value.Length > MAX_NAME_LENGTH)
                    {
                        throw new ArgumentException(string.Format(
                            _lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_LENGTHEXCEEDED, "<Maximum allowed length is {0} characters>"),
                            MAX_NAME_LENGTH
                            ));
                    }
                    this._name = value;
                    // Text is the label shown in the tree and base.Name is the key used to look up
                    // TreeNodes, so both follow the new name.
                    this.Text = this._name;
                    base.Name = this._name;
                }


            }
        }
        #region ICustomProperty Members
        
        /// <summary>
        /// Shown as localized Yes/No through RequiredConverter. The constructor sets true, which
        /// matches DefaultValue.
        /// </summary>
        [TypeConverter(typeof(RequiredConverter))]
        [DefaultValue(true)]
        [DisplayName("<Required>")]
        public bool Required
        {
            get; set;
        }

        public string NodeTag
        {
            get;
            set;
        }

        /// <summary>
        /// Null by default; the constructor sets 1 for multi nodes.
        /// </summary>
        public int? TagPosition
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from the grid, since it holds display metadata for the other properties rather
        /// than a value to edit.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, PropertyAttributes> CustomProperties
        {
            get { return _customProperties; }
            set { _customProperties = value; }
        }
        #endregion
    }
}
