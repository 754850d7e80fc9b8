// Stand-in for System.Management's WMI device events (Mono's throws NotImplementedException): polls the devices file.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DirectX.Capture;

namespace System.Management
{
    /// <summary>The event query; only WithinInterval is used.</summary>
    public class WqlEventQuery
    {
        /// <summary>The event class.</summary>
        public string EventClassName { get; set; }
        /// <summary>How often to look.</summary>
        public TimeSpan WithinInterval { get; set; }
        /// <summary>The condition.</summary>
        public string Condition { get; set; }
    }

    /// <summary>The handler of EventArrived.</summary>
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>An arrived event.</summary>
    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        /// <summary>The event; its TargetInstance's Dependent is the device's moniker.</summary>
        public ManagementBaseObject NewEvent { get; private set; }
    }

    /// <summary>Raises EventArrived for each capture device that came or went in the devices file.</summary>
    public class ManagementEventWatcher : IDisposable
    {
        #region Members

        private readonly object _Lock = new object();
        private WqlEventQuery _Query;
        private List<string> _Plugged;
        private Timer _Timer;

        /// <summary>Raised once for each device that came or went (on the timer thread).</summary>
        public event EventArrivedEventHandler EventArrived;

        /// <summary>Watches as the query says.</summary>
        public ManagementEventWatcher(WqlEventQuery query)
        {
            _Query = query;
        }

        #endregion

        #region Watching

        /// <summary>Remembers the devices plugged now and looks again every WithinInterval.</summary>
        public void Start()
        {
            _Plugged = CaptureMonikers();
            _Timer = new Timer(OnPoll, null, _Query.WithinInterval, _Query.WithinInterval);
        }

        /// <summary>Stops looking.</summary>
        public void Stop()
        {
            if (_Timer != null)
            {
                _Timer.Dispose();
                _Timer = null;
            }
        }

        /// <summary>Stops looking.</summary>
        public void Dispose()
        {
            Stop();
        }

        private static List<string> CaptureMonikers()
        {
            List<string> monikers = new List<string>();
            foreach (DeviceEntry device in DevicesFile.Read())
            {
                if (device.Kind == "video" || device.Kind == "audio")
                {
                    monikers.Add(device.Moniker);
                }
            }
            return monikers;
        }

        private void OnPoll(object state)
        {
            List<string> changed = new List<string>();
            lock (_Lock)
            {
                List<string> now;
                try
                {
                    now = CaptureMonikers();
                }
                catch (IOException)
                {
                    return; // Being written: look again at the next poll.
                }
                foreach (string moniker in _Plugged)
                {
                    if (!now.Contains(moniker))
                    {
                        changed.Add(moniker);
                    }
                }
                foreach (string moniker in now)
                {
                    if (!_Plugged.Contains(moniker))
                    {
                        changed.Add(moniker);
                    }
                }
                _Plugged = now;
            }
            foreach (string moniker in changed)
            {
                ManagementBaseObject instance = new ManagementBaseObject();
                instance.Properties.Add("Dependent", moniker);
                ManagementBaseObject newEvent = new ManagementBaseObject();
                newEvent.Properties.Add("TargetInstance", instance);
                EventArrivedEventHandler handler = EventArrived;
                if (handler != null)
                {
                    handler(this, new EventArrivedEventArgs(newEvent));
                }
            }
        }

        #endregion
    }

    /// <summary>A WMI object: named values.</summary>
    public class ManagementBaseObject
    {
        private PropertyDataCollection _Properties = new PropertyDataCollection();

        /// <summary>The values.</summary>
        public PropertyDataCollection Properties
        {
            get { return _Properties; }
        }

        /// <summary>The value of that name.</summary>
        public object this[string name]
        {
            get { return _Properties[name].Value; }
        }
    }

    /// <summary>Named values.</summary>
    public class PropertyDataCollection
    {
        private Dictionary<string, PropertyData> _Items = new Dictionary<string, PropertyData>();

        /// <summary>How many values.</summary>
        public int Count
        {
            get { return _Items.Count; }
        }

        /// <summary>The value of that name.</summary>
        public PropertyData this[string name]
        {
            get { return _Items[name]; }
        }

        internal void Add(string name, object value)
        {
            _Items[name] = new PropertyData(value);
        }
    }

    /// <summary>One named value.</summary>
    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        /// <summary>The value.</summary>
        public object Value { get; private set; }
    }

    /// <summary>The device with that moniker, as the devices file lists it now.</summary>
    public class ManagementObject : ManagementBaseObject, IDisposable
    {
        private string _Path;

        /// <summary>The device with that moniker.</summary>
        public ManagementObject(string path)
        {
            _Path = path;
        }

        /// <summary>Fills Name and DeviceID; throws ManagementException when the device is not listed now.</summary>
        public void Get()
        {
            DeviceEntry device = DevicesFile.Find(DevicesFile.Read(), _Path);
            if (device == null)
            {
                throw new ManagementException("Not found: " + _Path);
            }
            Properties.Add("Name", device.Name);
            Properties.Add("DeviceID", device.Moniker);
        }

        /// <summary>Nothing to free.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A WMI failure, e.g. no such object.</summary>
    public class ManagementException : Exception
    {
        internal ManagementException(string message) : base(message)
        {
        }
    }
}
