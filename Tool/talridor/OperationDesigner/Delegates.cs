namespace talridor.OperationDesigner
{
  /// <summary>
  /// Represents the delegate of the Operation designer loaded callback event.
  /// </summary>
  /// <param name="e">Contains event data.</param>
  public delegate void DesignLoadedEventHandler(DesignLoadedEventArgs e);

  /// <summary>
  /// Represents the delegate of the Operation added callback event.
  /// </summary>
  /// <param name="e">Contains event data.</param>
  public delegate void OperationAddedEventHandler(OperationEventArgs e);

  /// <summary>
  /// Represents the delegate of the Operation clicked callback event.
  /// </summary>
  /// <param name="e">Contains event data.</param>
  public delegate void OperationClickedEventHandler(OperationEventArgs e);

  /// <summary>
  /// Represents the delegate of the Operation removed callback event.
  /// </summary>
  /// <param name="e">Contains event data.</param>
  public delegate void OperationRemovedEventHandler(OperationEventArgs e);
}
