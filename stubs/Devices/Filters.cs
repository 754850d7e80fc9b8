// Stand-in for DirectX.Capture's Filters, FilterCollection and Filter: the devices listed in the devices file.
using System.Collections;
using System.Collections.Generic;

namespace DirectX.Capture
{
    /// <summary>The devices plugged in when it was made, by kind.</summary>
    public class Filters
    {
        #region Members

        /// <summary>The video capture devices.</summary>
        public readonly FilterCollection VideoCaptureDevices = new FilterCollection();
        /// <summary>The audio capture devices.</summary>
        public readonly FilterCollection AudioCaptureDevices = new FilterCollection();
        /// <summary>The video compressors.</summary>
        public readonly FilterCollection VideoCompressors = new FilterCollection();
        /// <summary>The audio compressors.</summary>
        public readonly FilterCollection AudioCompressors = new FilterCollection();

        /// <summary>Reads the devices file.</summary>
        public Filters()
        {
            foreach (DeviceEntry device in DevicesFile.Read())
            {
                Filter filter = new Filter(device);
                switch (device.Kind)
                {
                    case "video": VideoCaptureDevices.Add(filter); break;
                    case "audio": AudioCaptureDevices.Add(filter); break;
                    case "videocompressor": VideoCompressors.Add(filter); break;
                    case "audiocompressor": AudioCompressors.Add(filter); break;
                }
            }
        }

        #endregion
    }

    /// <summary>A list of filters.</summary>
    public class FilterCollection : IEnumerable<Filter>
    {
        #region Members

        private List<Filter> _Filters = new List<Filter>();

        /// <summary>How many filters.</summary>
        public int Count
        {
            get { return _Filters.Count; }
        }

        /// <summary>The filter at that index.</summary>
        public Filter this[int index]
        {
            get { return _Filters[index]; }
        }

        /// <summary>The filter with that moniker, or null.</summary>
        public Filter GetFilter(string moniker)
        {
            foreach (Filter filter in _Filters)
            {
                if (filter.MonikerString == moniker)
                {
                    return filter;
                }
            }
            return null;
        }

        /// <summary>Enumerates the filters.</summary>
        public IEnumerator<Filter> GetEnumerator()
        {
            return _Filters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Filters.GetEnumerator();
        }

        internal void Add(Filter filter)
        {
            _Filters.Add(filter);
        }

        #endregion
    }

    /// <summary>One device.</summary>
    public class Filter
    {
        #region Members

        private string _Name = string.Empty;
        private string _MonikerString;
        // The device's inputs from its line; null when the device is not listed.
        internal string[] Inputs;

        /// <summary>The device with that moniker, its name looked up in the devices file (empty when not listed).</summary>
        public Filter(string moniker)
        {
            _MonikerString = moniker;
            DeviceEntry device = DevicesFile.Find(DevicesFile.Read(), moniker);
            if (device != null)
            {
                _Name = device.Name;
                Inputs = device.Inputs;
            }
        }

        internal Filter(DeviceEntry device)
        {
            _Name = device.Name;
            _MonikerString = device.Moniker;
            Inputs = device.Inputs;
        }

        /// <summary>The device's name.</summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>The device's moniker.</summary>
        public string MonikerString
        {
            get { return _MonikerString; }
        }

        #endregion
    }
}
