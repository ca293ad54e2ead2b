/*
 * Models a WSDL-described SOAP service as a project object that holds its operations, parameters,
 * headers, WSDL and schema texts, endpoints and settings. Initialize replaces the starting
 * collections with ones the project creates. Their item constructors give new items the right
 * owner. It also creates the two URL parameters and names them. Saving writes the base properties
 * and then every public property of this class through reflection. Loading offers each element and
 * attribute to this class's properties first and passes anything left over to the base class.
 */
namespace Lanrinex {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Reflection;
  using global::Lanrinex.Attributes;

  /// <summary>
  /// SOAP web service described by a WSDL: its operations, the WSDLs and schemas it was read from,
  /// its endpoints, constants, global headers and authentication mode.
  /// </summary>
  public sealed class WsdlWebService : WebService {
    /// <summary>
    /// Each collection created in these field initializers is replaced in Initialize by one the
    /// project creates, so code that reads these properties before Initialize sees a separate empty
    /// collection.
    /// </summary>
    private Collection<WsdlOperation> _operations = new Collection<WsdlOperation>();
    [Attributes.TypeConstraint(typeof(WsdlOperation))]
    public Collection<WsdlOperation> Operations {
      get { return _operations; }
    }
    private Collection<ExportParameter> _constants = new Collection<ExportParameter>();
    [Attributes.TypeConstraint(typeof(ExportParameter))]
    public Collection<ExportParameter> Constants {
      get { return _constants; }
    }
    private Collection<Header> _globalHttpHeaders = new Collection<Header>();
    [Attributes.TypeConstraint(typeof(Header))]
    public Collection<Header> GlobalHttpHeaders {
      get { return _globalHttpHeaders; }
    }
    private Collection<string> _embeddedWsdls = new Collection<string>();
    [Attributes.TypeConstraint(typeof(string))]
    public Collection<string> EmbeddedWsdls {
      get { return _embeddedWsdls; }
    }
    private Collection<string> _importedSchemas = new Collection<string>();
    [Attributes.TypeConstraint(typeof(string))]
    public Collection<string> ImportedSchemas {
      get { return _importedSchemas; }
    }
    private Collection<string> _availableEndPoints = new Collection<string>();
    [Attributes.TypeConstraint(typeof(string))]
    public Collection<string> AvailableEndPoints {
      get { return _availableEndPoints; }
    }
    private Collection<ExportParameter> _serviceUrls = new Collection<ExportParameter>();
    [Attributes.TypeConstraint(typeof(ExportParameter))]
    public Collection<ExportParameter> ServiceUrls {
      get { return _serviceUrls; }
    }
    private Collection<PortOperationCollection> _portOperationCollection = new Collection<PortOperationCollection>();
    [Attributes.TypeConstraint(typeof(PortOperationCollection))]
    public Collection<PortOperationCollection> PortOperationCollection {
      get { return _portOperationCollection; }
    }
    /// <summary>
    /// There is no setter: the parameter object is created in Initialize, and the property hands
    /// out that same object.
    /// </summary>
    private ExportParameter _url;
    public ExportParameter Url {
      get { return _url; }
    }
    private ExportParameter _overriddenWebServiceUrl;
    public ExportParameter OverriddenWebServiceUrl {
      get { return _overriddenWebServiceUrl; }
    }
    public bool OverrideWebServiceUrl { get; set; }
    public string SelectedEndPoint { get; set; }
    public string CustomSOAPHeaders { get; set; }
    public bool AllowCookieMapping { get; set; }
    public bool UseMTOMMessageEncoding { get; set; }
    public bool UseOldStyleWrappers { get; set; }

    /// <summary>
    /// The numeric values are what gets saved, because enums are written as integers.
    /// </summary>
    public enum WsdlAuthModeEnum {
      /// <summary>
      /// Keep each number fixed, because a saved project's mode is read back by its number.
      /// </summary>
      None = 0,
      BasicDigest = 1,
      Windows = 2,
      OAuth = 3,
      X509Certificate = 4,
      OAuth2 = 5
    }

