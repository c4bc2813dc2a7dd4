// Stand-in for System.Management (WMI), which only Windows has and whose Mono build throws
// NotImplementedException. It holds only the members that USBWorker calls: scopes, queries and
// watchers can be made, started and stopped, but no watcher raises an event and every search
// finds nothing, since this machine has no WMI to ask.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Options = new ConnectionOptions();
        }

        public ConnectionOptions Options { get; set; }
    }

    public class WqlEventQuery
    {
        public string EventClassName { get; set; }
        public TimeSpan WithinInterval { get; set; }
        public string Condition { get; set; }
    }

    public class PropertyData
    {
        public PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class ManagementBaseObject
    {
        private readonly List<PropertyData> properties = new List<PropertyData>();

        public IEnumerable<PropertyData> Properties
        {
            get { return properties; }
        }

        public object this[string name]
        {
            get
            {
                foreach (PropertyData data in properties)
                    if (data.Name == name)
                        return data.Value;
                throw new ManagementException("Not found");
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// With no WMI here, no event ever arrives, so starting and stopping change nothing.
    /// </summary>
    public class ManagementEventWatcher
    {
        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
        {
        }

#pragma warning disable 67
        public event EventArrivedEventHandler EventArrived;
#pragma warning restore 67

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        /// <summary>
        /// There is no WMI repository to search, so the result is always empty.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection();
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }
}
