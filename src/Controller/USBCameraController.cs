/*
 * Runs a USB camera inside a pane form through DirectShow capture. It loads saved capture
 * settings, enumerates devices with a CaptureResorcesManager, and picks the current video and
 * audio filters from those settings, falling back to the first device. It then builds a Capture
 * bound to the pane and keeps the menu buttons in step with the preview and record state. Each
 * recording goes to a fixed temporary file in the local Video directory; on stop, a naming dialog
 * moves that file to the media-server video location in the background and adds it to the video
 * library. Media-server availability, tracked from mediator events and node lists, enables or
 * disables recording. Much of the work is marshalled onto the GUI thread, and SetUpApplicationMenu
 * must run before SetUpDialogs because the dialogs read the settings that Init loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using DShowNET;
using DirectX.Capture;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Common.DateTimeProvider;
using Torrimex.Obdatra.SetupProperties;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Logging;
using Torrimex.Toolkit.NetworkTools;
using Torrimex.Obdatra.SharedLocalModules.SharedModuleManager;
using Torrimex.Obdatra.ModelServer;
using Torrimex.Obdatra.Configuration;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.SettingsPanel;
using Torrimex.Obdatra.Applications.Entertainment;
using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.AlarmManagement;
using Torrimex.Obdatra.TraceLoggingFilters;
using Torrimex.Obdatra.EventMediatorInterface;
using Application = System.Windows.Forms.Application;
using Cursors = System.Windows.Forms.Cursors;

namespace Torrimex.Obdatra.Applications.USBCamera
{
    /// <summary>
    /// This Class acts as the controller for the USB Camera Application
    /// 
    /// It receives events from the UI, and publishes events to the mediator
    /// as it detects changes to the underlying model
    /// </summary>
    public sealed class USBCameraController : ControllerBase
    {
        #region Constants

        /// <summary>
        /// Win32 window-style bits: child window, clip child windows, clip sibling windows.
        /// </summary>
        private const int WS_CHILD             = 0x40000000;
        private const int WS_CLIPCHILDREN    = 0x02000000;
        private const int WS_CLIPSIBLINGS    = 0x04000000;

        #endregion
        /// <summary>
        /// Shared trace sink for every log line this controller writes; it is static, so all
        /// controller instances write through the same filter.
        /// </summary>
        public static TraceLogFilter _TraceLogFilter = TraceLogFilters.USBVideoCapture;
        /// <summary>
        /// Key under which CaptureSettingsManager loads and updates this controller's capture
        /// settings; every persisted setting change passes it.
        /// </summary>
        string _ViewId = "1";
        /// <summary>
        /// Base name of the temporary file that every recording writes into the local Video
        /// directory. DoNameFileToRecordOk also compares the user's chosen name against it to tell
        /// an unrenamed recording.
        /// </summary>
        private string _TempName = "VideoCaptureTEMP";
        /// <summary>
        /// Pane that owns the preview panel, labels, menu and dialogs; its handle is passed to each
        /// new Capture.
        /// </summary>
        USBCameraPaneForm _pane;
        /// <summary>
        /// Device enumerator and selector for video and audio sources. It stays null until
        /// InitializeCaptureResourceManager runs, and IsVideoAvailable reports false while it is
        /// null.
        /// </summary>
        public CaptureResorcesManager _MVS;
        private EditLibraryController _VideoLibrary;
        /// <summary>
        /// Directory that named recordings are moved into. It is either a full location taken from
        /// GlobalProperties or a library event, or one built as \\host\Video from a media-server
        /// name.
        /// </summary>
        private string _VideoLocation    = string.Empty;
        /// <summary>
        /// Host name of the media server, taken as the third element of a backslash split of a UNC
        /// path. It is matched against available node names and against this machine's name.
        /// </summary>
        private string _MediaServer        = string.Empty;
        /// <summary>
        /// Timestamp set when recording starts. It becomes the default text of the naming dialog
        /// and is then replaced by whatever name the user confirms.
        /// </summary>
        private string _FileName        = string.Empty;
        /// <summary>
        /// Active DirectShow capture. It is null when no video device is present, before
        /// CreateCaptureOnGui has run, or after the capture has been disabled or disposed.
        /// </summary>
        private Capture capture = null;
        /// <summary>
        /// Message-drain window that the video window held before full-screen mode was entered.
        /// </summary>
        private IntPtr drainWin = IntPtr.Zero;
        /// <summary>
        /// Set by Pause and cleared by ResumeFromPause so that repeated calls to either do nothing.
        /// </summary>
        public bool Paused = false;

        /// <summary>
        /// Whether the media-server destination is considered reachable; together with video
        /// availability it decides whether the record button is active.
        /// </summary>
        private bool _MediaServerAvailable = false;
        /// <summary>
        /// Index into capture.VideoSources last chosen in the setup dialog; SetCurrentVideo uses it
        /// to mark the selected row.
        /// </summary>
        private int _VideoSourceIndex = 0;
        /// <summary>
        /// Index into capture.AudioSources last chosen in the setup dialog; SetCurrentAudio uses it
        /// to mark the selected row.
        /// </summary>
        private int _AudioSourceIndex = 0;

        /// <summary>
        /// Persisted capture settings (devices, mute, file type), loaded once by InitializeSettings
        /// and updated through CaptureSettingsManager.
        /// </summary>
        private CaptureSettings _Settings;
        /// <summary>
        /// Source of fallback values copied into _Settings when loading fails or the loaded file
        /// type is empty.
        /// </summary>
        private ICaptureSettings _DefaultSettings;

        private NavAppDialogSetupArea _dialogSetupArea;
        private NavScrollingGridDialog _dialogChooseVideoSource;
        private NavNameInputDialog _dialogNameFileToRecord;

        /// <summary>
        /// True only while a capture exists and reports that it is capturing; with no capture it is
        /// false.
        /// </summary>
        public bool IsRecording
        {
            get { return (capture != null) ? capture.Capturing : false; }
        }

        /// <summary>
        /// Delegates to the device manager and reports false before the manager has been created.
        /// </summary>
        public bool IsVideoAvailable
        {
            get { return (_MVS != null) ? _MVS.IsVideoSourcesAvailable : false; }
        }

        #region External Interface
        #region Constructor
        /// <summary>
        /// Leaves _pane unset; the constructor that takes a pane is the one that supplies it.
        /// </summary>
        public USBCameraController()
        {

        }
        #endregion /Constructor

        #region Setup and Tear down
        /// <summary>
        /// Creates the device manager on first call only, so later calls keep the same instance and
        /// its event subscriptions. It hooks device add and remove notifications, then logs the
        /// video device count followed by one name and moniker line per device.
        /// </summary>
        private void InitializeCaptureResourceManager()
        {
            if(_MVS == null)
            {
                _MVS = new CaptureResorcesManager();
                _MVS.DeviceAddedEvent += new DeviceAdded(_MVS_DeviceAddedEvent);
                _MVS.DeviceRemovedEvent += new DeviceRemoved(_MVS_DeviceRemovedEvent);
                if(_MVS.VideoCaptureDevices != null)
                {
                    System.Text.StringBuilder sbCaptureDevicesString = new System.Text.StringBuilder();
                    sbCaptureDevicesString.AppendFormat("VideoCaptureDevices.Count: {0}{1}", _MVS.VideoCaptureDevices.Count, Environment.NewLine);
                    foreach (Filter filter in _MVS.VideoCaptureDevices)
                    {
                        sbCaptureDevicesString.AppendFormat("{0}: {1}{2}", filter.Name, filter.MonikerString, Environment.NewLine);
                    }
                    _TraceLogFilter.WriteLine(TraceLevel.Info, sbCaptureDevicesString.ToString());
                    sbCaptureDevicesString = null;
                }
            }
        }

        /// <summary>
        /// Creates the library editor once and then reads the configured video location, which also
        /// refreshes the record button.
        /// </summary>
        private void InitializeVideoLibraryLocation()
        {
            if (_VideoLibrary == null)
            {
                _VideoLibrary = new EditLibraryController(_pane);
            }
            SetNewVideoLocation();
        }

        /// <summary>
        /// Loads the settings only when none are held yet. When loading fails, or when it succeeds
        /// but the file type is empty, the defaults are copied over the whole object. The file type
        /// is needed because it becomes the capture file extension and the suffix that
        /// GetFullFileName appends.
        /// </summary>
        private void InitializeSettings()
        {
            if (_DefaultSettings == null)
            {
                _DefaultSettings = new DefaultCaptureSettings();
            }

            if (_Settings == null)
            {
                _Settings = new CaptureSettings();
                bool loadOK = CaptureSettingsManager.LoadSettings(_ViewId, _Settings);
                if (!loadOK)
                {
                    _DefaultSettings.CopyTo(_Settings);
                }
                else
                {
                    // An empty file type makes the saved settings count as unusable. The full
                    // default copy then also replaces any device names and mute flag that were
                    // loaded.
                    if (string.IsNullOrEmpty(_Settings.FileType))
                    {
                        _DefaultSettings.CopyTo(_Settings);
                    }
                }
            }
        }


        /// <summary>
        /// StartPreview creates the capture when none exists, and only an existing capture gets the
        /// preview window attached. SetCaptureSettings then applies the file extension and mute
        /// state, and does nothing if no capture could be created.
        /// </summary>
        private void InitializeCapture()
        {
            StartPreview();
            SetCaptureSettings();
        }

        /// <summary>
        /// Initialises the controller and publishes the event to refresh the screen display
        /// </summary>
        private void Init()
        {
            // The steps run in order because each one reads state set by the previous ones. Filter
            // selection reads _Settings and _MVS, capture creation reads the selected device
            // names, UpdateMenu reads the capture, and the mediator subscription comes last once
            // all state its handlers touch exists. Any exception is logged and the remaining steps
            // are skipped.
            try
            {
                //load settings
                InitializeSettings();

                InitializeCaptureResourceManager();
                //init filters
                SetCurrentVideoFilterFromSettings();
                SetCurrentAudioFilterFromSettings();

                InitializeCapture();
                //init menu
                UpdateMenu();

                InitializeVideoLibraryLocation();

                // Registers this controller with the event mediator, so the methods marked with
                // EventHandlerAttribute can be called from here on.
                EventMediatorFacade.Subscribe(this, true);
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, String.Format("USBCamera Init Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Process the event when video source is removed
        /// </summary>
        private void _MVS_DeviceRemovedEvent()
        {
            // Re-enumerates devices and re-selects current ones from the settings. Only when no
            // video device remains is the capture torn down on the GUI thread and the menu set to
            // its no-video state; losing one of several cameras leaves the capture as it is.
            _TraceLogFilter.WriteLine(TraceLevel.Info, string.Format("USB Device has been removed"));
            try
            {
                InitializeFilters();
                if (!IsVideoAvailable)
                {
                    DisableCapturing();
                    UpdateMenu();
                }
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Process the event when video source is added
        /// </summary>
        private void _MVS_DeviceAddedEvent()
        {
            
            _TraceLogFilter.WriteLine(TraceLevel.Info, string.Format("USB Device has been added "));
            try
            {
                // Availability is sampled before and after re-enumeration. For example, going from
                // no camera to one plugged in gives false then true, so a capture is created and
                // previewed. Adding a second camera to a working one gives true and true, so the
                // running capture is left alone.
                bool shouldCreateCapture = IsVideoAvailable;

                InitializeFilters();
                bool shouldActivateCapturing = IsVideoAvailable;

                if (shouldCreateCapture != shouldActivateCapturing)
                {
                    CreateCapture();
                    StartPreview();
                }
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Update saveed settings if new vide source was selected
        /// </summary>
        private void UpdateVideoSettings(string videoDevice)
        {
            // An empty name is ignored, and a name equal to the saved one is not written again, so
            // only real changes reach the settings store.
            if (string.IsNullOrEmpty(videoDevice))
            {
                return;
            }
            if (videoDevice != _Settings.VideoDevice)
            {
                CaptureSettingsManager.UpdateSetting(_ViewId, _Settings, CaptureSettingsEnum.VideoSource, videoDevice);
            }
        }
        /// <summary>
        /// Update saveed settings if new audio source was selected
        /// </summary>
        private void UpdateAudioSettings(string audioDevice)
        {
            if (string.IsNullOrEmpty(audioDevice))
            {
                return;
            }
            if (audioDevice != _Settings.AudioDevice)
            {
                CaptureSettingsManager.UpdateSetting(_ViewId, _Settings, CaptureSettingsEnum.AudioSource, audioDevice);
            }
        }


        /// <summary>
        /// set current video filter from settings or current available 
        /// </summary>
        private void SetCurrentVideoFilterFromSettings()
        {
            // Works only when video is available. With no saved device, the first device is
            // selected and its name saved. With a saved name found among the VideoDevicesList keys
            // (an exact, case-sensitive match), that device is selected and nothing is written.
            // Otherwise the first device is selected and saved, replacing a device that has gone
            // away.
            if (IsVideoAvailable)
            {
                if (_Settings.VideoDevice == String.Empty)
                {
                    _MVS.SetCurrentVideo(0);
                    string videoDevStr = _MVS.GetCurrentVideoDeviceName();
                    UpdateVideoSettings(videoDevStr);
                }
                else
                {
                    Dictionary<string, string> videoDevicesDict = _MVS.VideoDevicesList;
                    foreach (string key in videoDevicesDict.Keys)
                    {
                        if (key.Equals(_Settings.VideoDevice))
                        {
                            _MVS.SetCurrentVideo(_Settings.VideoDevice);
                            return;
                        }
                    }
                    _MVS.SetCurrentVideo(0);
                    string videoDevStr = _MVS.GetCurrentVideoDeviceName();
                    UpdateVideoSettings(videoDevStr);

                }
            }
        }
        /// <summary>
        /// set current audio filter from settings or current available 
        /// </summary>
        private void SetCurrentAudioFilterFromSettings()
        {
            // Same selection rules as for video, applied to the audio device list and the saved
            // audio device name.
            if (_MVS.IsAudioSourcesAvailable)
            {
                if (_Settings.AudioDevice == String.Empty)
                {
                    _MVS.SetCurrentAudio(0);
                    string audioDevStr = _MVS.GetCurrentAudioDeviceName();
                    UpdateAudioSettings(audioDevStr);
                }
                else
                {
                    Dictionary<string, string> audioDevicesDict = _MVS.AudioDevicesList;
                    foreach (string key in audioDevicesDict.Keys)
                    {
                        if (key.Equals(_Settings.AudioDevice))
                        {
                            _MVS.SetCurrentAudio(_Settings.AudioDevice);
                            return;
                        }
                    }
                    _MVS.SetCurrentAudio(0);
                    string audioDevStr = _MVS.GetCurrentAudioDeviceName();
                    UpdateAudioSettings(audioDevStr);
                }
            }
        }

        /// <summary>
        /// Initialization of the MediaVideoSorces from DirectShowHelper
        /// </summary>
        private void InitializeFilters()
        {
            // Re-enumerates the filters and then restores the selection, since enumeration alone
            // does not keep the saved choice.
            _MVS.InitFilters();
            // set from settings or use first by default
            SetCurrentVideoFilterFromSettings();
            SetCurrentAudioFilterFromSettings();
        }

        private void DoDisplayVideoSource()
        {
            // Fills the source-selection grid on the GUI thread through the application context.
            SingletonApplicationContext.Invoke(new DelegateToDo(DisplayVideoSources), true);
        }
        #endregion

        /// <summary>
        /// Stop capturing and dispose capture
        /// </summary>
        private void DisableCapturingOnGui()
        {
            // Stops recording first, which also opens the naming dialog for the finished file. It
            // unhooks the progress and completion handlers before disposing so that no events
            // reach a dead capture, and clears the preview window before disposing. If any step
            // throws, the error is logged and the capture field may stay set.
            _TraceLogFilter.WriteLine(TraceLevel.Info, string.Format("Disable Capturing...."));
            if (capture != null)
            {
                try
                {
                    if (capture.Capturing)
                    {
                        StopRecord();
                    }
                    capture.CaptureProgress -= new ReadProgressStream.ProgressChangedEventHandler(capture_CaptureProgress);
                    capture.CaptureComplete -= new EventHandler(capture_CaptureComplete);
                    capture.PreviewWindow = null;
                    capture.Dispose();
                    capture = null;
                }
                catch (Exception ex)
                {
                    _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
                }
            }

        }

        /// <summary>
        /// Stop capturing and dispose capture on GUI ObjectApplicationContext
        /// </summary>
        private void DisableCapturing()
        {
            // Marshals the teardown onto the GUI thread; callers include device-removal handling,
            // which may not run there.
            SingletonApplicationContext.Invoke(new DelegateToDo(DisableCapturingOnGui), true);
        }

        /// <summary>
        /// Create the new VideoSource with new filters and new output file (if capture element present)
        /// and raise event for progress bar
        /// and enable Volume control.
        /// </summary>
        private void CreateCapture()
        {
            // Marshals CreateCaptureOnGui onto the GUI thread so that the capture and its window
            // are built where the pane lives.
            SingletonApplicationContext.Invoke(new DelegateToDo(CreateCaptureOnGui), true);
        }

	/// <summary>
	/// Does nothing without video or a capture, or when the graph exposes no IBasicAudio.
	/// DirectShow volume is in hundredths of a decibel, so -10000 is silence and 0 is full volume.
	/// The mute flag is persisted only when it differs from the saved value.
	/// </summary>
	private void SetMute(bool muteOn)
	{
            if (!IsVideoAvailable)
            {
                return;
            }

            if (this.capture == null)
            {
                return;
            }
            IBasicAudio amp = this.capture.GraphBuilder as IBasicAudio;
            if (amp == null)
            {
                return;
            }
            int lVolume = (muteOn) ? -10000 : 0;
            amp.put_Volume(lVolume);

            // save mute settings server side only if there are changes 
            if (muteOn != _Settings.Mute)
            {
                CaptureSettingsManager.UpdateSetting(_ViewId, _Settings, CaptureSettingsEnum.Mute, muteOn);
            }
        }

        /// <summary>
        /// True only when a media-server name is known and appears exactly, case-sensitively, in
        /// the current list of available nodes.
        /// </summary>
        private bool MediaServerAvailable()
        {
            if (_MediaServer == string.Empty)
            {
                return false;
            }

            bool found = false;
            foreach (String node in NodeStatusRegister.Instance.AvailableNodes)
            {
                if (_MediaServer == node)
                {
                    found = true;
                }
            }
            if (!found)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the video location from the new server name, so "host" becomes \\host\Video. It
        /// marks the server available without checking the node list, then refreshes the record
        /// button.
        /// </summary>
        [EventHandlerAttribute(typeof(MediaServerChangedEventArgs))]
        private void OnMediaLibraryChanged(string newLocation)
        {
            _MediaServer = newLocation;
            _VideoLocation = "\\\\" + _MediaServer + "\\Video";
            _MediaServerAvailable = true;
            SetRecordButtonState();
        }

        private void SetRecordButtonState()
        {
            SingletonApplicationContext.Invoke(new DelegateToDo(SetRecordButtonStateOnGui), true);
        }

        /// <summary>
        /// The record button becomes active only when both the media server and at least one video
        /// source are available; a missing button is skipped.
        /// </summary>
        private void SetRecordButtonStateOnGui()
        {
            MultiButton btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnRecordStopRecord");

            if (_MediaServerAvailable && _MVS.IsVideoSourcesAvailable)
			{
				if (btn != null)
				{
					btn.State = ButtonState.Active;
				}
            }
			else
			{
				if (btn != null)
				{
					btn.State = ButtonState.Inactive;
				}
            }
        }

        /// <summary>
        /// Takes the server from the configured library location. For example,
        /// "\\host\Video\Movies" splits into "", "", "host", "Video", "Movies", giving host. A
        /// location with fewer than three parts keeps the previous server name, yet still marks the
        /// destination available. An empty location clears all three fields.
        /// </summary>
        private void SetNewVideoLocation()
        {
            string location = GlobalProperties.Instance.EntertainmentVideoLibraryLocation;
            if (string.IsNullOrEmpty(location))
            {
                _MediaServer = string.Empty;
                _MediaServerAvailable = false;
                _VideoLocation = string.Empty;
            }
            else
            {
                String[] locationParts = location.Split('\\');
                if (locationParts != null && locationParts.Length > 2)
                {
                    _MediaServer = locationParts[2];
                }
                _MediaServerAvailable = true;
                _VideoLocation = location;
            }
            SetRecordButtonState();
        }

        /// <summary>
        /// Acts only while recording: it raises a file-writing alarm naming the current file, then
        /// stops recording, which opens the naming dialog. Errors are logged to the default trace
        /// filter.
        /// </summary>
        private void DoCaptureError()
        {
            try
            {
                if (IsRecording)
                {
                    ICommand cmd = new RaiseAlarmCmd("System.FileWritingError", new string[] { _FileName, "Probably disk is full." });
                    if (cmd != null)
                    {
                        ModelServerFacade.ExecuteCommand(cmd, true);
                    }

                    StopRecord();
                }
            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Raises the device-lost alarm and, only while capturing, runs the device-removal handling
        /// to re-enumerate and tear down if no video is left. A null capture throws here and is
        /// caught and logged.
        /// </summary>
        private void DoDeviceLost()
        {
            try
            {
                ICommand cmd = new RaiseAlarmCmd("DeviceLost", new string[0]);
                if (cmd != null)
                {
                    ModelServerFacade.ExecuteCommand(cmd, true);
                }

                if (capture.Capturing)
                {
                    _MVS_DeviceRemovedEvent();
                }
            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// With a known server, availability is reset and then set again only if the server appears
        /// among the new nodes. With no known server the flag keeps its value. For example, for
        /// server "host" and nodes ["a", "host"] it ends true, and for nodes ["a"] it ends false.
        /// </summary>
        [EventHandlerAttribute(typeof(AvailableNodesChangedEventArgs))]
        private void OnAvailableNodesChanged(List<string> availableNodeList, List<string> previousAvailableNodeList)
        {
            if (_MediaServer != string.Empty)
            {
                _MediaServerAvailable = false;
            }
            foreach (string node in availableNodeList)
            {
                if (_MediaServer == node)
                {
                    _MediaServerAvailable = true;
                }
            }
            SetRecordButtonState();
        }

        [EventHandlerAttribute(typeof(VideoLibraryChangedEventArgs))]
        private void OnVideoLibraryChanged(string newVideoLocation)
        {
            // An empty location leaves all fields unchanged, though the button is still refreshed.
            // A location without a host part clears the server and disables recording.
            if (newVideoLocation != string.Empty)
            {
                _VideoLocation = newVideoLocation;
                string[] locationParts = _VideoLocation.Split('\\');
                if (locationParts != null && locationParts.Length > 2)
                {
                    _MediaServer = locationParts[2];
                    _MediaServerAvailable = true;
                }
                else
                {
                    _MediaServerAvailable = false;
                    _MediaServer = string.Empty;
                }
            }
            SetRecordButtonState();
        }

        /// <summary>
        /// Update Button state according internal state
        /// </summary>
        private void UpdateMenu()
        {
            // Sets the five main-panel buttons and the info bar from three states: video
            // available, recording, and previewing (a preview window is attached). The labels
            // written here are what DoStopStart and DoRecordStopRecord compare against to decide
            // their action, so the texts must stay in step. Each button is changed through Invoke
            // when the caller is off its thread.
            bool videoAvailable = this.IsVideoAvailable;
            bool bisRecording = this.IsRecording;
            bool bPreview = (this.capture != null) && (this.capture.PreviewWindow != null);

            // The no-video label is hidden first and shown again only in the branch for no
            // available video.
            UpdateLbl(false);
            //to prevent unhandled exception that can appear when source is unplugged
            if (!videoAvailable)
            {
                UpdateLbl(true);
                MultiButton btn;
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnStopStart");
                if (btn != null)
                {
                    // A button created on another thread must be changed through Invoke; the same
                    // pattern repeats for each button below.
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnRecordStopRecord");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnFullScreen");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSetupInputs");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSelectSource");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Active;
                    }
                }
                _pane.SetInfoBarVisibility(false);
                return;
            }

            // Previewing while recording: start/stop shows Stop but is disabled, record shows
            // Stop|Record and is active only with a media server, full screen stays active, setup
            // and source selection are locked, and the elapsed-time info bar is shown.
            if (bPreview && bisRecording)
            {
                MultiButton btn;
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnStopStart");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Stop");
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Stop");
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnRecordStopRecord");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Stop|Record");
                            btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Stop|Record");
                        btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnFullScreen");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Active;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSetupInputs");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSelectSource");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                _pane.SetInfoBarVisibility(true);
                return;
            }

            // Recording without a preview: start/stop shows Start but is disabled, so preview
            // cannot be restarted mid-recording; full screen, setup and source selection are
            // disabled; the info bar is shown.
            if (!bPreview && bisRecording)
            {
                MultiButton btn;
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnStopStart");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Start");
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Start");
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnRecordStopRecord");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Stop|Record");
                            btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Stop|Record");
                        btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnFullScreen");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSetupInputs");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSelectSource");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                _pane.SetInfoBarVisibility(true);
                return;
            }

            // Previewing but not recording: start/stop offers Stop, record offers Record when a
            // media server is available, and full screen, setup and source selection are all
            // enabled.
            if (bPreview && !bisRecording)
            {
                MultiButton btn;
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnStopStart");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Stop");
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Stop");
                        btn.State = ButtonState.Active;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnRecordStopRecord");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Record");
                            btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;                        
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Record");
                        btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnFullScreen");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Active;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSetupInputs");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Active;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSelectSource");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Active;
                    }
                }
                _pane.SetInfoBarVisibility(false);
                return;
            }

            // Idle with video present: start/stop offers Start, full screen is disabled because
            // there is no preview to enlarge, and setup and source selection stay enabled.
            if (!bPreview && !bisRecording)
            {
                MultiButton btn;
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnStopStart");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Start");
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Start");
                        btn.State = ButtonState.Active;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnRecordStopRecord");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.Text = LT.Get("Record");
                            btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.Text = LT.Get("Record");
                        btn.State = _MediaServerAvailable ? ButtonState.Active : ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnFullScreen");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Inactive;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Inactive;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSetupInputs");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Active;
                    }
                }
                btn = _pane.ApplicationMenu.GetButton("MainPanel", "btnSelectSource");
                if (btn != null)
                {
                    if (btn.InvokeRequired)
                    {
                        SomeDelegate some = () =>
                        {
                            btn.State = ButtonState.Active;
                        };
                        btn.Invoke(some);
                    }
                    else
                    {
                        btn.State = ButtonState.Active;
                    }
                }
                _pane.SetInfoBarVisibility(false);
                return;
            }
        }

        /// <summary>
        /// Start record, call from DoRecordStopRecord. 
        /// </summary>
        private void StartRecord()
        {
            // Needs an existing capture and does nothing while already recording. The timestamp
            // kept in _FileName later pre-fills the naming dialog. The capture writes to the fixed
            // temporary name, and DoNameFileToRecordOk later looks for that name with
            // _Settings.FileType appended.
            if (capture == null)
            {
                return;
            }
            if(!IsRecording)
            {
                _FileName = NSDateTime.Instance.Now.ToString("yyyyMMddHHmmss");
                string dirName = NetworkShareMapper.GetLocalDirectory("Video");
                capture.Filename = dirName + @"\" + _TempName;
                ThreadMonitor.LogThreadID(Thread.CurrentThread, "Starting USB camera recording");
                capture.Start();
                UpdateMenu();	
            }
            // Pumps pending window messages so the menu changes are drawn before control returns.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// With no capture, this call only creates one. With a capture but no preview window, it
        /// attaches the pane's preview panel on the GUI thread and points the video window's
        /// message drain at the pane, so mouse and key input over the video reaches the pane. An
        /// already attached preview is left as it is.
        /// </summary>
        private void StartPreview()
        {
            if (capture == null)
            {
                CreateCapture();
            }
            else
            {
                if (capture.PreviewWindow == null)
                {
                    if (_pane != null)
                    {
                        if (_pane.pnlPreviewPane.InvokeRequired)
                        {
                            SomeDelegate some = () => 
                            {
                                capture.PreviewWindow = _pane.pnlPreviewPane;
                                capture.PreviewWindow.Cursor = Cursors.Cross;
                            };
                            SingletonApplicationContext.Invoke(some);
                        }
                        else
                        {
                            capture.PreviewWindow = _pane.pnlPreviewPane;
                            capture.PreviewWindow.Cursor = Cursors.Cross;
                        }
                        
                    }

                    IVideoWindow videoWindow = capture.GraphBuilder as IVideoWindow;
                    if (videoWindow != null)
                    {
                        videoWindow.put_MessageDrain(_pane.Handle);
                    }
                }
	        }
            UpdateMenu();
            Application.DoEvents();
        }
        /// <summary>
        /// Detaching the preview window stops the preview while keeping the capture for later
        /// reuse. GC.Collect is called before pumping messages.
        /// </summary>
        private void StopPreview()
        {
            if (capture == null)
            {
                return;
            }
            capture.PreviewWindow = null;
            UpdateMenu();
            GC.Collect();
            Application.DoEvents();
        }

        /// <summary>
        /// Stop record. 
        /// </summary>
        private void StopRecord()
        {
            // Stops only an active recording. With a pane, Stop runs on the GUI thread when the
            // panel requires it; without a pane, the preview is also detached. After stopping, the
            // naming dialog opens pre-filled with the recording timestamp, and its OK or Cancel
            // handler decides what happens to the temporary file.
            if (capture == null)
            {
                return;
            }
            if(IsRecording)
            {
                if (_pane != null)
                {
                    if (_pane.pnlPreviewPane.InvokeRequired)
                    {

                        SomeDelegate some = () =>
                        {
                            capture.Stop();
                        };
                        SingletonApplicationContext.Invoke(some);
                    }
                    else
                    {
                        capture.Stop();
                    }
                }
                else
                {
                    capture.PreviewWindow = null;
                    capture.Stop();
                }
                SetDialogFileNameToRecord(_FileName);
                DoShowDialog("NameFileToRecord");
                UpdateMenu();
            }
            GC.Collect();
            Application.DoEvents();
        }

        /// <summary>
        /// Show the Dialogbox with the specified message and caption.
        /// </summary>
        private void ShowMessage( string message, string title )
        {
            // Shows the message through the pane on its own thread; nothing happens without a
            // pane.
            if (_pane != null)
            {
                if (_pane.InvokeRequired)
                {
                    SomeDelegate some = () => { _pane.ShowMessageReturn(message, title); };
                    _pane.Invoke(some);
                }
                else
                {
                    _pane.ShowMessageReturn(message,title);
                }
            }
        }

        /// <summary>
        /// Update No Video Sources label Visibility
        /// </summary>
        private void UpdateLbl(bool visible)
        {
            // Toggles the no-video label on the pane's thread; nothing happens without a pane.
            if (_pane != null)
            {
                if (_pane.lblNoVideoSources.InvokeRequired)
                {
                    SomeDelegate some = () => { _pane.lblNoVideoSources.Visible = visible; };
                    _pane.Invoke(some);
                }
                else
                {
                    _pane.lblNoVideoSources.Visible = visible;
                }
            }
        }


        /// <summary>
        /// Opens the named dialog registered with the pane, switching to the pane's thread if
        /// needed.
        /// </summary>
        private void DoShowDialog(string name)
        {
            if (_pane != null)
            {
                if (_pane.InvokeRequired)
                {
                    SomeDelegate some = () => { _pane.OpenDialog(name); };
                    _pane.Invoke(some);
                }
                else
                {
                    _pane.OpenDialog(name);
                }
            }
        }

        /// <summary>
        /// Closes the pane's current dialog; CloseDialog takes no name, so whichever dialog is open
        /// gets closed.
        /// </summary>
        private void DoHideDialog(string name)
        {
            if (_pane != null)
            {
                if (_pane.InvokeRequired)
                {
                    SomeDelegate some = () => { _pane.CloseDialog(); };
                    _pane.Invoke(some);
                }
                else
                {
                    _pane.CloseDialog();
                }
            }
        }

        /// <summary>
        /// Fills the setup dialog's video list with one placeholder row whose value is empty, and
        /// selects it.
        /// </summary>
        private void SetCurrentVideoToZero()
        {
            string[,] emptyVideo = new string[1, 2] { { "No Video Source", "" } };

            if (_dialogSetupArea != null)
            {
                _dialogSetupArea.SetVideoInput(emptyVideo, emptyVideo[0, 1]);
            }
        }

        /// <summary>
        /// Fills the setup dialog's audio list with one placeholder row whose value is empty, and
        /// selects it.
        /// </summary>
        private void SetCurrentAudioToZero()
        {
            string[,] emptyAudio = new string[1, 2] { { "No Audio Source", "" } };

            if (_dialogSetupArea != null)
            {
                _dialogSetupArea.SetAudioInput(emptyAudio, emptyAudio[0, 1]);
            }
        }

        /// <summary>
        /// Fills the setup dialog's video list with one row per capture video source, using the
        /// source name both as display text and as value, and selects the source at
        /// _VideoSourceIndex. A null source collection gets the placeholder; an empty one leaves
        /// the list untouched. An index past the end throws, and the error is logged.
        /// </summary>
        private void SetCurrentVideo()
        {
            try
            {
                if (capture == null)
                {
                    return;
                }

                Source src = null;
                SourceCollection videoSources = capture.VideoSources;

                if (videoSources != null)
                {
                    int numSources = videoSources.Count;

                    if (numSources > 0)
                    {
                        string[,] videoInputs = new string[numSources, 2];

                        for (int inputNo = 0; inputNo < numSources; inputNo++)
                        {
                            src = videoSources[inputNo];
                            videoInputs[inputNo, 0] = src.Name;
                            videoInputs[inputNo, 1] = src.Name;
                        }

                        string currentSrc = videoSources[_VideoSourceIndex].Name;

                        if (_dialogSetupArea != null)
                        {
                            _dialogSetupArea.SetVideoInput(videoInputs, currentSrc);
                        }
                    }
                    videoSources.Dispose();
                    videoSources = null;
                }
                else
                {
                    SetCurrentVideoToZero();
                }
            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, ex.Message);
            }
            finally
            {
                if (capture != null && capture.VideoSources != null)
                {
                    capture.VideoSources.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills the setup dialog's audio list the same way as for video, except that a null or
        /// empty collection gets the placeholder row.
        /// </summary>
        private void SetCurrentAudio()
        {
            try
            {
                if (capture == null)
                {
                    return;
                }

                Source src = null;
                SourceCollection audioSources = capture.AudioSources;

                if (audioSources != null && audioSources.Count > 0)
                {
                    int numSources = audioSources.Count;

                    string[,] audioInputs = new string[numSources, 2];

                    for (int inputNo = 0; inputNo < numSources; inputNo++)
                    {
                        src = audioSources[inputNo];
                        audioInputs[inputNo, 0] = src.Name;
                        audioInputs[inputNo, 1] = src.Name;
                    }

                    string currentSrc = audioSources[_AudioSourceIndex].Name;

                    if (_dialogSetupArea != null)
                    {
                        _dialogSetupArea.SetAudioInput(audioInputs, currentSrc);
                    }
                }
                else
                {
                    SetCurrentAudioToZero();
                }
            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, ex.Message);
            }
            finally
            {
                if (capture != null && capture.AudioSources != null)
                {
                    capture.AudioSources.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates the setup dialog once, fills its lists and hooks its events; later calls only
        /// refresh the title, mute and file type. It reads _Settings, so the settings must be
        /// loaded first.
        /// </summary>
        private void InitialiseSetupAreaDialog()
        {
            if (_dialogSetupArea == null)
            {
                _dialogSetupArea = new NavAppDialogSetupArea("InputSetupArea");

                SetCurrentVideo();
                SetCurrentAudio();

                _dialogSetupArea.InputVideoTypeItemSelected += new NavAppDialogSetupArea.InputTypeItemSelectedDelegate(_dialogSetupArea_InputVideoTypeItemSelected);
                _dialogSetupArea.AudioEnabled += new NavAppDialogSetupArea.AudioEnabledDelegate(_dialogSetupArea_AudioEnabled);
                _dialogSetupArea.InputAudioTypeItemSelected += new NavAppDialogSetupArea.InputTypeItemSelectedDelegate(_dialogSetupArea_InputAudioTypeItemSelected);
                _dialogSetupArea.InputCapturedFileTypeChanged += new NavAppDialogSetupArea.InputCapturedFileTypeChangedDelegate(_dialogSetupArea_InputCapturedFileTypeChanged);
            }

            _dialogSetupArea.DialogTitle = LT.Get("Setup");
            _dialogSetupArea.SetMute(_Settings.Mute);
            // Shows the extension without its dot and in title case, so ".avi" appears as "Avi";
            // the file-type handler reverses this.
            _dialogSetupArea.SetFileType(System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(_Settings.FileType.TrimStart('.')));
        }

		/// <summary>
		/// If user selected File Type set settings with that type and set capture.FileExt. 
		/// </summary>
		private void _dialogSetupArea_InputCapturedFileTypeChanged(object sender, NavListboxItemSelectedArgs e)
		{
			// Turns the list text back into a lower-case extension, so "Avi" becomes ".avi". It
			// persists the extension and applies it to an existing capture at once.
			string ext = "."+ e.ItemText;
			ext = ext.ToLower();
			CaptureSettingsManager.UpdateSetting(_ViewId, _Settings, CaptureSettingsEnum.FileType, ext);

			if (capture != null)
			{
				capture.FileExt = _Settings.FileType;
			}
		}

        /// <summary>
        /// Looks up the chosen value among capture video source names; because SetCurrentVideo
        /// stores each name as its own value, this is a name match. The first match is remembered
        /// and enabled, and no match changes nothing.
        /// </summary>
        private void _dialogSetupArea_InputVideoTypeItemSelected(object sender, NavListboxItemSelectedArgs e)
        {
            string videoSourceName = null;

            if (capture == null || capture.VideoSources == null)
            {
                return;
            }

            int videoSourcesCount = capture.VideoSources.Count;

            for (int inpVideoIndex = 0; inpVideoIndex < videoSourcesCount; inpVideoIndex++)
            {
                videoSourceName = capture.VideoSources[inpVideoIndex].Name;

                if (videoSourceName.Equals(e.ItemValue))
                {
                    _VideoSourceIndex = inpVideoIndex;
                    capture.VideoSources[_VideoSourceIndex].Enabled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Same name lookup for audio sources: the first source whose name equals the chosen value
        /// is remembered and enabled.
        /// </summary>
        private void _dialogSetupArea_InputAudioTypeItemSelected(object sender, NavListboxItemSelectedArgs e)
        {
            string audioSourceName = null;

            if (capture == null || capture.AudioSources == null)
            {
                return;
            }

            int audioSourcesCount = capture.AudioSources.Count;

            for (int inpAudioIndex = 0; inpAudioIndex < audioSourcesCount; inpAudioIndex++)
            {
                audioSourceName = capture.AudioSources[inpAudioIndex].Name;

                if (audioSourceName.Equals(e.ItemValue))
                {
                    _AudioSourceIndex = inpAudioIndex;
                    capture.AudioSources[_AudioSourceIndex].Enabled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// A checked audio box means audio on, so mute is set to the inverse of the new state and
        /// persisted through SetMute.
        /// </summary>
        private void _dialogSetupArea_AudioEnabled(object sender, NavCheckBoxStateChangedArgs e)
        {
            if (capture == null || capture.AudioSources == null)
            {
                return;
            }
            SetMute(!e.NewState);
        }

        /// <summary>
        /// Handlers for the setup-area dialog menu, in the order given to MenuController.GetMenu.
        /// </summary>
        private ArrayList GetSetupInputAreaMenuDelegates()
        {

            return new ArrayList() { 
                    new MultiChangedEventHandler(GoReturnFromSetupArea),
                };
        }

        private void GoReturnFromSetupArea(Object sender, MultiChangedEventArgs e)
        {
            DoHideDialog("InputSetupArea");
        }

        /// <summary>
        /// Creates the grid dialog once; every call re-initialises it with two columns, matching
        /// the two values per row that DisplayVideoSources adds.
        /// </summary>
        private void InitialiseChooseVideoSourcesDialog()
        {
            if (_dialogChooseVideoSource == null)
            {
                _dialogChooseVideoSource = new NavScrollingGridDialog("ChooseVideoSource");
            }

            _dialogChooseVideoSource.GridInitialise(2, 30);
            _dialogChooseVideoSource.DialogTitle = LT.Get("Select Video Source");
        }

        /// <summary>
        /// Handlers for the source-selection dialog menu: select first, then cancel.
        /// </summary>
        private ArrayList GetChooseVideoSourceMenuDelegates()
        {
            return new ArrayList() { 
                    new MultiChangedEventHandler(DoSelectVideoSourcesClick),
                    new MultiChangedEventHandler(DoCancelVideoSourceSelect),
                };
        }

        /// <summary>
        /// Closes the dialog first, then works with the first selected row code, which
        /// DisplayVideoSources set to the device key. Selecting the current device does nothing.
        /// Otherwise the device is set and saved, and the capture is rebuilt; InitializeCapture
        /// then finds the new capture and attaches its preview and settings.
        /// </summary>
        private void DoSelectVideoSourcesClick(object sender, MultiChangedEventArgs e)
        {
            try
            {

                DoHideDialog("ChooseVideoSource");
                if (!this.IsVideoAvailable)
                {
                    return;
                }

                if (_dialogChooseVideoSource == null)
                {
                    return;
                }

                string[] rowCodes = _dialogChooseVideoSource.GridSelectedRowCodes();


                if (rowCodes.Length > 0)
                {
                    string cameraMonikerString = _MVS.GetCurrentVideoDeviceName();
                    string selectedMonikerString = rowCodes[0];

					if (cameraMonikerString != selectedMonikerString)
					{_MVS.SetCurrentVideo(rowCodes[0]);
					UpdateVideoSettings(selectedMonikerString);

					this.CreateCapture();
					this.InitializeCapture();

					UpdateMenu();
					Application.DoEvents();
					}
				}
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        #region Tests
        /// <summary>
        /// Same steps as InitializeCapture plus a menu refresh; ResumeFromPause uses it to restore
        /// the preview.
        /// </summary>
        public void ActivateCapture()
        {
            StartPreview();
            SetCaptureSettings();
            UpdateMenu();
        }
        #endregion

        /// <summary>
        /// Disposes any previous capture after unhooking its handlers. Without video it stops
        /// there, leaving no capture. Otherwise it saves the current device names and builds a new
        /// capture from the video and audio filters, bound to the pane's handle, with progress and
        /// completion handlers attached. Failures are logged and may leave the capture null.
        /// </summary>
        private void CreateCaptureOnGui()
        {
            try
            {
                if (capture != null)
                {
                    capture.CaptureProgress -= new ReadProgressStream.ProgressChangedEventHandler(capture_CaptureProgress);
                    capture.CaptureComplete -= new EventHandler(capture_CaptureComplete);
                    capture.Stop();
                    capture.Dispose();
                    capture = null;
                }
                if (!_MVS.IsVideoSourcesAvailable)
                {
                    return;
                }

                string CurrVidDevStr = _MVS.GetCurrentVideoDeviceName();
                string CurrAudDevStr = _MVS.GetCurrentAudioDeviceName();
                UpdateVideoSettings(CurrVidDevStr);
                UpdateAudioSettings(CurrAudDevStr);
                capture = new Capture(new Filter(CurrVidDevStr), new Filter(CurrAudDevStr), this._pane.Handle);
                capture.CaptureProgress += new ReadProgressStream.ProgressChangedEventHandler(capture_CaptureProgress);
                capture.CaptureComplete += new EventHandler(capture_CaptureComplete);
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }
		/// <summary>
		/// Hides the elapsed-time bar once capture completes.
		/// </summary>
		private void capture_CaptureComplete(object sender, EventArgs e)
		{
			_pane.SetInfoBarVisibility(false);
		}

		/// <summary>
		/// Requires free space above the low-disk reserve plus the bytes about to be written. For
		/// example, with a 100 MB reserve and a 30 MB file, 120 MB free returns false and 140 MB
		/// returns true.
		/// </summary>
		private bool IsEnoughDiscSpace(string dirName, long lenghToWrite)
		{
			if (DriveInfoHelper.GetInfo(dirName).Available < AppSettingsHelper.LowDiskSpace + lenghToWrite)
			{
				return false;
			}			
			return true;
		}

		/// <summary>
		/// Checks free space against the low-disk reserve alone.
		/// </summary>
		private bool IsEnoughDiscSpace(string dirName)
		{
			if (DriveInfoHelper.GetInfo(dirName).Available < AppSettingsHelper.LowDiskSpace)
			{
				return false;
			}			
			return true;
		}

		/// <summary>
		/// On each progress tick, first checks free space in the local Video directory; running low
		/// triggers the capture-error path that raises an alarm and stops recording. Otherwise
		/// elapsed seconds are split into hours, minutes and seconds: 3725 gives 1, (3725-3600)/60
		/// = 2 and 5, shown as "01:02:05".
		/// </summary>
		private void capture_CaptureProgress(object sender, ReadProgressStream.ProgressChangedEventArgs e)
		{
			string dirName = NetworkShareMapper.GetLocalDirectory("Video");

			if (IsEnoughDiscSpace(dirName))
			{
				int secs = (int)e.Progress;
				int hours = secs / 3600;
				int minutes = (secs - hours * 3600) / 60;
				secs = secs - (hours * 3600 + minutes * 60);

				string timeLabel = String.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, secs); 

				_pane.UpdateInfoBar(timeLabel);
			}
			else
			{
				DoCaptureError();
			}
		}

        /// <summary>
        /// Sets the naming dialog's text on the dialog's own thread; nothing happens before the
        /// dialog exists.
        /// </summary>
        private void SetDialogFileNameToRecord(string name)
        {
            if (_dialogNameFileToRecord != null)
            {
                if (_dialogNameFileToRecord.InvokeRequired)
                {
                    SomeDelegate some = () =>
                    {
                        _dialogNameFileToRecord.TextBoxValue = name;
                    };
                    _dialogNameFileToRecord.Invoke(some);
                }
                else
                {
                    _dialogNameFileToRecord.TextBoxValue = name;
                }
            }
        }

        #region Set up from Configuration
        /// <summary>
        /// Applies the saved extension and mute state to the current capture; nothing happens
        /// without a capture or settings.
        /// </summary>
        private void SetCaptureSettings()
        {
            if (capture == null)
            {
                return;
            }
            if (_Settings != null)
            {
                // set options from settings
                capture.FileExt = _Settings.FileType;
                SetMute( _Settings.Mute );
            }
			
        }
        #endregion /Set up from Configuration

        /// <summary>
        /// Cancelling restores the saved video and audio devices in the manager; the capture itself
        /// is not rebuilt.
        /// </summary>
        private void DoCancelVideoSourceSelect(object sender, MultiChangedEventArgs e)
        {
            try
            {
                DoHideDialog("ChooseVideoSource");
                // set last video
                _MVS.SetCurrentVideo(_Settings.VideoDevice);
                _MVS.SetCurrentAudio(_Settings.AudioDevice);
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }

        }
        /// <summary>
        /// Rebuilds the selection grid from a fresh device enumeration. Each device gets the
        /// translated default label "Video" plus its position, for example Video0 and Video1. A
        /// saved user-defined name replaces that label. The row code is the device key and the
        /// second column the device value, and the current device is selected afterwards.
        /// </summary>
        private void DisplayVideoSources()
        {
            int videoSourceCount = 0;
            string[] colArray = new string[2];

            _dialogChooseVideoSource.GridDeleteAllRows();
            _MVS.InitFilters();//to refresh VideoSourceCollection

            if (IsVideoAvailable)
            {
                Dictionary<string, string> videoDevicesDict = _MVS.VideoDevicesList;
                if (videoDevicesDict != null)
                {
                    videoSourceCount = videoDevicesDict.Count;
                }

                if (videoSourceCount > 0)
                {
                    try
                    {
                        int count = 0;
                        foreach (KeyValuePair<string, string> itemFilterName in videoDevicesDict)
                        {
                            // The counter advances once per row added, so default labels follow
                            // the list order.
                            string displayDeviceName = LT.Get("Video") + count;

                            // load user defined name
                            
                            if (UserNamedDevicesHandler.GetDevicesByCategoryCount(DeviceCategoryType.Video) > 0)
                            {
                                // Saved names are looked up only when at least one video device
                                // name is already stored. When the lookup finds no usable name,
                                // the default label is saved for that device.
                                DeviceSaveInfo userDevice = UserNamedDevicesHandler.GetDevice(DeviceCategoryType.Video, itemFilterName.Key);
                                if (userDevice != null && !string.IsNullOrEmpty(userDevice.DeviceName))
                                {
                                    // try to load from config
                                    displayDeviceName = userDevice.DeviceName;
                                }
                                else
                                {
                                    // Create new Name for device and and save for reboot
                                    UserNamedDevicesHandler.UpdateDevice(DeviceCategoryType.Video, itemFilterName.Key, displayDeviceName, count);
                                }
                            }

                            colArray[0] = displayDeviceName;
                            colArray[1] = itemFilterName.Value;
                            count++;
                            _dialogChooseVideoSource.GridAddRow(itemFilterName.Key, colArray, true);
                        }
                    }
                    catch(Exception ex)
                    {
                        _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
                    }
                }

                // reset grid to first line every time
                _dialogChooseVideoSource.GridScrollToTop();

                // set selection for list item    
                String currentVideoDevice = _MVS.GetCurrentVideoDeviceName();
                if (!String.IsNullOrEmpty(currentVideoDevice))
                {
                    _dialogChooseVideoSource.SetRowSelected(currentVideoDevice, true, false);
                }
            }
        }

        #region NameFileToRecord Dialog
        /// <summary>
        /// Creates the naming dialog once and hooks the text check that enables or disables its OK
        /// button.
        /// </summary>
        private void InitialiseNameFileToRecordDialog()
        {
            if (_dialogNameFileToRecord == null)
            {
                _dialogNameFileToRecord = new NavNameInputDialog("NameFileToRecord");
                _dialogNameFileToRecord.TextBoxContentChanged += new NavTextboxContentChangedEventHandler(_dialogNameFileToRecord_TextBoxContentChanged);
            }
        }

        /// <summary>
        /// Handlers for the naming dialog menu: OK first, then Cancel.
        /// </summary>
        private ArrayList GetNameFileToRecorDelegates()
        {
            return new ArrayList() { 
                      new MultiChangedEventHandler(DoNameFileToRecordOk),
                       new MultiChangedEventHandler(DoNameFileToRecordCancel),
                    };
        }
        #endregion

        #region Dialogs delegates assignments

        /// <summary>
        /// Copy file and complete adding new video to the video library
        /// </summary>
        private void AddToTheVideoLibrary(IAsyncResult result)
        {
            // Completion callback of the background move. EndInvoke rethrows any failure of the
            // move, which is caught and logged, so the library entry is added only after a
            // successful move. The destination path travels in the async state, and its name
            // without the extension becomes the library title.
            try
            {
                DelegateCopyFile asynchronousCopy = ((AsyncResult)result).AsyncDelegate as DelegateCopyFile;
                asynchronousCopy.EndInvoke(result);

                string tempFullFileName = result.AsyncState as string;
                _VideoLibrary.AddNewVideoToLibrary(Path.GetFileNameWithoutExtension(tempFullFileName), tempFullFileName);
            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Joins the local Video directory, or the media-server location, with the name, and
        /// appends the configured extension unless the name already ends with it. For example,
        /// "Holiday" with ".avi" becomes &lt;dir&gt;\Holiday.avi, and "Holiday.avi" is left
        /// unchanged.
        /// </summary>
        private string GetFullFileName(string filename, bool local)
        {
            string dirName;
            if (local)
            {
                dirName = NetworkShareMapper.GetLocalDirectory("Video");
            }
            else
            {
                dirName = _VideoLocation;
            }
            string fnn = dirName + @"\" + filename;

            if (!fnn.EndsWith(_Settings.FileType))
            {
                fnn += _Settings.FileType;
            }

            return fnn;
        }

        /// <summary>
        /// Empty text returns without closing the dialog. The temporary file path is local; the
        /// destination uses the confirmed name under the media-server location. A missing temporary
        /// file only closes the dialog.
        /// </summary>
        private void DoNameFileToRecordOk(object sender, MultiChangedEventArgs e)
        {
            string rawname = _dialogNameFileToRecord.TextBoxValue;
            if (rawname == null || rawname == String.Empty)
            {
                return;
            }

            // A name equal to the temporary name, ignoring case, counts as a recording the user
            // did not rename.
            bool notSaved = rawname.Equals(_TempName, StringComparison.InvariantCultureIgnoreCase);

            string tempFullFileName = GetFullFileName(_TempName, true);
            _FileName = rawname;
            string newFullFileName = GetFullFileName(rawname, false);

            FileInfo fi = new FileInfo(tempFullFileName);
            if (fi.Exists)
            {
                string localName = Environment.MachineName;
                // When this machine is the media server and the name was kept, the destination
                // path is added to the library directly without moving anything. Otherwise the
                // move goes ahead if the destination has room for the file plus the reserve, and a
                // file-writing alarm is raised if not.
                if (localName.Equals(_MediaServer, StringComparison.InvariantCultureIgnoreCase) && notSaved)
                {
                    _VideoLibrary.AddNewVideoToLibrary(Path.GetFileNameWithoutExtension(newFullFileName), newFullFileName);
                }
                else
                {
                    bool enoughDisk = IsEnoughDiscSpace(_VideoLocation, fi.Length);
                    if (enoughDisk)
                    {
                        // Runs File.Move on a background thread through the delegate's BeginInvoke
                        // so the GUI is not blocked; AddToTheVideoLibrary completes the work
                        // afterwards.
                        DelegateCopyFile asynchronousCopy = new DelegateCopyFile(File.Move);
                        asynchronousCopy.BeginInvoke(tempFullFileName, newFullFileName, new AsyncCallback(AddToTheVideoLibrary), newFullFileName);
                    }
                    else
                    {
                        ICommand cmd = new RaiseAlarmCmd("System.FileWritingError", new string[] { newFullFileName, "Probably disk is full." });
                        if (cmd != null)
                        {
                            ModelServerFacade.ExecuteCommand(cmd, true);
                        }
                    }
                }
            }

            DoHideDialog("NameFileToRecord");

        }

        /// <summary>
        /// Puts the last known file name back in the text box and closes the dialog; the temporary
        /// file is left where it is.
        /// </summary>
        private void DoNameFileToRecordCancel(object sender, MultiChangedEventArgs e)
        {
            SetDialogFileNameToRecord(_FileName);
            DoHideDialog("NameFileToRecord");
        }
        /// <summary>
        /// The OK button is active only while the text box holds at least one character, which
        /// matches the empty-name check in the OK handler.
        /// </summary>
        private void _dialogNameFileToRecord_TextBoxContentChanged(object sender, NavTextboxContentChangedArgs e)
        {
            if (e.NewContent == null || e.NewContent == string.Empty)
            {
                _dialogNameFileToRecord.DialogMenu.GetButton("MainPanel", "btnOK").State = ButtonState.Inactive;
            }
            else
            {
                _dialogNameFileToRecord.DialogMenu.GetButton("MainPanel", "btnOK").State = ButtonState.Active;
            }
        }

        #endregion /Dialogs delegate assignments

        #region ApplicationMenu delegates
        /// <summary>
        /// Builds the main menu's handler list in a fixed order, and MenuController.GetMenu
        /// receives them in that order; DummyDelegate0 takes the first place. A failure is logged
        /// and whatever was added so far is returned.
        /// </summary>
        private ArrayList GetApplicationMenuDelegates()
        {
            ArrayList al = new ArrayList();

            try
            {
                al.Add(new MultiChangedEventHandler(DummyDelegate0));

                al.Add(new MultiChangedEventHandler(GoToSetupInputsPanel));
                al.Add(new MultiChangedEventHandler(GoToMainPanel));
                al.Add(new MultiClickedEventHandler(DoStopStart));
                al.Add(new MultiClickedEventHandler(DoRecordStopRecord));
                al.Add(new MultiClickedEventHandler(DoFullScreen));
                al.Add(new MultiClickedEventHandler(DoSelectVideoSources));


            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, ex.Message);
            }

            return al;
        }

        /// <summary>
        /// Empty handler that only fills the first place in the menu handler list.
        /// </summary>
        private void DummyDelegate0(Object sender, MultiChangedEventArgs e)
        {
        }


        /// <summary>
        /// Opens the setup dialog, then refreshes its audio and video source lists from the current
        /// capture.
        /// </summary>
        private void GoToSetupInputsPanel(Object sender, MultiChangedEventArgs e)
        {
            try
            {
                DoShowDialog("InputSetupArea");
                SetCurrentAudio();
                SetCurrentVideo();

            }
            catch (Exception exp)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, exp.Message);
            }

        }

        /// <summary>
        /// Switches the application menu back to its main panel.
        /// </summary>
        private void GoToMainPanel(Object sender, MultiChangedEventArgs e)
        {
            _pane.ApplicationMenu.SetCurrentPanel("MainPanel");
        }


        /// <summary>
        /// StopStart Button click event handler.
        /// </summary>
        private void DoStopStart(Object sender, EventArgs e)
        {
            // The action follows the button's current translated label as set by UpdateMenu:
            // "Start" starts the preview, and any other label stops it. A sender that is not a
            // MultiButton does nothing.
            try
            {
                MultiButton btn = sender as MultiButton;
                if (btn == null)
                {
                    return;
                }

                if (btn.Text == LT.Get("Start"))
                {
                    this.StartPreview();
                }
                else
                {
                    this.StopPreview();
                }

            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }


        /// <summary>
        /// FullScreen Button click event handler.
        /// </summary>
        private void DoFullScreen(Object sender, EventArgs e)
        {
            // Needs video, a capture and a graph that exposes IVideoWindow. In DirectShow a mode
            // of 0 means windowed and -1 means full screen. From windowed, the previous message
            // drain is kept in drainWin, input is routed to the pane, and full screen is switched
            // on. When already full screen nothing changes on the window, and the pane flag is set
            // true either way.
            try
            {
                if (!_MVS.IsVideoSourcesAvailable)
                {
                    return;
                }

                if (capture == null)
                {
                    return;
                }
                if (capture.GraphBuilder == null)
                {
                    return;
                }
                IVideoWindow ivw = capture.GraphBuilder as IVideoWindow;
                if (ivw == null)
                {
                    return;
                }

                int mode;
                ivw.get_FullScreenMode(out mode);
                if (mode == 0)
                {
                    ivw.get_MessageDrain(out drainWin);
                    ivw.put_MessageDrain(_pane.Handle);
                    mode = -1;
                    ivw.put_FullScreenMode(mode);
                }
                _pane.FullScreen = (mode == -1);
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// StartStopRecord Button click event handler.
        /// </summary>
        private void DoRecordStopRecord(Object sender, EventArgs e)
        {
            // Needs video, a capture and a MultiButton sender. The label "Record" starts a
            // recording; any other label, such as Stop|Record, stops it and opens the naming
            // dialog.
            try
            {
                if (!this.IsVideoAvailable)
                {
                    return;
                }

                if (capture == null)
                {
                    return;
                }

                MultiButton btn = sender as MultiButton;
                if (btn == null)
                {
                    return;
                }

                if (btn.Text == LT.Get("Record"))
                {
                    StartRecord();
                }
                else
                {
                    StopRecord();
                }
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// SelectSource Button click event handler.
        /// </summary>
        private void DoSelectVideoSources(Object sender, EventArgs e)
        {
            // Opens the selection dialog and then fills its grid directly on the calling thread.
            try
            {
                DoShowDialog("ChooseVideoSource");
                this.DisplayVideoSources();
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Selects the first child whose domain data equals the given text, ignoring case through
        /// ToLower. No match leaves the current selection, and errors such as null data are logged.
        /// </summary>
        private void SetButtonCurrentChild(MultiButton btn, string data)
        {
            try
            {
                if (btn.GetChildren() != null)
                {
                    int count = btn.GetChildren().Count;

                    for(int i = 0; i < count; i++)
                    {
                        if(btn.GetChildAtIndex(i).DomainData.ToLower()==data.ToLower())
                        {
                            btn.CurrentSelectedChildIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Shows the translated text as extra button text, while the child is matched on the
        /// untranslated text.
        /// </summary>
        private void UpdateButtonStateText(object sender, string newText) 
        {
            try
            {
                MultiButton btn = sender as MultiButton;

                if (btn != null)
                {
                    btn.AdditionalButtonText = LT.Get(newText);
                    SetButtonCurrentChild(btn, newText);
                }
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        #endregion /External Interface

        #region Internal Members
        /// <summary>
        /// Set up the Controller
        /// </summary>
        public USBCameraController(USBCameraPaneForm pane, USBCameraApplication app)
        {
            // Only the pane is kept here; settings, devices and the capture are set up later by
            // SetUpApplicationMenu.
            _TraceLogFilter.WriteLine(TraceLevel.Info, "USB Camera Controller is being created");

            _pane = pane;
        }

        /// <summary>
        /// Creates and registers the three dialogs, then attaches each dialog's menu with its
        /// handler list. Creating the setup dialog reads _Settings and the capture's source lists,
        /// so Init (via SetUpApplicationMenu) must have run first; otherwise the exception is
        /// logged and the remaining steps are skipped.
        /// </summary>
        public override void SetUpDialogs(MenuController menuController)
        {
            try
            {
                InitialiseNameFileToRecordDialog();
                InitialiseChooseVideoSourcesDialog();
                InitialiseSetupAreaDialog();

                _pane.RegisterDialog(_dialogSetupArea);
                _pane.RegisterDialog(_dialogChooseVideoSource);
                _pane.RegisterDialog(_dialogNameFileToRecord);
                _dialogNameFileToRecord.DialogMenu = menuController.GetMenu(ApplicationDialogMenu.ApplicationDialogMenu_NameFileToRecord, GetNameFileToRecorDelegates(), _dialogNameFileToRecord.Key);
                _dialogNameFileToRecord.DialogTitle = LT.Get("Name File To Record");
                _dialogChooseVideoSource.DialogMenu = menuController.GetMenu(ApplicationDialogMenu.ApplicationDialogMenu_ChooseVideoSource, GetChooseVideoSourceMenuDelegates(), _dialogChooseVideoSource.Key);
                _dialogSetupArea.DialogMenu = menuController.GetMenu(ApplicationDialogMenu.ApplicationDialogMenu_SetupArea, GetSetupInputAreaMenuDelegates(), _dialogSetupArea.Key);
            }
            catch (Exception ex)
            {
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

		/// <summary>
		/// Applies mute or full volume like SetMute but never persists the change, so the saved
		/// mute setting is untouched. Errors are logged instead of thrown.
		/// </summary>
		public void ExternalSetMute(bool muteOn)
		{
			try
			{
				if (!this.IsVideoAvailable)
				{
					return;
				}

				if (this.capture == null)
				{
					return;
				}
				IBasicAudio amp = this.capture.GraphBuilder as IBasicAudio;
				if (amp == null)
				{
					return;
				}
				int lVolume = (muteOn) ? -10000 : 0;
				amp.put_Volume(lVolume);
	
			}
			catch (Exception ex)
			{
                _TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
			}
		}

        /// <summary>
        /// The menu is assigned before Init because Init's menu and record-button updates look the
        /// buttons up on it.
        /// </summary>
        public override void SetUpApplicationMenu(MenuController menuController)
        {
            try
            {
                _pane.ApplicationMenu = menuController.GetMenu(ApplicationMenu.ApplicationMenu_USBVideoCapture, GetApplicationMenuDelegates());
                Init();
            }
            catch (Exception ex)
            {
				_TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
			}
        }

        /// <summary>
        /// Pause capturing
        /// </summary>
        public void Pause()
        {
            // Runs once until resumed: it stops any recording, which opens the naming dialog, and
            // then detaches the preview. The capture object itself is kept.
            try
            {
                if (!Paused)
                {
                    Paused = true;
                    StopRecord();
                    StopPreview();
                }
            }
            catch (Exception ex)
            {
				_TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
			}
        }
        /// <summary>
        ///  When device is plugged it doesn't start capturing by itself
        /// </summary>
        public void ResumeFromPause()
        {
            // Resumes only after a pause, re-attaching the preview and reapplying the saved
            // settings through ActivateCapture.
            try
            {
                if (Paused)
                {
                    Paused = false;
                    ActivateCapture();
                }
            }
            catch (Exception ex)
            {
				_TraceLogFilter.WriteLine(TraceLevel.Error, ex.Message);
			}
        }

        /// <summary>
        /// Reads every pending graph event with a zero timeout until GetEvent returns a failure
        /// code, which DirectShow does once the queue is empty. Each event's parameters are freed
        /// as required by IMediaEventEx. Video size changes resize the preview at once. Device-lost
        /// and error-abort are only noted and handled once after the loop, with device loss taking
        /// precedence.
        /// </summary>
        public void OnGraphNotify()
        {
            if (capture == null)
            {
                return;
            }
            DsEvCode code;
            int p1, p2, hr = 0;
            bool ErrorAbortNotification = false;
            bool DeviceLostNotification = false;

            do
            {
                IMediaEventEx eventEx = this.capture.GraphBuilder as IMediaEventEx;
                if (eventEx == null)
                {
                    return;
                }
                hr = eventEx.GetEvent(out code, out p1, out p2, 0);

                if (hr >= 0)
                {
                    hr = eventEx.FreeEventParams(code, p1, p2);

                    switch (code)
                    {
                        case DsEvCode.VideoSizeChanged:
                            OnResize();
                            break;
                        case DsEvCode.ErrorAbort:
                            ErrorAbortNotification = true;
                            break;
                        case DsEvCode.DeviceLost:
                            DeviceLostNotification = true;
                            break;
                    }
                }
            } while (hr >= 0);

            if (DeviceLostNotification)
            {
                DoDeviceLost();
            }
            else if (ErrorAbortNotification)
            {
                DoCaptureError();
            }
            
        }

        /// <summary>
        /// Forwards a resize to the capture's preview window handler; nothing happens without a
        /// capture.
        /// </summary>
        public void OnResize()
        {
            if (capture != null) capture.onPreviewWindowResize(this, EventArgs.Empty);
        }

        #endregion /Internal Members

        #region Dispose
        /// <summary>
        /// Unsubscribes from the mediator first so no events arrive during teardown. Each dialog,
        /// the capture and the device manager are unhooked and disposed inside their own try, with
        /// failures ignored, so one failing resource does not stop the rest. The library editor
        /// reference is dropped without being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            EventMediatorFacade.Unsubscribe(this);

            if (_dialogNameFileToRecord != null)
            {
                try
                {
                    _dialogNameFileToRecord.TextBoxContentChanged -= new NavTextboxContentChangedEventHandler(_dialogNameFileToRecord_TextBoxContentChanged);
                    _dialogNameFileToRecord.Dispose();
                }
                catch
                {
                }
                _dialogNameFileToRecord = null;
            }

            if (_dialogChooseVideoSource != null)
            {
                try
                {
                    _dialogChooseVideoSource.Dispose();
                }
                catch
                {
                }
                _dialogChooseVideoSource = null;
            }

            if (_dialogSetupArea != null)
            {
                try
                {
                    _dialogSetupArea.InputVideoTypeItemSelected -= this._dialogSetupArea_InputVideoTypeItemSelected;
                    _dialogSetupArea.AudioEnabled -= this._dialogSetupArea_AudioEnabled;
                    _dialogSetupArea.InputAudioTypeItemSelected -= this._dialogSetupArea_InputAudioTypeItemSelected;
                    _dialogSetupArea.Dispose();
                }
                catch
                {
                }
                _dialogSetupArea = null;
            }

            if (capture != null)
            { 
                try
                {
                    capture.CaptureProgress -= new ReadProgressStream.ProgressChangedEventHandler(capture_CaptureProgress);
                    capture.CaptureComplete -= new EventHandler(capture_CaptureComplete);
                    capture.PreviewWindow = null;
                    capture.Dispose();
                    capture = null;
                }
                catch
                {
                }
            }

            if (_MVS != null)
            {
                try
                {
                    _MVS.DeviceAddedEvent -= new DeviceAdded(_MVS_DeviceAddedEvent);
                    _MVS.DeviceRemovedEvent -= new DeviceRemoved(_MVS_DeviceRemovedEvent);
                    _MVS.Dispose();
                    _MVS = null;
                }
                catch
                {
                }
            }

            if (_VideoLibrary != null)
            {
                _VideoLibrary = null;
            }

            base.Dispose(disposing);
        }

        #endregion               

        #region Delegate Definitions

        /// <summary>
        /// Parameterless delegate type, not referenced by the shown methods.
        /// </summary>
        private delegate void DelStartStopButtonClick();

        /// <summary>
        /// Delegate type for work handed to SingletonApplicationContext.Invoke.
        /// </summary>
        private delegate void DelegateToDo();

        /// <summary>
        /// Concrete delegate type for the lambdas passed to Invoke, since a lambda needs a delegate
        /// type before it can be passed as a Delegate.
        /// </summary>
        private delegate void SomeDelegate();

        /// <summary>
        /// Parameterless delegate type, not referenced by the shown methods.
        /// </summary>
        private delegate void DelegateRecord();
        /// <summary>
        /// Matches File.Move's signature so the move can run through BeginInvoke with
        /// AddToTheVideoLibrary as its callback.
        /// </summary>
        private delegate void DelegateCopyFile(string source, string destination);

        #endregion
    }
}
