using System;

namespace BuildInfo
{
    /// <summary>
    /// That an assembly contains version data.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    internal class VersionAttribute : Attribute
    {
        private string _version;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionAttribute"/> class.
        /// </summary>
        /// <param name="version">The version string in 4-part format.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the supplied <paramref name="version"/> is null.</exception>
        public VersionAttribute(string version)
        {
            if (null == version)
            {
                throw new ArgumentNullException("version");
            }

            Version = version;
        }

        /// <summary>
        /// Gets the four part version string.
        /// </summary>
        public string Version
        {
            get { return _version; }
            private set { _version = value; }
        }
    }
}
