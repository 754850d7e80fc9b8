/*
 * Watches WMI for instance operation events on a class, by default Win32_USBControllerDevice, and
 * turns each event into a parameterless USBDeviceAdded or USBDeviceRemoved event. The constructor
 * builds and starts a ManagementEventWatcher that polls once a second. For each arriving event,
 * the handler reads the Dependent reference of the target instance and tries to load that object.
 * A failed or empty load counts as a removal and a populated one as an addition. Dispose detaches
 * the handler and stops and releases the watcher.
 */
using System;
using System.Management;

namespace Torrimex.Obdatra.Applications.USBCamera
{
    public delegate void DeviceRemoved();
    public delegate void DeviceAdded();

    public class USBDeviceListener : IUSBDeviceListener, IDisposable
    {
        /// <summary>
        /// Property of the event's TargetInstance that holds the object path of the device to
        /// probe.
        /// </summary>
        private const string deviceNameProperty = "Dependent";
        /// <summary>
        /// __InstanceOperationEvent covers creation, deletion and modification alike, so the
        /// handler decides between added and removed by probing the device rather than by the
        /// event's type.
        /// </summary>
        private const string classEvent = "__InstanceOperationEvent";

        public event DeviceRemoved USBDeviceRemoved;
        public event DeviceAdded USBDeviceAdded;

        private ManagementEventWatcher _Watcher;

        private void OnUSBDeviceRemoved()
        {
            if (USBDeviceRemoved != null)
            {
                USBDeviceRemoved();
            }
        }

        private void OnUSBDeviceAdded()
        {
            if (USBDeviceAdded != null)
            {
                USBDeviceAdded();
            }
        }

        /// <summary>
        /// The default class name keeps its single quotes because it is appended unchanged to the
        /// WQL condition.
        /// </summary>
        public USBDeviceListener()
            : this("'Win32_USBControllerDevice'")
        {
        }

        private string _WMIClassName = "'Win32_USBControllerDevice'";

        public USBDeviceListener(string className)
        {
            try
            {
                _WMIClassName = className;

                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = classEvent;
                // Sets the WITHIN polling interval, so changes are detected at up to one-second
                // granularity.
                query.WithinInterval = new TimeSpan(0, 0, 1);
                query.Condition = "TargetInstance ISA " + _WMIClassName;

                _Watcher = new ManagementEventWatcher(query);
                // Hook up to the event
                _Watcher.EventArrived += new EventArrivedEventHandler(_Watcher_EventArrived);

                // Start listening for events
                _Watcher.Start();
            }
            catch (Exception ex)
            {
                // Construction failures are only logged, so the object still exists but may never
                // raise events.
                Torrimex.Obdatra.Logging.TraceLogFilter.Default.WriteLine(System.Diagnostics.TraceLevel.Error, ex.Message);
            }
        }

        void _Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                bool founddevice = false;

                ManagementBaseObject evtBaseObj = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;

                string deviceName = evtBaseObj[deviceNameProperty].ToString();

                // A ManagementException from Get is reported as a removal, and so is a load with
                // no properties; anything else is an addition. A modification event on a device
                // that is still present therefore also reports an addition.
                using (ManagementObject classInstance = new ManagementObject(deviceName))
                {
                    try
                    {
                        classInstance.Get();
                    }
                    catch (ManagementException)
                    {
                        founddevice = true;
                        OnUSBDeviceRemoved();
                    }

                    if (!founddevice)
                    {
                        if (classInstance.Properties.Count == 0)
                        {
                            founddevice = true;
                            OnUSBDeviceRemoved();
                        }
                        else
                        {
                            OnUSBDeviceAdded();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Torrimex.Obdatra.Logging.TraceLogFilter.Default.WriteLine(System.Diagnostics.TraceLevel.Error, exc.Message);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_Watcher != null)
            {
                _Watcher.EventArrived -= new EventArrivedEventHandler(_Watcher_EventArrived);
                _Watcher.Stop();
                _Watcher.Dispose();
                _Watcher = null;
            }
        }

        #endregion
    }
}
