/*
 * Selects authentication either by credentials or by certificate.
 */
namespace solvelio
{
    public enum CredentialsMode { Credentials, Certificate }
}
