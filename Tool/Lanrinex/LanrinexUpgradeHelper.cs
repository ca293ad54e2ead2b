namespace Lanrinex {
  using System;
  using System.IO;
  using System.Xml;

  /// <summary>
  /// Brings a saved project to the current format before it is read. The current format is the
  /// only one this build writes, so there is nothing to change in a project that is in it.
  /// </summary>
  public static class LanrinexUpgradeHelper {
    public static void UpgradeToCurrentVersion(XmlDocument document) {
    }

    /// <summary>
    /// Returns the project as a new stream, at its start.
    /// </summary>
    public static Stream UpgradeToCurrentVersionSax(Stream input) {
      MemoryStream output = new MemoryStream();
      input.CopyTo(output);
      output.Position = 0;
      return output;
    }

    /// <summary>
    /// True when the project needs no upgrade.
    /// </summary>
    public static bool UpgradeToCurrentVersionSax(XmlReader reader) {
      return true;
    }
  }
}