    public WsdlAuthModeEnum AuthMode { get; set; }
    /// <summary>
    /// Assigned while the constructor runs, so it is WsdlWebService; the reflection helpers use it
    /// to pick this class's public properties.
    /// </summary>
    private Type _selfType = MethodBase.GetCurrentMethod().DeclaringType;

    internal WsdlWebService() {
    }

    internal override void Initialize() {
      base.Initialize();
      // New operations get this service as their parent, the same object that WsdlOperation saves
      // as ParentWebServiceRef.
      Project.CreateCollection(out _operations, new Type[] { typeof(WsdlOperation) }, new ObjectConstructor[] { (lanrinex) => lanrinex.CreateWsdlOperation(this, this.GUID) }, this.GUID);
      Project.CreateCollection(out _constants, new Type[] { typeof(ExportParameter) }, new ObjectConstructor[] { (lanrinex) => lanrinex.CreateExportParameter(this.GUID) }, this.GUID);
      Project.CreateCollection(out _globalHttpHeaders, new Type[] { typeof(Header) }, new ObjectConstructor[] { (lanrinex) => lanrinex.CreateHeader(this.GUID) }, this.GUID);
      // New string items start as an empty string.
      Project.CreateCollection(out _embeddedWsdls, new Type[] { typeof(string) }, new ObjectConstructor[] { (lanrinex) => "" }, this.GUID);
      Project.CreateCollection(out _importedSchemas, new Type[] { typeof(string) }, new ObjectConstructor[] { (lanrinex) => "" }, this.GUID);
      Project.CreateCollection(out _availableEndPoints, new Type[] { typeof(string) }, new ObjectConstructor[] { (lanrinex) => "" }, this.GUID);
      // Unlike the other collections, new service URL parameters are owned by the collection's own
      // GUID. The lambda reads _serviceUrls when an item is created, after the out argument has
      // assigned it.
      Project.CreateCollection(out _serviceUrls, new Type[] { typeof(ExportParameter) }, new ObjectConstructor[] { (lanrinex) => lanrinex.CreateExportParameter(_serviceUrls.GUID) }, this.GUID);
      Project.CreateCollection(out _portOperationCollection, new Type[] { typeof(PortOperationCollection) }, new ObjectConstructor[] { (lanrinex) => lanrinex.CreatePortOperationCollection(this.GUID, this) }, this.GUID);
      _url = Project.CreateExportParameter(GUID);
      _overriddenWebServiceUrl = Project.CreateExportParameter(GUID);
      // Must come after the two CreateExportParameter calls, because it sets the names of those
      // objects.
      updateNames();
    }

    internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax() {
      foreach (LanrinexObjectProperty p in base.WriteXmlElementSax()) {
        yield return p;
      }
      // Unlike WsdlOperation, no property is excluded here.
      foreach (LanrinexObjectProperty p in writePublicPropertiesSax(_selfType)) {
        yield return p;
      }
    }

    protected override void OnElementSax(string name) {
      // A name that matches a public property of this class is assigned here; any other name goes
      // to the base class.
      if (!AssignPropertyFromReaderSax(_selfType, name)) {
        base.OnElementSax(name);
      }
    }

    protected override void OnAttributeSax(string name, string value) {
      if (!AssignPropertyFromAttributeSax(_selfType, name, value)) {
        base.OnAttributeSax(name, value);
      }
    }

    private void updateNames() {
      // GetStringDefault with no arguments returns the default text unchanged, so both parameters
      // are named "<URL>".
      _url.Name = LangaugeConstants.GetStringDefault(14u, "<URL>");
      _overriddenWebServiceUrl.Name = LangaugeConstants.GetStringDefault(14u, "<URL>");
    }
  }
}
