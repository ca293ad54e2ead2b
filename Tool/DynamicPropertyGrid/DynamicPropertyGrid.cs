using Allador.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms.Design;

namespace DynamicPropertyGrid
{
    /// <summary>
    /// Dynamic Property Tab
    /// </summary>
    public class DynamicPropertyTab : PropertyTab
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DynamicPropertyTab()
        {
        }

        /// <summary>
        /// Gets the tab name
        /// </summary>
        public override string TabName
        {
            // The tab caption is fixed and is not looked up through the language provider, so it
            // always reads the same in every locale.
            get { return "Properties"; }
        }

        /// <summary>
        /// Gets the bitmap
        /// </summary>
        public override Bitmap Bitmap
        {
            // A fresh blank 16x16 image is built on every call; the grid needs some image for the
            // tab button, and an empty one keeps the button without a picture.
            get { return new Bitmap(16, 16); }
        }

        /// <summary>
        /// Gets the properties
        /// </summary>
        /// <param name="component"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(object component, Attribute[] attributes)
        {
            // The full descriptor set is fetched first, because custom properties are matched
            // against it by name.
            PropertyDescriptorCollection properties;

            // Passing attributes through keeps the grid's own filter, such as BrowsableAttribute,
            // applied before the custom list narrows it further.
            if (attributes != null)
                properties = TypeDescriptor.GetProperties(component, attributes);
            else
                properties = TypeDescriptor.GetProperties(component);

            // Objects that expose ICustomProperty show only the properties they list; any other
            // object keeps every property TypeDescriptor reports.
            if (component is ICustomProperty)
            {
                ICustomProperty customProperties = (ICustomProperty)component;

                // The collection starts empty, so a property the object does not list never
                // appears, even if it is public.
                PropertyDescriptorCollection filteredProperties = new PropertyDescriptorCollection(null);

                // Result order follows the enumeration order of CustomProperties, not the order of
                // the type's declarations.
                foreach (var customProperty in customProperties.CustomProperties)
                {
                    // The lookup ignores case. A listed name with no matching descriptor, or one
                    // removed by the attribute filter, is skipped without error.
                    PropertyDescriptor propDesc = properties.Find(customProperty.Key, true);
                    if (propDesc != null)
                    {
                        // The wrapped descriptor adds the configured category, description,
                        // display name and read-only flag on top of the original descriptor.
                        filteredProperties.Add(TypeDescriptor.CreateProperty(propDesc.ComponentType, propDesc, PropertyTools.CreateAttribute(customProperty.Value)));
                    }
                }

                // An empty CustomProperties list yields an empty grid rather than falling back to
                // all properties.
                return filteredProperties;
            }

            return properties;
        }

        /// <summary>
        /// Gets the properties
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(object component)
        {
            // A null attribute array selects the unfiltered TypeDescriptor overload.
            return GetProperties(component, null);
        }
    }

    /// <summary>
    /// Property Attributes
    /// </summary>
    [Serializable]
    public class PropertyAttributes
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PropertyAttributes()
        {
            // Empty defaults mean no display name, description or category attribute is added, so
            // the grid keeps the property's own name and placement.
            this.DisplayNameDefault = "";
            this.DisplayNameComponentId = 0;
            this.DisplayNameResourceId = 0;
            this.DescriptionsDefault = "";
            this.DescriptionsComponentId = 0;
            this.DescriptionsResourceId = 0;
            // Defaults to editable; CreateAttribute always emits a ReadOnlyAttribute carrying this
            // value.
            this.IsReadOnly = false;
            this.Category = "";
        }

        /// <summary>
        /// Gets or sets the display name default
        /// </summary>
        public string DisplayNameDefault
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the display name component id
        /// </summary>
        public uint DisplayNameComponentId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the display name resource id
        /// </summary>
        public uint DisplayNameResourceId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description default
        /// </summary>
        public string DescriptionsDefault
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description component id
        /// </summary>
        public uint DescriptionsComponentId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description resource id
        /// </summary>
        public uint DescriptionsResourceId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets if the property is read onlye
        /// </summary>
        public bool IsReadOnly
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the category
        /// </summary>
        public string Category
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Property Tools
    /// </summary>
    public static class PropertyTools
    {
        /// <summary>
        /// Language Provider
        /// </summary>
        public static LanguageProvider lang = new LanguageProvider(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "iwwct");

        /// <summary>
        /// Create Attribute
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static Attribute[] CreateAttribute(PropertyAttributes property)
        {
            List<Attribute> attributes = new List<Attribute>();

            // Null and empty strings are both treated as "not set", and in that case no attribute
            // is added.
            if (property.Category != "" && property.Category != null)
                attributes.Add(new CategoryAttribute(property.Category));
            // The default text does two jobs: it switches localization on, and it is the fallback
            // when the component and resource id pair has no string.
            if (property.DescriptionsDefault != "" && property.DescriptionsDefault != null)
            {
                // The component and resource ids are only consulted when a default text exists;
                // ids without a default are ignored.
                if (lang != null)
                    attributes.Add(new DescriptionAttribute(lang.GetStringDefault(property.DescriptionsComponentId, property.DescriptionsResourceId, property.DescriptionsDefault)));
                else
                    attributes.Add(new DescriptionAttribute(property.DescriptionsDefault));
            }

            // The display name follows the same rule as the description: localized when a default
            // exists, otherwise left to the descriptor's own name.
            if (property.DisplayNameDefault != "" && property.DisplayNameDefault != null)
            {
                if (lang != null)
                    attributes.Add(new DisplayNameAttribute(lang.GetStringDefault(property.DisplayNameComponentId, property.DisplayNameResourceId, property.DisplayNameDefault)));
                else
                    attributes.Add(new DisplayNameAttribute(property.DisplayNameDefault));
            }

            // Always added so that a false value can override a ReadOnlyAttribute already on the
            // original descriptor.
            attributes.Add(new ReadOnlyAttribute(property.IsReadOnly));
            return attributes.ToArray();
        }
    }
}
