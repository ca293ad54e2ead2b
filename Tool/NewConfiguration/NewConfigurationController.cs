using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using solvelio;
using solvelio.Interfaces.Parsers;
using Tool.Helpers;
using Tool.Parsers;

namespace Tool.NewConfiguration
{
    /// <summary>
    /// The new-configuration wizard. The user names the configuration and picks where its
    /// definition comes from; OK reads and parses a WSDL through the versioned core, or loads a
    /// .lanrinex file into the binding object's project. DialogSequences then opens the editor
    /// that fits.
    /// </summary>
    public class NewConfigurationController : Controller
    {
        private NewConfigurationBindingObject _bo;
        private NewConfigurationForm _form;
        // False when the wizard only adds services to a project that the caller edits itself.
        private bool _editLanrinexAfterImport;

        public NewConfigurationController(NewConfigurationBindingObject bo, bool editLanrinexAfterImport)
            : base(bo)
        {
            _bo = bo;
            _editLanrinexAfterImport = editLanrinexAfterImport;
        }

        public override bool Process()
        {
            _form = new NewConfigurationForm(this, _bo);
            return Process(_form, _bo);
        }

        public void OnLoad()
        {
            _form.RefreshUI();
        }

        public void OnWsdlLocalChecked()
        {
            setOption(true, false, false, false);
        }

        public void OnWsdlRemoteChecked()
        {
            setOption(false, true, false, false);
        }

        public void OnLanrinexLocalChecked()
        {
            setOption(false, false, true, false);
        }

        public void OnNoDefinitionChecked()
        {
            setOption(false, false, false, true);
        }

        private void setOption(bool localWsdl, bool remoteWsdl, bool lanrinex, bool noDefinition)
        {
            _bo.IsLocalWsdl = localWsdl;
            _bo.IsRemoteWsdl = remoteWsdl;
            _bo.IsLanrinex = lanrinex;
            _bo.IsNoDefinition = noDefinition;
            if (_form != null)
            {
                _form.RefreshUI();
            }
        }

        public void BrowseWsdl()
        {
            string file = DialogHelper.GetWsdlFile();
            if (file != "")
            {
                _bo.WsdlFilePath = file;
                _form.RefreshUI();
            }
        }

        public void BrowseLanrinex()
        {
            string file = DialogHelper.GetLanrinexFile();
            if (file != "")
            {
                _bo.LanrinexFilePath = file;
                _form.RefreshUI();
            }
        }

        /// <summary>
        /// Reads the chosen definition; the wizard stays open when it cannot be read.
        /// </summary>
        public override bool OnOkJob()
        {
            try
            {
                if (_bo.IsLocalWsdl || _bo.IsRemoteWsdl)
                {
                    _bo.WsdlParserData = parseWsdl(_bo.WsdlSource, _bo.IsLocalWsdl);
                }
                else if (_bo.IsLanrinex)
                {
                    _bo.Lanrinex.Load(_bo.LanrinexFilePath, true);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(_form, Language.Text(LanguageConstants.IDS_WST_NC_CANNOT_GET_WSDL, x.Message),
                    _form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return base.OnOkJob();
        }

        /// <summary>
        /// Reads the WSDL (and what it imports) and parses it for the project's core version.
        /// </summary>
        private IWSDLParserOutputData parseWsdl(string source, bool isLocal)
        {
            var core = new VersionedCore(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _bo.Lanrinex.CoreVersion);
            IWSDLReader reader = core.CreateWSDLReader(source, isLocal, false, null);
            LongParsingWrapper.Run();
            try
            {
                LongParsingWrapper.InvokeReader(reader);
                IWSDLParser parser = core.CreateWSDLParser(reader, _bo.Lanrinex);
                LongParsingWrapper.InvokeParse(parser);
                if (parser.LastException != null)
                {
                    throw parser.LastException;
                }
                return parser.GetData();
            }
            finally
            {
                LongParsingWrapper.Stop();
            }
        }
    }
}
