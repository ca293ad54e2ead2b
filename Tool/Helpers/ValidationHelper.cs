/*
 * Static checks used when editing operations, parameters, URLs and marker text, plus a test for
 * whether a binding object still holds a certificate its chosen authentication mode no longer
 * uses. The name checks build on ValidateLettersNumbersOnly, which combines XML name rules with a
 * ban on colons and dots. The operation name check first tests uniqueness across the project's
 * multiple operations and web service operations. Failures come back as false, as a
 * ValidationResult built with a message, or, in ValidateOperationNameWithErrorMessage, as a
 * message box.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Windows;
using System.Windows.Forms;
using Tool.Helpers;
using Tool.WSDLConfiguration;
using Tool.HTTPConfiguration;
using Lanrinex;

namespace Tool.Helpers
{
    public static class ValidationHelper
    {
        /// <summary>
        /// Matches "{=" followed by one or more characters other than "{" and then "}", as in
        /// "{=Name}"; "{=}" does not match.
        /// </summary>
        public const string MARKER_REGEXP_PATTERN = @"\{\=[^\{]+\}";   

        
        public static bool ValidateUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Needs at least one marker, then removes all of them and fails if any "{=" is left.
        /// Example: "{=A} and {=B}" leaves " and " and passes, while "{={=x}" leaves "{=" and
        /// fails.
        /// </summary>
        public static bool ValidateMultipleMarkerText(string text)
        {
            if (!ValidationHelper.ContainsMarker(text))
                return false;
            // Replace every marker with an empty string and check if there is a left over marker marker
            string cleanedString = Regex.Replace(text, MARKER_REGEXP_PATTERN, "");
            return cleanedString.Contains("{=") ? false : true; // Check if there is a left over marker
        }

        public static bool ContainsMarker(string marker)
        {
            return new Regex(MARKER_REGEXP_PATTERN).Match(marker).Success;
        }

        /// <summary>
        /// Returns a result built with errorMessage when the name fails ValidateLettersNumbersOnly,
        /// and a parameterless result otherwise.
        /// </summary>
        public static ValidationResult ValidateOperationOrParameterName(string name, string errorMessage)
        {
            if (ValidateLettersNumbersOnly(name))
            {
                return new ValidationResult();
            }
            else
            {
                return new ValidationResult(errorMessage);
            }
        }

        /// <summary>
        /// Accepts up to 511 characters; a name of exactly 512 gets the error result.
        /// </summary>
        public static ValidationResult ValidateFriendlyParameterNameLength(string name)
        {
            if (name.Length < 512)
            {
                return new ValidationResult();
            }
            else
            {
                return new ValidationResult("The Friendly Name Parameter is longer than 512 characters.");
            }
        }

        /// <summary>
        /// Uniqueness is checked before the character rules, so a duplicate name reports only the
        /// duplicate message.
        /// </summary>
        public static ValidationResult ValidateOperationNameValidationResult(MultipleOperation multiOp)
        {
            if (!IsUniqueName(multiOp))
            {
                return new ValidationResult(Language.Text(LanguageConstants.MsgOpNameExists, multiOp.Name));
            }

            return ValidateOperationOrParameterName(multiOp.Name, Language.Text(LanguageConstants.MsgErrorWhereOpNameExistsWhereOpNameCanOnlyContainCharnOrLetters, multiOp.Name));
            
        }

        /// <summary>
        /// A name clashes with another multiple operation of the same project that has a different
        /// GUID, or with any operation of the project's WSDL or HTTP web services; comparison is
        /// exact and case sensitive, and the loop stops at the first clash. Services of other kinds
        /// leave the result unchanged.
        /// </summary>
        static bool IsUniqueName(MultipleOperation multiOp)
        {
            bool isUnique = true;
            if (multiOp.Project.MultipleOperations.FirstOrDefault(c1 => c1.Name == multiOp.Name && c1.GUID != multiOp.GUID) == null)
            {
                foreach (var item in multiOp.Project.WebServices)
                {
                    WsdlWebService wsdlService = item as WsdlWebService;
                    HttpWebService httpService = item as HttpWebService;

                    if (wsdlService != null)
                    {
                        isUnique = wsdlService.Operations.FirstOrDefault(c1 => c1.Name == multiOp.Name) == null;
                    }
                    else if (httpService != null)
                    {
                        isUnique = httpService.Operations.FirstOrDefault(c1 => c1.Name == multiOp.Name) == null;
                    }

                    if (!isUnique)
                    {
                        break;
                    }
                }
            }
            else
            {
                isUnique = false;
            }
            return isUnique;
        }

        /// <summary>
        /// On failure the user sees a modal error box before false is returned.
        /// </summary>
        public static bool ValidateOperationNameWithErrorMessage(string name)
        {
            if (ValidateLettersNumbersOnly(name))
            {
                return true;
            }

            MessageBox.Show(Language.Text(LanguageConstants.MsgErrorWhereOpNameExistsWhereOpNameCanOnlyContainCharnOrLetters, name), Language.Text(LanguageConstants.MsgError), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        /// <summary>
        /// The text must be a valid XML name and contain no colon or dot, so underscores and
        /// hyphens still pass: "my_op-1" is accepted, while "1op" and "a.b" are not. The exception
        /// VerifyName throws for an invalid name becomes false.
        /// </summary>
        public static bool ValidateLettersNumbersOnly(string text)
        {
            try
            {
                XmlConvert.VerifyName(text);
                return !Regex.IsMatch(text, @"[:\.]");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when a certificate is still stored but the selected mode is not certificate
        /// authentication, for either WSDL or HTTP binding objects; any other binding object gives
        /// false.
        /// </summary>
        public static bool UserResignedFromCertificateBasedAuthorization(BindingObject bo)
        {
            if (bo is WSDLConfiguration.WSDLWebServiceConfigurationBindingObject)
            {
                WSDLWebServiceConfigurationBindingObject wsdlBo = bo as WSDLWebServiceConfigurationBindingObject;
                return wsdlBo.X509Certificate != null && wsdlBo.AuthMode != WsdlWebService.WsdlAuthModeEnum.X509Certificate;
            }
            else if (bo is HTTPConfiguration.HTTPWebServiceConfigurationBindingObject)
            {
                HTTPWebServiceConfigurationBindingObject httpBo = bo as HTTPWebServiceConfigurationBindingObject;
                return httpBo.X509Certificate != null && !httpBo.IsX509Authentication;
            }
            return false;
        }
    }
}
