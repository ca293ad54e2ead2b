/*
 * Defines a serializable tree node that holds a data field's design-time properties (name, length,
 * format, required) along with a table of display attributes for a dynamic property grid. The
 * constructor sets the defaults and registers one attribute entry for each of those five property
 * names. The serialization constructor and Serialize read and write the same keys, so a node
 * round-trips with its attribute table. Setting Name also updates the node's Text and TreeNode
 * Name, which keeps the tree label in step. The Format setter behaves differently when the node is
 * an Element of a time type, turning a chosen option into a mask or opening a dialog.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using System.Runtime.Serialization;
using DynamicPropertyGrid;
using PropertyAttributes = DynamicPropertyGrid.PropertyAttributes;
using talridor.OperationDesigner;

namespace talridor.DataStructure
{
	[Serializable]
	[DefaultProperty("Name")]
    public class BaseElement : TreeNode, ICustomProperty
	{
		// Instance Members
		private string _name;
		private string _format;
        /// <summary>
        /// Keyed by the property name each entry describes; the constructor replaces this instance
        /// with a fresh dictionary before filling it.
        /// </summary>
        private Dictionary<string, PropertyAttributes> _customProperties = new Dictionary<string, PropertyAttributes>();

		// Constants
		public const uint MAX_FIELD_LENGTH = 500;
        /// <summary>
        /// The Name setter enforces this limit, so a 101-character name throws while a
        /// 100-character one is accepted.
        /// </summary>
        public const uint MAX_NAME_LENGTH = 100;

        /// <summary>
        /// Supplies localized message text, with resources looked up in the directory of the
        /// running assembly.
        /// </summary>
        private Allador.Utils.LanguageProvider _lang = new Allador.Utils.LanguageProvider(
            System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
            "iwwct");
		#region Instance Constructors

		public BaseElement() : this("NewElement", true)
        {
		}

		public BaseElement(string name, bool delimited)
		{
            this.Length = null;
            // Length starts null, meaning no length is set, and Format starts at the unformatted
            // value.
            this.Format = FormatUtils.UnformattedValue();
			this.Required = true;
			// Other properties
			this.Name = name;
			this.CustomProperties = new Dictionary<string, PropertyAttributes>();
			// Each entry pairs a resource lookup for the display name with a default text.
			this.CustomProperties.Add("Name", new PropertyAttributes
			{
				DisplayNameComponentId = 38u,
				DisplayNameResourceId = 52u, 
				DisplayNameDefault = "<Name>",
				DescriptionsComponentId = 38u
			});
			this.CustomProperties.Add("Type", new PropertyAttributes
			{
				DisplayNameComponentId = 38u,
				DisplayNameResourceId = 53u, 
				DisplayNameDefault = "<Type>",
				DescriptionsComponentId = 38u
			});
			this.CustomProperties.Add("Length", new PropertyAttributes
			{
				DisplayNameComponentId = 38u,
				DisplayNameResourceId = 54u, 
				DisplayNameDefault = "<Length>",
				DescriptionsComponentId = 38u
			});
            this.CustomProperties.Add("Format", new PropertyAttributes
            {
                DisplayNameComponentId = 38u,
                DisplayNameResourceId = 55u,
                DisplayNameDefault = "<Format>",
                DescriptionsComponentId = 38u
            });
            this.CustomProperties.Add("Required", new PropertyAttributes
            {
                DisplayNameComponentId = 38u,
                DisplayNameResourceId = 56u,
                DisplayNameDefault = "<Required>",
                DescriptionsComponentId = 38u
            });
		}

		#endregion

		#region Deserialization Constructors

		/// <summary>
		/// Key names must match those written by Serialize, otherwise GetValue throws a
		/// SerializationException. Name and Format go through their setters, so the tree label and
		/// base.Name are restored along with them.
		/// </summary>
		protected BaseElement(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if(info == null) 
				throw new ArgumentNullException("info");

			_customProperties = (Dictionary<string, PropertyAttributes>)info.GetValue("customProperties", typeof(Dictionary<string, PropertyAttributes>));
			this.Name = info.GetString("name");
            this.Length = (int?)info.GetValue("length", typeof(int?));
			this.Format = info.GetString("format");
			this.Required = info.GetBoolean("required");
		}

		protected override void Serialize(SerializationInfo info, StreamingContext context)
		{
			// The base state is written first so TreeNode's own data is kept as well.
			base.Serialize(info, context);
			info.AddValue("customProperties", this._customProperties, typeof(Dictionary<string, PropertyAttributes>));
			info.AddValue("name", this._name);
            // Length is stored as a nullable int so that a null length survives the round trip; it
            // is read back as typeof(int?).
            info.AddValue("length", this.Length);
			info.AddValue("format", this.Format);
			info.AddValue("required", this.Required);
		}

		#endregion


		#region DesignTime Properties

        [RefreshProperties(RefreshProperties.All)]
		[DisplayName("<Name>")]
		public string Name
		{
			get 
            { 
                return _name; 
            }
			set 
			{
				// A null or empty value is ignored without error, and the previous name stays in
				// place.
				if (!string.IsNullOrEmpty(value))
				{
                    if (value.Length > MAX_NAME_LENGTH)
                    {
                        throw new ArgumentException(string.Format(_lang.GetStringDefault(
                            38u, 51u,
                            "<Maximum allowed length is {0} characters>"), MAX_NAME_LENGTH));
                    }
                    else
                    {
					    _name = value;
					    // Text is the label shown in the tree, and base.Name is the key that
					    // TreeNodeCollection lookups by key use.
					    this.Text = _name;
					    base.Name = _name;
                    }
				}
			}
		}

        [DisplayName("<Length>")]
        [ReadOnly(true)]
        public int? Length
		{
			// ReadOnly only blocks editing in the property grid; code can still assign the value.
			get;
			set;
		}

        [ReadOnly(true)]
		[TypeConverter(typeof(FormatConverter))]
		[DisplayName("<Format>")]
		public string Format 
		{
			get { return _format; }
			set 
			{
                // Only an Element whose Type is a time type gets special handling; every other
                // value is stored exactly as given.
                if (this is Element && FormatUtils.IsTimeType(((Element)this).Type))
                {
				    // Either custom value opens a dialog that starts from the current format, and
				    // cancelling it leaves _format unchanged.
				    if(value == FormatUtils.defaultCustom || value == FormatUtils.CustomValue())
                    {
                        FormatDialog dialog = new FormatDialog(((Element)this).Type, _format);
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            _format = dialog.Result;
                        }
                    }
                    else
                    {
                        // Any other option is turned into a mask that suits the element's time
                        // type.
                        _format = FormatUtils.ConvertOptionToMask(((Element)this).Type, value);
                    }

                }
                else
                {
                    _format = value;
                }
			}
		}

        /// <summary>
        /// The constructor sets this to true, which matches DefaultValue, so the grid shows true as
        /// the default.
        /// </summary>
        [TypeConverter(typeof(RequiredConverter))]
		[DefaultValue(true)]
		[DisplayName("<Required>")]
		public bool Required
		{
			get;
			set;
		}

		[Browsable(false)]
		public Dictionary<string, PropertyAttributes> CustomProperties 
		{ 
			get { return _customProperties; }
			set { _customProperties = value; }
		}

		#endregion
	}
}
