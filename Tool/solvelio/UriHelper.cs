/*
 * Tells whether a string parses as a URI with scheme https; null or unparsable input gives false.
 */
using System;
namespace solvelio
{
  public class UriHelper
  {
    public static bool IsHTTPS(string uriString)
    {
      try
      {
        var uri = new Uri(uriString);
        return uri.Scheme.ToLower() == "https";
      }
      catch
      {
        return false;
      }
    }
  }
}
