using System;

namespace TMM.Annotations
{
  /// <summary>
  /// Marks the method that raises PropertyChanged for the calling property; it has no effect at
  /// run time.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
  }
}
