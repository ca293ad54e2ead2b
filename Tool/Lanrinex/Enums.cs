namespace Lanrinex {
  /// <summary>
  /// The kind of HTTP service, which decides how its operations are made and their answers read.
  /// </summary>
  public enum WebServiceType {
    Other,
    ODATA,
    SDATA,
    GDATA,
    Custom
  }

  public enum BasicDigestAuthenticationMode {
    Automatic,
    Basic,
    Digest
  }
}

/// <summary>
/// Imported by the core's SOAP wrapper, which uses no type of them.
/// </summary>
namespace Lanrinex.SAP {
  internal static class NamespacePlaceholder {
  }
}

namespace Lanrinex.ErrorHandling {
  internal static class NamespacePlaceholder {
  }
}
