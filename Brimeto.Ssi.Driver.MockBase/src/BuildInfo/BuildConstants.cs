namespace BuildInfo
{
    /// <summary>
    /// Contains the assembly metadata for the MockBase assembly.
    /// </summary>
    internal static class BuildConstants
    {
        /// <summary>
        /// The assembly's company name.
        /// </summary>
        internal const string CompanyName = "Brimeto Inc.";

        /// <summary>
        /// The assembly's product name.
        /// </summary>
        internal const string ProductName = "Brimeto Precision SDK";

        /// <summary>
        /// The assembly's copyright notice.
        /// </summary>
        internal const string Copyright = "Copyright (c) 2020, Brimeto Inc.";

        /// <summary>
        /// The assembly's file version (as a string) in 4-part format.
        /// </summary>
        internal const string FileVersion = "2020.3.73.22046";

        /// <summary>
        /// The assembly's product version (as a string) in 4-part format.
        /// </summary>
        internal const string ProductVersion = "2020.3.73.22046";
    }
}
