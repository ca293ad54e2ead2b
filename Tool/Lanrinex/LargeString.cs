namespace Lanrinex {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Compression;
  using System.Reflection;
  using System.Text;
  using System.Text.RegularExpressions;
  using TIAPI.StrongTypes;

  /// <summary>
  /// A text value, such as a schema or a mapping, that is read and written through readers,
  /// writers and streams as well as whole.
  /// </summary>
  public class LargeString : LanrinexObject, IDisposable {
    private StringBuilder _value = new StringBuilder();

    public LargeString() {
    }

    public static LargeString Create(TextReader reader) {
      LargeString result = new LargeString();
      result.CopyFrom(reader);
      return result;
    }

    public string Value {
      get { return _value.ToString(); }
      set { _value.Clear().Append(value); }
    }

    public bool Empty {
      get { return _value.Length == 0; }
    }

    public void CopyFrom(LargeString source) {
      Value = source == null ? null : source.Value;
    }

    public void CopyFrom(TextReader reader) {
      Value = reader.ReadToEnd();
    }

    public TextReader CreateReader() {
      return new StringReader(Value);
    }

    /// <summary>
    /// Starts the value anew; what is written to the writer is the value.
    /// </summary>
    public TextWriter CreateWriter() {
      _value.Clear();
      return new StringWriter(_value);
    }

    /// <summary>
    /// The value as bytes with a byte order mark: UTF-16 when the text declares it, else UTF-8.
    /// Each call gives a new stream at its start, so closing it leaves this value as it is.
    /// </summary>
    public Stream NonClosableRewindedStream {
      get {
        string value = Value;
        Encoding encoding = Regex.IsMatch(value, "^\\s*<\\?xml[^>]*encoding\\s*=\\s*[\"']utf-16", RegexOptions.IgnoreCase)
          ? Encoding.Unicode : Encoding.UTF8;
        MemoryStream stream = new MemoryStream();
        byte[] preamble = encoding.GetPreamble();
        stream.Write(preamble, 0, preamble.Length);
        byte[] bytes = encoding.GetBytes(value);
        stream.Write(bytes, 0, bytes.Length);
        stream.Position = 0;
        return stream;
      }
    }

    public void WriteTo(FieldWriter writer) {
      writer.Write(this);
    }

    public void Dispose() {
    }
  }

  /// <summary>
  /// A large string that belongs to a project and is saved with it.
  /// </summary>
  public class LanrinexLargeString : LargeString {
    Type _selfType = MethodBase.GetCurrentMethod().DeclaringType;

    public LanrinexLargeString() {
    }

    internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax() {
      foreach (var it in base.WriteXmlElementSax())
        yield return it;
      foreach (var it in writeXml("Value", Value))
        yield return it;
    }

    protected override void OnAttributeSax(string name, string value) {
      if (name == "Value") {
        Value = value;
      } else {
        base.OnAttributeSax(name, value);
      }
    }
  }

  /// <summary>
  /// Reads a text field of a store entry; when its flag field says so, the text is kept
  /// gzip-compressed in base64.
  /// </summary>
  public class FieldReader : StringReader {
    public FieldReader(IEntryData entry, string fieldName, string compressedFlagFieldName)
      : base(read(entry, fieldName, compressedFlagFieldName)) {
    }

    /// <summary>
    /// A field that was never written reads as empty, and a missing flag as not compressed.
    /// </summary>
    private static string read(IEntryData entry, string fieldName, string compressedFlagFieldName) {
      string text = Convert.ToString(getField(entry, fieldName)) ?? "";
      object flag = getField(entry, compressedFlagFieldName);
      if (flag == null || !Convert.ToBoolean(flag) || text.Length == 0) {
        return text;
      }
      using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress))
      using (var reader = new StreamReader(input, Encoding.UTF8)) {
        return reader.ReadToEnd();
      }
    }

    private static object getField(IEntryData entry, string fieldName) {
      try {
        return entry.GetField(fieldName);
      } catch (FieldNotFoundException) {
        return null;
      }
    }
  }

  /// <summary>
  /// Writes a text field of a store entry, compressed or not, and sets its flag field to match.
  /// </summary>
  public class FieldWriter : IDisposable {
    private IEntryData _entry;
    private string _fieldName;
    private string _compressedFlagFieldName;
    private bool _compress;

    public FieldWriter(IEntryData entry, string fieldName, string compressedFlagFieldName, bool compress) {
      _entry = entry;
      _fieldName = fieldName;
      _compressedFlagFieldName = compressedFlagFieldName;
      _compress = compress;
    }

    public void Write(LargeString value) {
      string text = value == null ? "" : value.Value;
      if (_compress) {
        var output = new MemoryStream();
        using (var zip = new GZipStream(output, CompressionMode.Compress)) {
          byte[] bytes = Encoding.UTF8.GetBytes(text);
          zip.Write(bytes, 0, bytes.Length);
        }
        text = Convert.ToBase64String(output.ToArray());
      }
      _entry.SetField(_fieldName, text);
      _entry.SetField(_compressedFlagFieldName, _compress);
    }

    public void Dispose() {
    }
  }
}
