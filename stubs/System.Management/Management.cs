// Stand-in for the part of Windows' WMI (System.Management) that UpgradeHelper calls, since Mono's
// ManagementClass.GetInstances() is not implemented. It knows one class, Win32_OperatingSystem,
// with one property, OSArchitecture, read from the running system.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementClass
    {
        private string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            // An unknown class name gives an empty collection here, where System.Management throws
            // ManagementException once enumerated.
            if (string.Equals(className, "Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
                instances.Add(new ManagementObject("OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"));
            return new ManagementObjectCollection(instances);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string propertyName, object propertyValue)
        {
            properties.Add(propertyName, propertyValue);
        }

        public object this[string propertyName]
        {
            // Unknown names throw KeyNotFoundException here, not ManagementException.
            get { return properties[propertyName]; }
        }
    }
}
