/*
 * Runs an action as is, or with the process-wide ServicePointManager protocol set to TLS 1.2, and
 * restores the earlier protocol once the action returns.
 */
using System;
using System.Net;

namespace solvelio
{
  public class TlsHelper
  {
    public static void WithTLS12Security(Action a, bool useTLS12)
    {
      if (useTLS12)
      {
        var before = ServicePointManager.SecurityProtocol;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        a();
        ServicePointManager.SecurityProtocol = before;
      }
      else
      {
        a();
      }
    }
  }
}
