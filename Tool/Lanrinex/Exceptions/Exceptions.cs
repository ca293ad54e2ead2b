namespace Lanrinex.Exceptions {
  using System;

  /// <summary>
  /// Another operation of the service, or a multiple operation, already has the name.
  /// </summary>
  public class OperationNameInUse : Exception {
    public OperationNameInUse(string name)
      : base(LangaugeConstants.GetStringDefault(15, "<The operation name '{0}' is already in use>", name)) {
    }
  }

  /// <summary>
  /// The operation is part of the named multiple operation's design, so it cannot be removed.
  /// </summary>
  public class OperationInUse : Exception {
    public OperationInUse(string multipleOperationName)
      : base(LangaugeConstants.GetStringDefault(16, "<The operation is used by the multiple operation '{0}'>", multipleOperationName)) {
    }
  }
}
