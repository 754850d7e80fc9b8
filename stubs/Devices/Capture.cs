// Stand-in for DirectX.Capture's Capture: previews a placeholder frame, records placeholder frames to a file, watches its camera leave.
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DShowNET;

namespace DirectX.Capture
{
    /// <summary>Captures from one video device (and maybe one audio device).</summary>
    public class Capture : IDisposable
    {
        #region Members

        private readonly object _Lock = new object();
        private Filter _VideoDevice;
        private FilterGraph _Graph;
        private Control _PreviewWindow;
        private SourceCollection _VideoSources;
        private SourceCollection _AudioSources;
        private StreamWriter _Writer;
        private System.Threading.Timer _RecordTimer;
        private System.Threading.Timer _PollTimer;
        private int _Seconds;
        private bool _DeviceLost;

        /// <summary>Raised each second while recording with the elapsed seconds (on the timer thread).</summary>
        public event ReadProgressStream.ProgressChangedEventHandler CaptureProgress;
        /// <summary>Raised when a recording stops.</summary>
        public event EventHandler CaptureComplete;

        /// <summary>The recorded file's name without its extension.</summary>
        public string Filename { get; set; }
        /// <summary>The recorded file's extension, e.g. ".wmv".</summary>
        public string FileExt { get; set; }

        #endregion

        #region Constructor

        /// <summary>Captures from those devices; graph events are posted to the window with that handle.</summary>
        public Capture(Filter videoDevice, Filter audioDevice, IntPtr windowHandle)
        {
            _VideoDevice = videoDevice;
            _Graph = new FilterGraph(windowHandle);
            _VideoSources = MakeSources(videoDevice);
            _AudioSources = MakeSources(audioDevice);
            _PollTimer = new System.Threading.Timer(OnPoll, null, 1000, 1000);
        }

        private static SourceCollection MakeSources(Filter device)
        {
            return (device == null || device.Inputs == null) ? null : new SourceCollection(device.Inputs);
        }

        #endregion

        #region Properties

        /// <summary>The graph: IBasicAudio, IVideoWindow and IMediaEventEx.</summary>
        public object GraphBuilder
        {
            get { return _Graph; }
        }

        /// <summary>The video device's inputs.</summary>
        public SourceCollection VideoSources
        {
            get { return _VideoSources; }
        }

        /// <summary>The audio device's inputs; null when there is no audio.</summary>
        public SourceCollection AudioSources
        {
            get { return _AudioSources; }
        }

        /// <summary>Whether it is recording.</summary>
        public bool Capturing
        {
            get { return _Writer != null; }
        }

        /// <summary>The control that shows the preview; null for none.</summary>
        public Control PreviewWindow
        {
            get { return _PreviewWindow; }
            set
            {
                if (_PreviewWindow != null)
                {
                    _PreviewWindow.Paint -= OnPreviewPaint;
                    _PreviewWindow.Invalidate();
                }
                _PreviewWindow = value;
                if (_PreviewWindow != null)
                {
                    _PreviewWindow.Paint += OnPreviewPaint;
                    _PreviewWindow.Invalidate();
                    _Graph.Queue(DsEvCode.VideoSizeChanged);
                }
            }
        }

        #endregion

        #region Preview

        /// <summary>Re-lays the preview.</summary>
        public void onPreviewWindowResize(object sender, EventArgs e)
        {
            if (_PreviewWindow != null)
            {
                _PreviewWindow.Invalidate();
            }
        }

        // A black frame with the camera's name in the middle.
        private void OnPreviewPaint(object sender, PaintEventArgs e)
        {
            Control window = (Control)sender;
            e.Graphics.Clear(Color.Black);
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString(_VideoDevice.Name, window.Font, Brushes.White, window.ClientRectangle, format);
            }
        }

        #endregion

        #region Recording

        /// <summary>Creates Filename + FileExt and records to it.</summary>
        public void Start()
        {
            lock (_Lock)
            {
                if (_Writer != null)
                {
                    return;
                }
                _Writer = new StreamWriter(File.Create(Filename + FileExt));
                _Seconds = 0;
                _RecordTimer = new System.Threading.Timer(OnRecordTick, null, 1000, 1000);
            }
        }

        /// <summary>Stops recording, closes the file and raises CaptureComplete; does nothing when not recording.</summary>
        public void Stop()
        {
            lock (_Lock)
            {
                if (_Writer == null)
                {
                    return;
                }
                _RecordTimer.Dispose();
                _RecordTimer = null;
                try
                {
                    _Writer.Dispose();
                }
                catch (IOException)
                {
                    // Writing failed already (ErrorAbort was queued); the file is closed all the same.
                }
                _Writer = null;
            }
            if (CaptureComplete != null)
            {
                CaptureComplete(this, EventArgs.Empty);
            }
        }

        // Once a second: a placeholder frame record, then CaptureProgress.
        private void OnRecordTick(object state)
        {
            int seconds;
            lock (_Lock)
            {
                if (_Writer == null)
                {
                    return;
                }
                seconds = ++_Seconds;
                try
                {
                    _Writer.WriteLine("frame {0} s {1}", seconds, _VideoDevice.Name);
                    _Writer.Flush();
                }
                catch (Exception)
                {
                    _RecordTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _Graph.Queue(DsEvCode.ErrorAbort);
                    return;
                }
            }
            ReadProgressStream.ProgressChangedEventHandler handler = CaptureProgress;
            if (handler != null)
            {
                handler(this, new ReadProgressStream.ProgressChangedEventArgs(seconds));
            }
        }

        #endregion

        #region Device lost

        // Once a second: is the video device still listed?
        private void OnPoll(object state)
        {
            try
            {
                if (!_DeviceLost && DevicesFile.Find(DevicesFile.Read(), _VideoDevice.MonikerString) == null)
                {
                    _DeviceLost = true;
                    _Graph.Queue(DsEvCode.DeviceLost);
                }
            }
            catch (IOException)
            {
                // Being written: look again at the next poll.
            }
        }

        #endregion

        #region Dispose

        /// <summary>Stops recording and polling and drops the preview window.</summary>
        public void Dispose()
        {
            Stop();
            _PollTimer.Dispose();
            PreviewWindow = null;
        }

        #endregion
    }

    /// <summary>Holds the progress event's types.</summary>
    public static class ReadProgressStream
    {
        /// <summary>The handler of CaptureProgress.</summary>
        public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

        /// <summary>The elapsed recording time.</summary>
        public class ProgressChangedEventArgs : EventArgs
        {
            internal ProgressChangedEventArgs(double progress)
            {
                Progress = progress;
            }

            /// <summary>Elapsed seconds.</summary>
            public double Progress { get; private set; }
        }
    }
}
