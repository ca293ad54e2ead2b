namespace Lanrinex {
  using System;
  using System.Security.Cryptography;
  using System.Text;

  /// <summary>
  /// Keeps sensitive values, such as the values of constants, out of the saved XML as plain text.
  /// They are protected for the current user of this machine.
  /// </summary>
  public static class SensitiveDataHelper {
    public static string Encrypt(string value) {
      if (String.IsNullOrEmpty(value)) {
        return value;
      }
      byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
      return Convert.ToBase64String(data);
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
