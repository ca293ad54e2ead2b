/*
 * Shows the WSDL operation dialog and handles its cancel and help actions. The constructor stores
 * an MD5 hash of the project's XML dump. OnCancel compares that hash with the current dump, and
 * when the base cancel returns true but the dump differs, the result comes from
 * DialogHelper.SetCancelResult.
 */
using Tool.Helpers;
using System.Windows.Forms;
using Tool.Resources;

namespace Tool.WSDLOperationConfiguration
{
    public class WSDLOperationController : Controller
    {
        private string _originalLanrinexMD5;
        private WSDLOperationBindingObject _bo;
        private WSDLOperationConfiguration _form;

        public WSDLOperationController(WSDLOperationBindingObject bo)
            : base(bo)
        {
            _bo = bo;
            // Taken once at construction, before Process shows the form, so it reflects the
            // project before any edits made in this dialog.
            _originalLanrinexMD5 = DataHelper.Md5Hash(_bo.Operation.Project.XMLDumpStream);
        }

        /// <summary>
        /// Show the dialog and returns true if successfull
        /// </summary>
        public override bool Process()
        {
            _form = new WSDLOperationConfiguration(this, _bo);
            return Process(_form, _bo);
        }

        public override bool OnCancel()
        {
            bool result = base.OnCancel();

            if (result && !DataHelper.VerifyMd5Hash(_bo.Operation.Project.XMLDumpStream, _originalLanrinexMD5))
            {
                result = DialogHelper.SetCancelResult(_form, delegate() { return true; });
            }

            return result;
        }

        public override void OnHelp()
        {
            LaunchHelp(HelpMapping.WSDLOperationConfiguration);
        }
    }
}
