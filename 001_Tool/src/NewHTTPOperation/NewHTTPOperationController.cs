namespace Tool.NewHTTPOperation
{
    /// <summary>
    /// Asks for a new HTTP operation's name and method.
    /// </summary>
    public class NewHTTPOperationController : Controller
    {
        private NewHTTPOperationBindingObject _bo;
        private NewHTTPOperationForm _form;

        public NewHTTPOperationController(NewHTTPOperationBindingObject bo)
            : base(bo)
        {
            _bo = bo;
        }

        public override bool Process()
        {
            _form = new NewHTTPOperationForm(this);
            return Process(_form, _bo);
        }
    }
}
