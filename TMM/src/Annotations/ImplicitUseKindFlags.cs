/*
 * Bit flags for kinds of implicit use; Default (7) combines Access, Assign and fixed-signature
 * instantiation.
 */
using System;

namespace TMM.Annotations
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    Default = 7,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8,
  }
}
