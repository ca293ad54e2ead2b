/*
 * Opens a CredentialsForm on the binding object and returns the result of the base Process.
 */
namespace Tool.Credentials
{
    public class CredentialsController : Controller
    {
        private CredentialsBindingObject _bo;
        private CredentialsForm _form;

        public CredentialsController(CredentialsBindingObject bo)
            : base(bo)
        {
            _bo = bo;
        }

        public override bool Process()
        {
            // A new form is built on every call.
            _form = new CredentialsForm(this, _bo);
            return Process(_form, _bo);
        }
    }
}
