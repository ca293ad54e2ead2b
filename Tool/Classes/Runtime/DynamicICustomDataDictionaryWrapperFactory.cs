/*
 * Builds a C# class at run time that implements ICustomData over a dictionary, compiles it in
 * memory with CodeDOM, and returns an instance bound to that dictionary. The generated class gets
 * one string property per key present at build time, a constructor that stores the dictionary, and
 * a DispatchCall stub. Each property indexes the dictionary by its original key, so reads and
 * writes reach the caller's dictionary. Every call compiles a new assembly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using Tool.Classes.Runtime;
using TIAPI.StrongTypes;

namespace Tool.Classes.Runtime
{
    internal class DynamicICustomDataDictionaryWrapperFactory
    {
        static public object CreateDynamicWrapper<TValue>(Dictionary<string, TValue> wrappedObject, string className)
        {

            CodeDomProvider provider = CodeDomProvider.CreateProvider("Csharp");

            CodeCompileUnit compileUnit = new CodeCompileUnit();
            CodeNamespace aNamespace = new CodeNamespace("DynamicICustomDataDictionaryWrapperFactoryGeneratedClasses");
            aNamespace.Imports.Add(new CodeNamespaceImport("System"));
            aNamespace.Imports.Add(new CodeNamespaceImport("TIAPI.StrongTypes"));
            CodeTypeDeclaration aClass = new CodeTypeDeclaration(className);
            aClass.BaseTypes.Add(typeof(ICustomData));
            aClass.IsClass = true;
            aClass.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
            aNamespace.Types.Add(aClass);

            compileUnit.Namespaces.Add(aNamespace);

            CodeMemberField fieldDict = new CodeMemberField();
            fieldDict.Attributes = MemberAttributes.Private;
            fieldDict.Name = "_dictionary";
            fieldDict.Type = new CodeTypeReference(typeof(Dictionary<string, TValue>));
            aClass.Members.Add(fieldDict);


            // Properties come from the keys present now, so a key added later has no property.
            // Names are sanitised but the indexer keeps the raw key: "Order Id" becomes property
            // Order_Id, which reads _dictionary["Order Id"].
            foreach (var nameValuePair in wrappedObject)
            {
                CodeMemberProperty property = new CodeMemberProperty();
                property.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                property.Name = ReplaceInvalidCharacters(nameValuePair.Key,provider);
                property.HasGet = true;
                property.Type = new System.CodeDom.CodeTypeReference(typeof(string));   
                //Property getter
                property.GetStatements.Add(new CodeMethodReturnStatement(
                    new CodeIndexerExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_dictionary"), new CodePrimitiveExpression(nameValuePair.Key))));

                // The setter assigns through the indexer, which overwrites the value stored under
                // that key in the wrapped dictionary.
                property.HasSet = true;
                //Property setter
                property.SetStatements.Add(new CodeAssignStatement(
                    new CodeIndexerExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_dictionary"), new CodePrimitiveExpression(nameValuePair.Key))
                    , new CodePropertySetValueReferenceExpression()));
                
                aClass.Members.Add(property);
            }

            // The constructor stores the passed dictionary reference itself. This is how the
            // instance created below shares state with the caller.
            CodeConstructor constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            constructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Dictionary<string, TValue>), "dict"));
            CodeFieldReferenceExpression dictReference = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "_dictionary");
            constructor.Statements.Add(new CodeAssignStatement(dictReference, new CodeArgumentReferenceExpression("dict")));
            aClass.Members.Add(constructor);

            // This is required by the ICustomData interface. It is of no use here.
            CodeMemberMethod dispatchCall = new CodeMemberMethod();
            dispatchCall.Name = "DispatchCall";
            dispatchCall.ReturnType = new CodeTypeReference("Object[]");
            dispatchCall.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            dispatchCall.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "callName"));
            dispatchCall.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Object[]), "inParams"));
            dispatchCall.Statements.Add(new CodeMethodReturnStatement(new CodeArrayCreateExpression(typeof(Object), 0)));
            aClass.Members.Add(dispatchCall);

            // The compiler resolves iwntypen.dll from two /lib directories: the runtime directory
            // and the one given by GetCompilerPathForIwntypen.
            CompilerParameters options = new CompilerParameters(new string[] { "iwntypen.dll" });
            // The trailing separator is trimmed so the closing quote does not follow a backslash,
            // which command-line parsing would read as an escaped quote.
            options.CompilerOptions = String.Format(" /lib:\"{0}\",\"{1}\"", System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory().TrimEnd('\\', '/'),
                DynamicICustomDataDictionaryWrapperFactory.GetCompilerPathForIwntypen());
            options.GenerateInMemory = true;

            CompilerResults results = provider.CompileAssemblyFromDom(options, compileUnit);

            // Any compiler error, such as two keys sanitised to the same property name, is
            // gathered into one message and thrown instead of returning an instance.
            if (results.Errors.HasErrors)
            {
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendLine(string.Format("Compiler errors generating  {0}", className));
                foreach (CompilerError anError in results.Errors)
                {
                    errorMessage.AppendLine(anError.ErrorText);
                }
                throw new Exception(errorMessage.ToString());
            }

            object[] args = new object[] { wrappedObject };

            // The dictionary is the single constructor argument. The instance is returned as
            // object, and the caller casts it to ICustomData.
            return results.CompiledAssembly.CreateInstance("DynamicICustomDataDictionaryWrapperFactoryGeneratedClasses." + className,
                false,
                BindingFlags.CreateInstance,
                null,
                args,
                null,
                null);
        }

        /// <summary>
        /// Runs the provider's validity check and CreateValidIdentifier first. It then turns every
        /// non-word character into an underscore and prefixes a leading digit with one. For
        /// example, "2nd-line" becomes "2nd_line" and then "_2nd_line".
        /// </summary>
        static string ReplaceInvalidCharacters(string propertyName,CodeDomProvider provider)
        {
            if (!provider.IsValidIdentifier(propertyName))
            {
                propertyName = provider.CreateValidIdentifier(propertyName);
            }
            // extra check to ensure characters are valid as fields can contain alphanumeric characters
            // wher as properties don't all alphanumeric characters are replaced with the underscore character (_).
            propertyName = Regex.Replace(propertyName, @"[^\w_]", "_");
            if (propertyName.Length > 0 && char.IsDigit(propertyName[0]))
                propertyName = "_" + propertyName;
            return propertyName;
        }

        /// <summary>
        /// Returns the directory part of the path stored in a local-machine registry value, which
        /// the compiler uses as a /lib search directory.
        /// </summary>
        public static string GetCompilerPathForIwntypen()
        {
            // HKEY_LOCAL_MACHINE/SOFTWARE/Allador Software/TaskCentre/OEMEXEPath  = C:\Program Files\Allador Software\TaskCentre\SwApps\Private\Release
            // but C# code is compiled against csc.exe located in C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727
            // THIS PROBLEM IS CAUSED BY C# CODEDOM
            using (RegistryKey oemExePathKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Allador Software\TaskCentre"))
            {
                return Path.GetDirectoryName((string)oemExePathKey.GetValue("OEMEXEPath"));
            }
        }
    }
}
