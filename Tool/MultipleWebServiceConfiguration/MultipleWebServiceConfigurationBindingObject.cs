using System;
using System.Collections.Generic;
using Lanrinex;
using iww.TimeSeries;
using Tool.Controls;
using Tool.Helpers;
using Resources = Tool.Resources.Constants;

namespace Tool.MultipleWebServiceConfiguration
{
    using Language = Tool.Resources.Constants._Strings;
    /// <summary>
    /// Provides data binding to the LANRINEX object
    /// </summary>
    public class MultipleWebServiceConfigurationBindingObject : LanrinexBindingObject, INameDescription
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">The LANRINEX model being bound</param>
        public MultipleWebServiceConfigurationBindingObject(Lanrinex.Lanrinex model)
            : base(model)
        { }

        /// <summary>
        /// Name of the Lanrinex
        /// </summary>
        public string Name
        {
            // Name and Description read and write the wrapped Lanrinex directly, with no copy in
            // between.
            get { return Lanrinex.Name; }
            set { Lanrinex.Name = value; }
        }

        /// <summary>
        /// Description of the Lanrinex
        /// </summary>
        public string Description
        {
            get { return Lanrinex.Description; }
            set { Lanrinex.Description = value; }
        }


        /// <summary>
        /// The selected index of the web service list that is displayed 
        /// on the web service tab.
        /// Used by the controller and the form to keep track of the list selection
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Currently selected web service, based on SelectedIndex
        /// </summary>
        public WebService SelectedWebService { get { return this.WebServices[this.SelectedIndex]; } }

        /// <summary>
        /// Collection of constants and export parameters
        /// </summary>
        public object Constants { get { return Lanrinex.Constants; } }

        /// <summary>
        /// List of WebServices
        /// </summary>
        public Collection<WebService> WebServices { get { return Lanrinex.WebServices; } }

        /// <summary>
        /// Clone for dialog. It wraps the same Lanrinex rather than copying it.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The clone shares the same Lanrinex, so edits made through the clone change the original
            // model too.
            return new MultipleWebServiceConfigurationBindingObject(this.Lanrinex);
        }

        /// <summary>
        /// Validates the entire object for the main dialog
        /// </summary>
        /// <returns></returns>
        public override ValidationResult Validate()
        {
            // name
            if (string.IsNullOrEmpty(this.Name))
            {
                return new ValidationResult(Language.MultipleWebServiceConfigurationForm_MissingConfigName);
            }
            // Holds the names already seen, so the first repeated constant or export parameter
            // name is reported.
            var usedParameterNames = new HashSet<string>();

            // constants and export params            
            foreach (var param in this.Constants as Collection<ExportParameter>)
            {
                // Each parameter name must pass the operation/parameter name rule before the
                // duplicate check runs; the first failure is returned at once.
                var paramValidationResult = ValidationHelper.ValidateOperationOrParameterName(param.Name, string.Format(Language.RunTimeAttributeBindingObject_Invalid_defauxlt_value_message, param.Name));
                if (!paramValidationResult.IsValid)
                {
                    return paramValidationResult;
                }                
                if (usedParameterNames.Contains(param.Name))
                {
                    return new ValidationResult(Language.MultipleWebServiceConfigurationForm_DuplicateParameterName);
                }
                else
                {
                    usedParameterNames.Add(param.Name);
                }
                if (string.IsNullOrEmpty(param.Name))
                {
                    return new ValidationResult(Language.MultipleWebServiceConfigurationForm_MissingParameterName);
                }
            }

            // see if any of the web services have the same name, if true then return false 
            Boolean webSvcNameNotUnique = false;
            foreach (WebService svc1 in this.Lanrinex.WebServices)            
            {
                foreach (WebService svc2 in this.Lanrinex.WebServices)
                {
                    // The reference check keeps a service from matching itself, so only two
                    // distinct services with equal names count as a duplicate.
                    if (svc2 != svc1 && svc1.Name == svc2.Name)
                    {
                        webSvcNameNotUnique = true;
                        // Only the inner loop ends here; the flag then makes the outer loop return
                        // with svc1's name.
                        break;
                    }
                }
                if (webSvcNameNotUnique)          
                {
                   
                    return new ValidationResult(string.Format(Language.MultipleWebServiceConfiguration_Webserv_Name_Not_Unique, svc1.Name));
                }                
            }
          
            return new ValidationResult();
        }
    }

}
