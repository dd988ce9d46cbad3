/*
 * Defines an attribute that carries a version string and can be applied at most once per assembly.
 */
using System;

namespace BuildInfo
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    internal class VersionAttribute : Attribute
    {
        private string versionValue;

        public VersionAttribute(string version)
        {
            // Rejecting null here, with a private setter, keeps Version non-null.
            if (version == null)
                throw new ArgumentNullException(nameof(version));
            this.Version = version;
        }

        public string Version
        {
            get => this.versionValue;
            private set => this.versionValue = value;
        }
    }
}
