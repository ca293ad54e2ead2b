/*
 * Builds reflection wrappers for one web service type: each public method named opts.MethodName
 * gets a method wrapper keyed by its name, and each public property gets a property wrapper. When
 * several methods share that name, a method is kept only if its non-out parameter count equals the
 * number of input parameter schemas for that name. At most one overload may pass this check,
 * because Dictionary.Add throws on a repeated key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Web.Services.Protocols;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Wrapper for just a single method in a service. 
    /// </summary>
    internal class WebServiceAssemblyServiceWrapper
    {
        private Type _type;
        private Dictionary<string, WebServiceAssemblyMethodInfoWrapper> _methods;
        private Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> _properties;

        public Dictionary<string, WebServiceAssemblyMethodInfoWrapper> Methods
        {
            get
            {
                return _methods;
            }
        }

        public Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> Properties
        {
            get
            {
                return _properties;
            }
        }

        public WebServiceAssemblyServiceWrapper(Type t, Options opts, Dictionary<string, XmlSchemaElement> ignoreSchemas)
        {
            this._type = t;
            this._methods = new Dictionary<string, WebServiceAssemblyMethodInfoWrapper>();
            this._properties = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();

            foreach (MethodInfo m in t.GetMethods())
            {
                // Methods with other names are skipped entirely, so _methods holds at most the one
                // entry for opts.MethodName.
                if (m.Name == opts.MethodName) // only build the methods map to the one we are concerned with
                {
                    if (IsDuplicateName(t, m))
                    {
                        // in the .net library.. it wraps methods up in names.Name<version number>. We will use the schema to identify the right one to use if we find multiple..
                        if (IsCurrentOverride(m, opts.InputMessageSchema, opts.OutputMessageSchema))
                        {
                            _methods.Add(m.Name, new WebServiceAssemblyMethodInfoWrapper(m, opts, ignoreSchemas));
                        }
                    }
                    else
                    {
                        _methods.Add(m.Name, new WebServiceAssemblyMethodInfoWrapper(m, opts, ignoreSchemas));
                    }
                }
            }

            foreach (PropertyInfo p in t.GetProperties())
            {
                // no ignoring of properties at the mo. we could do this..
                _properties.Add(p.Name, new WebServiceAssemblyPropertyInfoWrapper(p));
            }

        }

        private bool IsDuplicateName(Type t, MethodInfo m)
        {
            foreach (MethodInfo interrogate in t.GetMethods())
            {
                // The instance comparison keeps a method from matching itself, so this is true
                // only when another public method, inherited ones included, has the same name; for
                // example Foo(int) and Foo(int, string) both report true.
                if (interrogate.Name == m.Name && interrogate != m) 
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsCurrentOverride(MethodInfo m, XmlSchemaSet inputSchemaSet, XmlSchemaSet outputSchemaSet)
        {
            // Worked case: if the input schema for Foo lists two parameter elements and the method
            // is Foo(int a, out string b, string c), both counts are 2 and this overload is
            // chosen.
            return (XmlUtilities.GetParameterSchemas(XmlUtilities.GetMethodInputSchemaElement(inputSchemaSet, m.Name)).Count ==
                GetInputParameters(m).Count);
        }

        private List<ParameterInfo> GetInputParameters(MethodInfo m)
        {
            List<ParameterInfo> list = new List<ParameterInfo>();
            foreach (ParameterInfo parameter in m.GetParameters())
            {
                // Out parameters carry no request data, so they are left out of the comparison
                // with the input schema; ref parameters report IsOut as false and are counted.
                if (!parameter.IsOut)
                {
                    list.Add(parameter);
                }
            }
            return list;
        }
    }
}
