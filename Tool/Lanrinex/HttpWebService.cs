/*
 * Holds the definition of an HTTP web service: its operations, constants, global headers,
 * functions and URL parameter, all created and parented through the owning project. After
 * construction, Initialize must run with Project already set. It replaces the placeholder
 * collections from the field initializers with project-created ones and builds the URL parameter.
 * Saving goes through WriteXmlElementSax, which emits the inherited properties before this class's
 * own. Loading offers each element or attribute to this class first and defers to the base class
 * when the name is not declared here.
 */
namespace Lanrinex {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Xml.Serialization;
  using System.Reflection;
  using global::Lanrinex.Attributes;
  
	public sealed class HttpWebService : WebService {
  private Collection<HttpOperation> _operations = new Collection<HttpOperation>();
  [Attributes.TypeConstraint(typeof(HttpOperation))]
  public Collection<HttpOperation> Operations{
    get{return _operations;}
  }
  private Collection<ExportParameter> _constants = new Collection<ExportParameter>();
  [Attributes.TypeConstraint(typeof(ExportParameter))]
  public Collection<ExportParameter> Constants{
    get{return _constants;}
  }
  private Collection<Header> _globalHttpHeaders = new Collection<Header>();
  [Attributes.TypeConstraint(typeof(Header))]
  public Collection<Header> GlobalHttpHeaders{
    get{return _globalHttpHeaders;}
  }
  private Collection<Function> _functions = new Collection<Function>();
  [Attributes.TypeConstraint(typeof(Function))]
  public Collection<Function> Functions{
    get{return _functions;}
  }
  private ExportParameter _url;
  public ExportParameter Url{
    get{return _url;}
  }
  public WebServiceType Type {
    get;
    set;
  }

  /// <summary>
  /// Values are saved and read back as their integer codes, so renumbering a member changes how
  /// existing files load.
  /// </summary>
  public enum HttpAuthModeEnum {
    NoAuth = 0, 
    BasicDigestAuth = 1,
    WindowsAuth = 2,
    OpenAuth = 3,
    X509Auth = 4,
    OAuth2 = 5
  }

  public HttpAuthModeEnum AuthMode { get; set; }
  private Type _selfType = MethodBase.GetCurrentMethod().DeclaringType;
  internal HttpWebService() {
  }
  
  internal override void Initialize()
  {
    base.Initialize();
    // Each collection gets a constructor delegate, so new items are created by the project with
    // this service's GUID as parent; operations also receive the service itself.
    Project.CreateCollection(out _operations, new Type[]{typeof(HttpOperation)}, new ObjectConstructor[] {(lanrinex) => lanrinex.CreateHttpOperation(this, this.GUID)}, this.GUID);
    Project.CreateCollection(out _constants, new Type[]{typeof(ExportParameter)}, new ObjectConstructor[]{(lanrinex) => lanrinex.CreateExportParameter(this.GUID) }, this.GUID);
    Project.CreateCollection(out _functions, new Type[]{typeof(Function)}, new ObjectConstructor[]{(lanrinex) => lanrinex.CreateFunction(this.GUID) }, this.GUID);
    Project.CreateCollection(out _globalHttpHeaders, new Type[]{typeof(Header)}, new ObjectConstructor[] {(lanrinex) => lanrinex.CreateHeader(this.GUID)}, this.GUID);
    // The URL parameter is a project object parented to this service rather than a plain string,
    // and it is read-only from outside.
    _url = Project.CreateExportParameter(GUID);
    Type = WebServiceType.Other;
    // updateNames assigns the URL parameter's display name, so it must follow the creation of
    // _url.
    updateNames();
  }
  
  internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax() {
    foreach(LanrinexObjectProperty p in base.WriteXmlElementSax()) {
      yield return p;
    }
    foreach(LanrinexObjectProperty p in writePublicPropertiesSax(_selfType)) {
      yield return p;
    }
  }
  
  protected override void OnElementSax(string name) {
    // An empty branch means the property was found and loaded here; otherwise the base class gets
    // the name.
    if (AssignPropertyFromReaderSax(_selfType, name)) {
    } else {
      base.OnElementSax(name);
    }
  }

  protected override void OnAttributeSax(string name, string value) {
    if (AssignPropertyFromAttributeSax(_selfType, name, value)) {
    } else {
      base.OnAttributeSax(name, value);
    }
  }

  private void updateNames() {
    _url.Name = LangaugeConstants.GetStringDefault(14u, "<URL>");
  }
  
  }
}
