namespace BuildInfo
{
    internal static class ProductInfo
    {
        internal const string Company = "Brimeto Inc.";
        internal const string ProductName = "Brimeto Precision SDK";
        internal const string Copyright = "Copyright (c) 2020, Brimeto Inc.";
        internal const string ProductVersion = "2020.3.73.22046";
        internal const string FileVersion = "2020.3.73.22046";
    }
}
