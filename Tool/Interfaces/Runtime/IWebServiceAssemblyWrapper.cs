/*
 * Wraps a callable web service with setters for basic, digest, transparent Windows or named
 * Windows authentication, loading of call XML and cookies, DoCall, and output XML, error XML and
 * cookie results.
 */
namespace Tool.Interfaces.Runtime
{
    public interface IWebServiceAssemblyWrapper
    {
        void SetBasicAuthentication(string username, string password);

        void LoadCallData(string xmlCallData, string cookies);

        void SetDigestAuthentication(string username, string password);

        void SetTransparentWindowsAuthentication();

        void SetNamedWindowsAuthentication(string username, string password, string domain);

        void DoCall();

        string OutputXml { get; }

        string ErrorXml { get; }

        bool AllowCookiesMapping { get; set; }

        string Cookies { get; }

    }
}
