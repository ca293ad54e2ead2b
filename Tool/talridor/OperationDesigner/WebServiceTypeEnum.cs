namespace talridor.OperationDesigner
{
  /// <summary>
  /// Defines the web service type
  /// </summary>
  public enum WebServiceTypeEnum
  {
    /// <summary>
    /// Callers may switch on these values. OTHER covers any service kind not listed.
    /// </summary>
    SDATA,
    ODATA,
    GDATA,
    WSDL,
    OTHER
  }
}
