/*
 * Asks the user for credentials and returns them as CredentialsData, or null if the dialog fails.
 */
using solvelio;

namespace Tool.Credentials
{
    public static class CredentialsHelper
    {
        public static CredentialsData PromptForCredentials(bool isHttps)
        {
            // Over plain HTTP only username and password are offered, so Mode is fixed to
            // Credentials.
            if (!isHttps)
            {
                CredentialsBindingObject bo = new CredentialsBindingObject();
                if (new CredentialsController(bo).Process())
                {
                    return new CredentialsData
                           {
                               Mode = CredentialsMode.Credentials,
                               Credentials = bo.Credentials
                           };
                }
            }
            else
            {
                // Over HTTPS the user may also choose a client certificate, and the mode comes
                // from that choice.
                CredentialsChoiceBindingObject bo = new CredentialsChoiceBindingObject();
                if (new CredentialsChoiceController(bo).Process())
                {
                    return new CredentialsData
                           {
                               Mode = bo.Mode,
                               Certificate = bo.Certificate,
                               Credentials = bo.Credentials
                           };
                }
            }

            // Reached whenever Process returns false.
            return null;
        }
    }
}
