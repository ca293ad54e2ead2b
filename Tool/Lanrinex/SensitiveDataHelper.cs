namespace Lanrinex {
  using System;
  using System.Security.Cryptography;
  using System.Text;

  /// <summary>
  /// Keeps sensitive values, such as the values of constants, out of the saved XML as plain text.
  /// They are protected for the current user of this machine.
  /// </summary>
  public static class SensitiveDataHelper {
    // Protection is salted, so each value is protected once a run: an unchanged project then dumps
    // the same text, which the dialogs compare to tell whether anything changed.
    private static readonly System.Collections.Generic.Dictionary<string, string> _protected = new System.Collections.Generic.Dictionary<string, string>();

    public static string Encrypt(string value) {
      if (String.IsNullOrEmpty(value)) {
        return value;
      }
      lock (_protected) {
        string text;
        if (!_protected.TryGetValue(value, out text)) {
          text = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
          _protected[value] = text;
        }
        return text;
      }
    }

    /// <summary>
    /// A value that was not protected here is given back as it is.
    /// </summary>
    public static string Decrypt(string value) {
      if (String.IsNullOrEmpty(value)) {
        return value;
      }
      try {
        byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(data);
      } catch (FormatException) {
        return value;
      } catch (CryptographicException) {
        return value;
      }
    }
  }
}
