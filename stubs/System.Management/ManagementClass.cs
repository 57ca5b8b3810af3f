// Stand-in for System.Management (WMI) under Mono, whose own throws NotImplementedException.
// The instances of class X are read from X.txt in the current folder: one block of Name=Value
// lines per instance, blocks parted by a blank line. A value of digits only is a UInt32.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string path;

        public ManagementClass(string className)
        {
            path = className + ".txt";
        }

        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection instances = new ManagementObjectCollection();
            ManagementObject current = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    current = null;
                    continue;
                }
                if (current == null)
                {
                    current = new ManagementObject();
                    instances.Items.Add(current);
                }
                string value = line.Substring(eq + 1);
                current.Properties[line.Substring(0, eq)] = Regex.IsMatch(value, "^[0-9]+$") ? (object)uint.Parse(value) : value;
            }
            return instances;
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        internal readonly List<ManagementObject> Items = new List<ManagementObject>();

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }

        public void Dispose() { }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName] { get { return GetPropertyValue(propertyName); } }

        public object GetPropertyValue(string propertyName)
        {
            object value;
            return Properties.TryGetValue(propertyName, out value) ? value : null;
        }
    }
}
