namespace Tool.Credentials
{
    public class CredentialsChoiceBindingObject : BindingObject, System.ComponentModel.INotifyPropertyChanged
    {
        private solvelio.CredentialsMode _mode;

        public solvelio.CredentialsMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                // Raising change events for the two derived flags makes bindings to
                // UsesCredentialsMode and UsesCertificateMode re-read them whenever the mode is
                // assigned, even to the same value.
                notify("UsesCredentialsMode");
                notify("UsesCertificateMode");
            }
        }

        public bool UsesCredentialsMode { get { return Mode == solvelio.CredentialsMode.Credentials; } }

        private void notify(string p)
        {
            // The null check skips raising when nothing has subscribed yet.
            if (this.PropertyChanged != null) { this.PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(p)); }
        }

        public bool UsesCertificateMode { get { return Mode == solvelio.CredentialsMode.Certificate; } }

        public System.Net.ICredentials Credentials
        {
            // A new NetworkCredential is built from the current name, password and domain on every
            // read, so later edits show up on the next read.
            get { return new System.Net.NetworkCredential(UserName, Password, Domain); }
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }

        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; set; }

        public override object Clone()
        {
            // The initializer runs the Mode setter on the copy before anyone can subscribe, so no
            // handler fires, and the copy shares the same certificate object.
            return new CredentialsChoiceBindingObject
            {
                Mode = this.Mode,
                UserName = this.UserName,
                Password = this.Password,
                Domain = this.Domain,
                Certificate = this.Certificate
            };
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
