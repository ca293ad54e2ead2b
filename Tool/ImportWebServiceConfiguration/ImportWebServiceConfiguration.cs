/*
 * Runs a dialog that names an imported web-service configuration, asks for its required
 * parameters, and then finishes and stores it. The binding object flattens the Lanrinex's import
 * parameters, keeps only those that must be entered, and seeds each one with its default value. It
 * checks the name against existing configurations and checks each required value. The controller
 * binds the parameters to the form on load and keeps a tip in step with the selected row. On OK it
 * rewrites the Lanrinex, shows an OAuth2 dialog for each OAuth2 service, copies the name onto a
 * lone service and saves unless saving is skipped.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Lanrinex;
using Tool.Controls.OAuth2;
using Tool.Helpers;
using Tool.Resources;

namespace Tool.ImportWebServiceConfiguration
{
    #region BindingObject

    public class ImportWebServiceConfigurationBindingObject : BindingObject
    {
        private Lanrinex.Lanrinex _lanrinex;
        private ConfigurationCollection _configurations;
        /// <summary>
        /// Holds every flattened parameter only briefly in the constructor; after construction it
        /// holds the required subset, and the form's binding source shares this same list.
        /// </summary>
        private List<ExportParameter> _parameters;

        public ImportWebServiceConfigurationBindingObject(Lanrinex.Lanrinex lanrinex, ConfigurationCollection configurations)
        {
            _lanrinex = lanrinex;
            SkipSavingLanrinexToStore = false;
            // Must be assigned before GetRequiredParameters runs, because that method reads this
            // field and not an argument.
            _parameters = ExportParametersHelper.FlattenParameters(lanrinex, WorkMode.Import);
            _parameters = GetRequiredParameters();
            foreach (Lanrinex.ExportParameter parameter in _parameters)
            {
                // A required parameter with a non-empty default therefore passes Validate without
                // any user input.
                parameter.Value = parameter.DefaultValue;
            }
            // May be null, in which case Validate skips the duplicate-name check.
            _configurations = configurations;
        }

        /// <summary>
        /// Builds a new list of the MustBeEntered entries in their original order. For example, A
        /// (required), B (optional), C (required) gives [A, C].
        /// </summary>
        private List<ExportParameter> GetRequiredParameters()
        {
            List<ExportParameter> output = new List<ExportParameter>();
            foreach (Lanrinex.ExportParameter parameter in _parameters)
            {
                if (parameter.MustBeEntered)
                {
                    output.Add(parameter);
                }
            }
            return output;
        }

        /// <summary>
        /// When true, OnOkJob neither copies the name onto a single service nor saves to the store,
        /// and it reports success.
        /// </summary>
        public bool SkipSavingLanrinexToStore { get; set; }

        public Lanrinex.Lanrinex Lanrinex
        {
            get { return _lanrinex; }
        }

        public List<ExportParameter> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Reads and writes the wrapped Lanrinex directly, so an edit in the form changes that
        /// object at once.
        /// </summary>
        public string Name
        {
            get { return _lanrinex.Name; }
            set { _lanrinex.Name = value; }
        }

        public override object Clone()
        {
            // The Lanrinex is cloned but the configuration collection is shared, so the copy is
            // checked against the same existing names.
            return new ImportWebServiceConfigurationBindingObject(BindingObject.CloneLanrinex(_lanrinex), _configurations);
        }

        public override ValidationResult Validate()
        {
            // A failure from the base checks is returned as is, before any check in this class
            // runs.
            ValidationResult result = base.Validate();
            if (!result.IsValid)
            {
                return result;
            }

            if (_configurations != null)
            {
                // The duplicate-name check runs before the empty-name check. The == comparison is
                // case-sensitive, so "Orders" does not clash with "orders".
                foreach (LanrinexDeferrableLoadWrapper wrapper in _configurations.Current)
                {
                    if (wrapper.Name == Name)
                    {
                        return new ValidationResult(Language.Text(LanguageConstants.ConfigurationNameExists, Name));
                    }
                }
            }

            if (string.IsNullOrEmpty(Name))
            {
                return new ValidationResult(Language.Text(LanguageConstants.ConfigurationNameRequired));
            }

            // Only the first required parameter with a null or empty value is reported.
            foreach (Lanrinex.ExportParameter param in _parameters)
            {
                if (param.MustBeEntered && string.IsNullOrEmpty(param.Value))
                {
                    return new ValidationResult(Language.Text(LanguageConstants.ExportRequiredParameterHasNoValue, param.Name));
                }
            }
            return new ValidationResult();
        }
    }

    #endregion BindingObject

    #region Controller

    public class ImportWebServiceConfigurationController : Controller
    {
        private ImportWebServiceConfigurationBindingObject _bo;
        /// <summary>
        /// Null until Process creates the form, so OnLoad and OnSelectedParameterChanged can only
        /// run after that.
        /// </summary>
        private ImportWebServiceConfigurationForm _form;

        public ImportWebServiceConfigurationController(ImportWebServiceConfigurationBindingObject bo) : base(bo)
        {
            _bo = bo;
        }

        public void OnSelectedParameterChanged()
        {
            // SelectedIndex indexes Parameters directly, which works because that same list is the
            // binding source's data. An index of -1 clears the tip.
            if (_form.SelectedIndex >= 0)
            {
                if (!string.IsNullOrEmpty(_bo.Parameters[_form.SelectedIndex].TipText))
                {
                    _form.parameterTip.TipText = _bo.Parameters[_form.SelectedIndex].TipText;
                }
                else
                {
                    _form.parameterTip.TipText = Language.Text(LanguageConstants.WebServiceDialogParameterTipHelp);
                }

            }
            else
            {
                _form.parameterTip.TipText = "";
            }
        }

        #region Window Event functions

        public override void OnHelp()
        {
            LaunchHelp(HelpMapping.ImportWebServiceConfiguration);
        }

        #endregion Window Event functions

        #region Main Event Functions

        public void OnLoad()
        {
            if (_bo.Parameters != null)
            {
                foreach (ExportParameter param in _bo.Parameters)
                {
                    // Changes the shared parameter objects before binding so that each row has a
                    // label to show; for example, a parameter with no friendly name shows its
                    // Name.
                    if (string.IsNullOrEmpty(param.FriendlyName))
                    {
                        param.FriendlyName = param.Name;
                    }
                }
            }

            // Assigned after the friendly names are filled, so the first display already includes
            // them.
            _form.exportParameterBindingSource.DataSource = _bo.Parameters;
        }

        public override bool OnOkJob()
        {
            // When the base OK step fails, nothing is rewritten or saved and the method returns
            // false.
            if (base.OnOkJob())
            {
                // Both helpers change the Lanrinex in place before any dialog or save sees it.
                ExportParametersHelper.RemovePrefixes(_bo.Lanrinex);

                WsdlHelper.UpdateSoapLocations(_bo.Lanrinex, WorkMode.Import);

                // The OAuth2 dialogs are modal and open one after another in WebServices order.
                // Their results are ignored, so cancelling one does not stop the save.
                foreach (WebService webService in _bo.Lanrinex.WebServices)
                {
                    var httpWebService = webService as HttpWebService;
                    if (httpWebService != null && httpWebService.AuthMode == HttpWebService.HttpAuthModeEnum.OAuth2)
                    {
                        var oauthContainer = new OAuth2Container()
                        {
                            WebService = httpWebService
                        };
                        oauthContainer.ShowDialog();
                    }
                    var wsdlWebService = webService as WsdlWebService;
                    if (wsdlWebService != null && wsdlWebService.AuthMode == WsdlWebService.WsdlAuthModeEnum.OAuth2)
                    {
                        var oauthContainer = new OAuth2Container()
                        {
                            WebService = wsdlWebService
                        };
                        oauthContainer.ShowDialog();
                    }
                }

                // A single service carries the name chosen here, which its editor gives the
                // configuration on OK.
                if (!_bo.SkipSavingLanrinexToStore && !_bo.Lanrinex.IsMultiple && _bo.Lanrinex.WebServices.Count == 1)
                {
                    _bo.Lanrinex.WebServices[0].Name = _bo.Name;
                }

                // The || short-circuits: when saving is skipped the store is never touched;
                // otherwise the save result decides whether OK succeeds.
                return _bo.SkipSavingLanrinexToStore || ConfigurationCollection.SaveLanrinexToStoreOrErrorMessage(_bo.Lanrinex);
            }

            return false;
        }

        #endregion Main Event Functions

        #region Process

        public override bool Process()
        {
            // A new form is built for each call and wired to this controller, so _form is set
            // before the form's Load event calls OnLoad.
            _form = new ImportWebServiceConfigurationForm(this, _bo);

            return Process(_form, _bo);
        }

        #endregion Process
    }

    #endregion Controller
}
