namespace TMM.Annotations
{
  /// <summary>Specifies assertion type. If the assertion method argument satisifes the condition, then the execution continues. Otherwise, execution is assumed to be halted</summary>
  public enum AssertionConditionType
  {
    /// <summary>
    /// Condition a checked argument must meet for execution to continue.
    /// </summary>
    IS_TRUE,
    IS_FALSE,
    IS_NULL,
    IS_NOT_NULL,
  }
}
