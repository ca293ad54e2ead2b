/*
 * Localizes LanguageConstants values. A value's fallback text comes from the
 * DefaultStringAttribute on its enum field. Text asks a LanguageProvider, created once from the
 * executing assembly's directory, for the string under a fixed component id and the value's
 * numeric code, and falls back to that default.
 */
using System;
using System.IO;
using System.Reflection;
using Allador.Utils;

namespace Tool
{
    class DefaultStringAttribute : Attribute
    {
        public DefaultStringAttribute(String value)
        {
            this.Value = value;
        }
        public String Value { get; set; }
    }

    public static class Language
    {
        private static LanguageProvider _languageProvider = GetLangProvider();

        private const uint COMPONENT_ID = 39;

        public static string Default(this LanguageConstants val)
        {
            // This is returned when the enum field has no DefaultStringAttribute.
            string result = "<Translationg Missing>";
            var attributes = val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DefaultStringAttribute), false) as DefaultStringAttribute[];

            if (attributes != null && attributes.Length > 0)
            {
                result = attributes[0].Value;
            }

            return result;
        }

        public static LanguageProvider GetLangProvider()
        {
            return new LanguageProvider(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "iwwct"
                );
        }

        public static string Text(this LanguageConstants resource)
        {
            string @default = Default(resource);
            return (_languageProvider.GetStringDefault(COMPONENT_ID, (uint)resource, @default));
        }

        public static string Text(this LanguageConstants resource, params object[] paramArray)
        {
            string @default = Default(resource);
            // Same lookup, with paramArray passed on to the provider together with the default.
            return (_languageProvider.GetStringDefault(COMPONENT_ID, (uint)resource, @default, paramArray));
        }
    }
}
