using System;

namespace TMM.Annotations
{
  /// <summary>Specify what is considered to be used implicitly when marked with MeansImplicitUseAttribute or UsedImplicitlyAttribute</summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Default is 1, the same as Itself; WithMembers is 3.
    /// </summary>
    Default = 1,
    /// <summary>Members of entity marked with attribute are considered used</summary>
    WithMembers = Itself | Members,
    Itself = 1,
    Members = 2,
  }
}
