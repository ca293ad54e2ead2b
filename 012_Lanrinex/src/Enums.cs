namespace Lanrinex {
  /// <summary>
  /// The kind of HTTP service, which decides how its operations are made and their answers read.
  /// </summary>
  public enum WebServiceType {
    Other,
    ODATA,
    SDATA,
    GDATA
  }

  public enum BasicDigestAuthenticationMode {
    Automatic,
    Basic,
    Digest
  }
}

/// <summary>
/// Named in using directives of the model's files; the type of that name is Lanrinex.LanrinexObject.
/// </summary>
namespace LanrinexObject {
}
