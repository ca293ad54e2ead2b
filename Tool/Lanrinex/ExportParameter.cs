/*
 * A Parameter with extra descriptive fields whose Value and DefaultValue strings go through
 * SensitiveDataHelper.Encrypt when written and SensitiveDataHelper.Decrypt when read, using the
 * transformWriteValue and transformReadValue overrides. FilterProperty decides which properties
 * are written: outside Dump mode, a parameter marked MustBeEntered leaves its Value out. Reading
 * tries this class's properties before handing an element or attribute to Parameter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lanrinex.Helpers;

namespace Lanrinex
{
    public class ExportParameter : Parameter
    {

        #region Properties

        public string FriendlyName { get; set; }
        public string DefaultValue { get; set;}
        public string TipText { get; set; }
        public bool MustBeEntered { get; set; }

        #endregion

        #region Variables
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion

        public ExportParameter()
        {
        }

        protected override object transformReadValue(string propertyName, object value)
        {
            // Only string values of these two properties are decrypted here; non-string values and
            // every other property go to the base.
            if (propertyName == "Value" || propertyName == "DefaultValue")
            {
                if (value is String)
                {
                    return SensitiveDataHelper.Decrypt(value as String);
                }
            }
            return base.transformReadValue(propertyName, value);
        }

        protected override object transformWriteValue(string propertyName, object value)
        {
            // Mirror of transformReadValue: the same two properties are passed through
            // SensitiveDataHelper.Encrypt when their value is a string.
            if (propertyName == "Value" || propertyName == "DefaultValue")
            {
                if (value is String)
                {
                    return SensitiveDataHelper.Encrypt(value as String);
                }
            }
            return base.transformWriteValue(propertyName, value);
        }

        #region Constructors and Destructors
        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var it in base.WriteXmlElementSax())
                yield return it;
            if ((Project.CurrentXmlMode == Lanrinex.XmlMode.Dump) || !MustBeEntered)
            {
                foreach (var it in writePublicPropertiesSax(_selfType))
                    yield return it;
            }
            else
            {
                foreach (var it in writePublicPropertiesSax(_selfType))
                {
                    yield return it;
                }
            }
        }
        protected override void OnElementSax(string name)
        {
            if (!AssignPropertyFromReaderSax(_selfType, name))
            {
                base.OnElementSax(name);
            }
        }
        protected override void OnAttributeSax(string name, string value)
        {
            if (!base.AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }

        /// <summary>
        /// Returning true keeps the property. Example outside Dump mode with MustBeEntered true:
        /// "Value" gives false and "DefaultValue" gives true; with MustBeEntered false, every name
        /// gives true.
        /// </summary>
        protected override bool FilterProperty(string propertyName)
        {
            // Never filter if dumping; this is the main dump
            if (Project.CurrentXmlMode == Lanrinex.XmlMode.Dump)
                return true;

            if (MustBeEntered && propertyName == "Value")
                return false;
            return true;
        }

        #endregion
    }
}
