namespace Lanrinex {
  using System;

  /// <summary>
  /// The model's strings. An id names a string of the language resources; those resources are not
  /// part of this build, so the default text given by the caller is used.
  /// </summary>
  public static class LangaugeConstants {
    public enum WSMSTR : uint {
      Copy_of_ = 17
    }

    public static string GetStringDefault(uint id, string defaultString, params object[] args) {
      if (args == null || args.Length == 0) {
        return defaultString;
      }
      return String.Format(defaultString, args);
    }
  }
}
