/*
 * Declares an abstract base whose subclasses must supply seven read-only strings that identify the
 * device and its operating system, such as platform, serial, model and OS version; it holds no
 * state or logic itself.
 */
namespace TMM.Model.Data
{
    abstract class IHardwareInfo
    {
        public abstract string Platform
        {
            get;
        }
        public abstract string Serial
        {
            get;
        }
        public abstract string Vendor
        {
            get;
        }
        public abstract string Manufacturer
        {
            get;
        }
        public abstract string Model
        {
            get;
        }
        public abstract string Variant
        {
            get;
        }
        public abstract string OsVersion
        {
            get;
        }
    }
}
