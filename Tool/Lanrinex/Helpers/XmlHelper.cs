/*
 * Gives every object in a project's XML a fresh GUID while keeping the references between objects
 * intact. Attributes named GUID or Parent, or ending in Ref, are rewritten through one map from
 * old value to new value that is shared across the whole tree. An object's GUID and every
 * reference to it therefore get the same new value. RemapGuidSax does this on a stream: it loads
 * the whole document, remaps it and returns the result as a new stream.
 */
namespace Lanrinex.Helpers {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using System.Xml;

  /// <summary>
  /// Gives a project's objects new GUIDs: each GUID, Parent and ...Ref attribute gets the new value
  /// of its old GUID, so the references between objects still hold.
  /// </summary>
  public static class XmlHelper {
    public static Dictionary<string, string> NewGuidMap() {
      // Keys compare ignoring case, so one GUID written in upper case and in lower case maps to a
      // single new value.
      return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public static void RemapGuid(XmlDocument document) {
      RemapGuid(document.DocumentElement, NewGuidMap());
    }

    public static void RemapGuid(XmlNode node, Dictionary<string, string> guidMap) {
      if (node.Attributes != null) {
        foreach (XmlAttribute attribute in node.Attributes) {
          if (attribute.Name == "GUID" || attribute.Name == "Parent" || attribute.Name.EndsWith("Ref")) {
            attribute.Value = remap(attribute.Value, guidMap);
          }
        }
      }
      foreach (XmlNode child in node.ChildNodes) {
        RemapGuid(child, guidMap);
      }
    }

    public static Stream RemapGuidSax(Stream input) {
      XmlDocument document = new XmlDocument();
      document.Load(input);
      RemapGuid(document);
      MemoryStream output = new MemoryStream();
      // CloseOutput false keeps the memory stream open after the writer is disposed, and resetting
      // Position lets the caller read it from the start.
      using (XmlWriter writer = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(true), CloseOutput = false })) {
        document.Save(writer);
      }
      output.Position = 0;
      return output;
    }

    private static string remap(string value, Dictionary<string, string> guidMap) {
      Guid guid;
      // Values that do not parse as a GUID, and the all-zero GUID, are returned unchanged and
      // never enter the map.
      if (!Guid.TryParse(value, out guid) || guid == Guid.Empty) {
        return value;
      }
      string mapped;
      if (!guidMap.TryGetValue(value, out mapped)) {
        mapped = Guid.NewGuid().ToString();
        guidMap[value] = mapped;
      }
      return mapped;
    }
  }
}
