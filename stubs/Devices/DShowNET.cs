// Stand-in for DShowNET's DsEvCode, IBasicAudio, IVideoWindow, IMediaEventEx and the filter graph behind them.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace DShowNET
{
    /// <summary>Graph event codes.</summary>
    public enum DsEvCode
    {
        /// <summary>Writing failed.</summary>
        ErrorAbort = 0x03,
        /// <summary>The video size changed.</summary>
        VideoSizeChanged = 0x0A,
        /// <summary>The device went away.</summary>
        DeviceLost = 0x1F
    }

    /// <summary>The graph's volume.</summary>
    public interface IBasicAudio
    {
        /// <summary>Sets the volume.</summary>
        int put_Volume(int lVolume);
        /// <summary>Gets the volume.</summary>
        int get_Volume(out int plVolume);
    }

    /// <summary>The graph's video window.</summary>
    public interface IVideoWindow
    {
        /// <summary>Gets the full-screen mode (0 off, -1 on).</summary>
        int get_FullScreenMode(out int mode);
        /// <summary>Sets the full-screen mode.</summary>
        int put_FullScreenMode(int mode);
        /// <summary>Gets the window that gets the video window's messages.</summary>
        int get_MessageDrain(out IntPtr drain);
        /// <summary>Sets the window that gets the video window's messages.</summary>
        int put_MessageDrain(IntPtr drain);
    }

    /// <summary>The graph's event queue.</summary>
    public interface IMediaEventEx
    {
        /// <summary>0 and the next event, or E_ABORT when there is none.</summary>
        int GetEvent(out DsEvCode lEventCode, out int lParam1, out int lParam2, int msTimeout);
        /// <summary>Frees an event's parameters.</summary>
        int FreeEventParams(DsEvCode lEvCode, int lParam1, int lParam2);
    }

    /// <summary>The graph: keeps volume, full-screen mode and drain, queues events and posts WM_GRAPHNOTIFY for each.</summary>
    internal class FilterGraph : IBasicAudio, IVideoWindow, IMediaEventEx
    {
        #region Members

        private const int WM_GRAPHNOTIFY = 0x8001;
        private const int E_ABORT = unchecked((int)0x80004004);
        private readonly Queue<DsEvCode> _Events = new Queue<DsEvCode>();
        private IntPtr _Window;
        private int _Volume;
        private int _FullScreenMode;
        private IntPtr _MessageDrain;

        public FilterGraph(IntPtr window)
        {
            _Window = window;
        }

        #endregion

        #region Events

        /// <summary>Queues the event and posts WM_GRAPHNOTIFY to the window on its GUI thread.</summary>
        public void Queue(DsEvCode code)
        {
            lock (_Events)
            {
                _Events.Enqueue(code);
            }
            Control target = Control.FromHandle(_Window);
            if (target != null && target.IsHandleCreated)
            {
                target.BeginInvoke(new MethodInvoker(delegate
                {
                    Message m = Message.Create(_Window, WM_GRAPHNOTIFY, IntPtr.Zero, IntPtr.Zero);
                    MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                    wndProc.Invoke(target, new object[] { m });
                }));
            }
        }

        public int GetEvent(out DsEvCode lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            lParam1 = 0;
            lParam2 = 0;
            lock (_Events)
            {
                if (_Events.Count == 0)
                {
                    lEventCode = 0;
                    return E_ABORT;
                }
                lEventCode = _Events.Dequeue();
                return 0;
            }
        }

        public int FreeEventParams(DsEvCode lEvCode, int lParam1, int lParam2)
        {
            return 0;
        }

        #endregion

        #region Kept values

        public int put_Volume(int lVolume)
        {
            _Volume = lVolume;
            return 0;
        }

        public int get_Volume(out int plVolume)
        {
            plVolume = _Volume;
            return 0;
        }

        public int get_FullScreenMode(out int mode)
        {
            mode = _FullScreenMode;
            return 0;
        }

        public int put_FullScreenMode(int mode)
        {
            _FullScreenMode = mode;
            return 0;
        }

        public int get_MessageDrain(out IntPtr drain)
        {
            drain = _MessageDrain;
            return 0;
        }

        public int put_MessageDrain(IntPtr drain)
        {
            _MessageDrain = drain;
            return 0;
        }

        #endregion
    }
}
