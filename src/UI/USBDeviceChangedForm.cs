using System;
using System.Windows.Forms;
using DirectX.Capture;
using System.Runtime.InteropServices;

namespace Torrimex.Obdatra.Applications.USBCamera
{
    public partial class USBDeviceChangedForm : Form
    {
        private const int DBT_DEVNODES_CHANGED = 0x0007;

        /// <summary>
        /// the event that is invoked if attach or remove the USB webcamera device
        /// </summary>
        public event USBDeviceAction OnUSBDeviceChanged;
        /// <summary>
        /// ctor
        /// </summary>
        public USBDeviceChangedForm()
        {
            // Reading Handle below also creates the window; the form needs one, even when never
            // shown, to receive WM_DEVICECHANGE broadcasts.
            this.CreateControl();
            
            if (this.Handle == IntPtr.Zero)
            {
                throw new ApplicationException("Handle is not set");
            }
            InitializeComponent();
        }

        /// <summary>
        /// Function called from WNDPROC when a WM_DEVICECHANGE message has been received.
        /// </summary>
        /// <param name="aMessage"></param>
        private void DoUSBChanged(ref Message aMessage)
        {
            WinAPI.BroadcastHeader BroadcastHeader = new WinAPI.BroadcastHeader();

            // Preset to the device-interface type so that a message with zero LParam, as
            // DBT_DEVNODES_CHANGED normally has, still raises the event.
            BroadcastHeader.Type = WinAPI.DeviceType.BroadcastTypeDeviceInterFace;
            BroadcastHeader.Size = 0;
            BroadcastHeader.Reserved = 0;

            int EventType = aMessage.WParam.ToInt32();

            if (EventType == DBT_DEVNODES_CHANGED)
            {
                if (aMessage.LParam != IntPtr.Zero)
                {
                    BroadcastHeader = (WinAPI.BroadcastHeader)Marshal.PtrToStructure(aMessage.LParam, typeof(WinAPI.BroadcastHeader));
                }

                if (BroadcastHeader.Type == WinAPI.DeviceType.BroadcastTypeDeviceInterFace && OnUSBDeviceChanged != null)
                {
                    // Handlers run on the UI thread, inside message processing.
                    OnUSBDeviceChanged();
                }
            }
        }

        /// <summary>
        /// Overrideing WndPRoc to capture changes to USB Camera devices
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WinAPI.WM_DEVICECHANGE)
            {
                Torrimex.Obdatra.Logging.TraceLogFilter.Default.WriteLine(System.Diagnostics.TraceLevel.Verbose, "WM_DEVICECHANGE");
                DoUSBChanged(ref m);
            }
            // Passed on in every case so the default handling of the message still happens.
            base.WndProc(ref m);
        }
    }
}
