using System.IO;
using solvelio.Interfaces.Parsers;
using Tool.Helpers;

namespace Tool.NewConfiguration
{
    /// <summary>
    /// The new-configuration wizard's choices: the name, and where the definition comes from (a
    /// local WSDL file, a WSDL URL, a .lanrinex file, or none for an HTTP service). After OK it
    /// holds the parsed WSDL (WsdlParserData) or the loaded project (Lanrinex).
    /// </summary>
    public class NewConfigurationBindingObject : LanrinexBindingObject
    {
        public NewConfigurationBindingObject(Lanrinex.Lanrinex lanrinex)
            : base(lanrinex)
        {
            Name = lanrinex.Name;
            // The form opens with the local WSDL option checked.
            IsLocalWsdl = true;
        }

        public string Name { get; set; }

        public string WsdlFilePath { get; set; }

        public string WsdlUrl { get; set; }

        public string LanrinexFilePath { get; set; }

        public bool IsLocalWsdl { get; set; }

        public bool IsRemoteWsdl { get; set; }

        public bool IsLanrinex { get; set; }

        public bool IsNoDefinition { get; set; }

        /// <summary>
        /// The WSDL read and parsed by the wizard.
        /// </summary>
        public IWSDLParserOutputData WsdlParserData { get; set; }

        /// <summary>
        /// The WSDL source of the chosen option: the file path or the URL.
        /// </summary>
        public string WsdlSource
        {
            get { return IsLocalWsdl ? WsdlFilePath : WsdlUrl; }
        }

        public override object Clone()
        {
            var clone = (NewConfigurationBindingObject)MemberwiseClone();
            clone.Lanrinex = CloneLanrinex(Lanrinex);
            return clone;
        }

        /// <summary>
        /// A name is required, and the chosen option needs its file (which must exist) or its URL
        /// (which must be well formed).
        /// </summary>
        public override ValidationResult Validate()
        {
            ValidationResult result = base.Validate();
            if (!result.IsValid)
            {
                return result;
            }
            if (string.IsNullOrEmpty(Name))
            {
                return new ValidationResult(Language.Text(LanguageConstants.ConfigurationNameRequired));
            }
            if (IsLocalWsdl && !File.Exists(WsdlFilePath))
            {
                return new ValidationResult(Language.Text(LanguageConstants.ErrorWhenReadingWSDLFile));
            }
            if (IsRemoteWsdl && !ValidationHelper.ValidateUrl(WsdlUrl))
            {
                return new ValidationResult(Language.Text(LanguageConstants.VerifyURL));
            }
            if (IsLanrinex && !File.Exists(LanrinexFilePath))
            {
                return new ValidationResult(Language.Text(LanguageConstants.LANRINEXFileText));
            }
            return result;
        }
    }
}
