using System;

namespace TMM.Annotations
{
  /// <summary>Describes what the usage context for a collection parameter has to be: read-only +, takes ownership +, changes the content.</summary>
  [Flags]
  public enum CollectionAccessType
  {
    /// <summary>
    /// Flags: UpdatedContent (6) includes ModifyExistingContent (2) plus bit 4.
    /// </summary>
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    UpdatedContent = 6,
  }
}
