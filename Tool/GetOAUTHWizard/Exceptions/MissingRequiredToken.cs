/*
 * Exception whose localized message lists the given token names joined by commas.
 */
namespace Tool.GetOAUTHWizard.Exceptions
{
  public class MissingRequiredToken : System.ApplicationException
  {

    public MissingRequiredToken(params string[] tokens)
      : base(formatMessage(tokens))
    {
    }

    static string formatMessage(string[] tokens)
    {
      var message = Language.Text(LanguageConstants.MissingRequiredToken, string.Join(",", tokens));
      return message;
    }
  }
}
