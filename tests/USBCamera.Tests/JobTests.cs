/*
 * Tests the USB camera application end to end through Harness, one job per test: previewing,
 * recording and naming, full screen, choosing a source, setting up inputs, keeping settings
 * between runs, losing and regaining a device, graph alarms and the host's pane calls. Each test
 * builds its own Harness in a using block, so it gets a fresh folder, devices file and app
 * settings, and its pane is disposed at the end. Device changes are simulated by rewriting the
 * devices file while WaitFor pumps messages. The last two tests drive the device-change window and
 * the resource manager directly, without a pane.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DirectX.Capture;
using DShowNET;
using Torrimex.Obdatra.Applications.Entertainment;
using Torrimex.Obdatra.Applications.USBCamera;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Toolkit.SettingsPanel;
using Xunit;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;
using Capture = DirectX.Capture.Capture;

namespace USBCamera.Tests
{
    /// <summary>
    /// One test a job that the application does, through the application as the host joins it.
    /// </summary>
    public class JobTests
    {
        private static int Volume(Capture capture)
        {
            // GraphBuilder is cast to DirectShow's IBasicAudio to read the graph volume. On that
            // scale -10000 is the lowest level and 0 is full volume, and the mute checks compare
            // against these two values.
            int volume;
            ((IBasicAudio)capture.GraphBuilder).get_Volume(out volume);
            return volume;
        }

        private static NavListBox List(NavAppDialogSetupArea setup, string title)
        {
            // Only the direct children of the first Panel that Find reaches inside the setup
            // dialog are searched. Returns null when no list has the title.
            foreach (Control control in Harness.Find<Panel>(setup).Controls)
            {
                NavListBox list = control as NavListBox;
                if (list != null && list.Title == title)
                {
                    return list;
                }
            }
            return null;
        }

        [Fact]
        public void StartPreviewsTheFirstCameraWithTheMenuReady()
        {
            using (Harness h = new Harness().Start())
            {
                // With the default devices, start should preview the first camera in the pane's
                // preview panel, hide the no-source label and register all three dialogs under
                // their keys.
                Assert.Same(h.Pane.pnlPreviewPane, h.Capture.PreviewWindow);
                Assert.False(h.Pane.lblNoVideoSources.Visible);
                Assert.Equal("Stop", h.Button("btnStopStart").Text);
                foreach (string name in new string[] { "btnStopStart", "btnRecordStopRecord", "btnFullScreen", "btnSetupInputs", "btnSelectSource" })
                {
                    Assert.Equal(ButtonState.Active, h.Button(name).State);
                }
                Assert.NotNull(h.Dialog<NavNameInputDialog>("NameFileToRecord"));
                Assert.NotNull(h.Dialog<NavScrollingGridDialog>("ChooseVideoSource"));
                Assert.NotNull(h.Dialog<NavAppDialogSetupArea>("InputSetupArea"));
                // After start, the settings stored under key "1" should hold the first camera and
                // the .wmv type.
                CaptureSettings saved = new CaptureSettings();
                Assert.True(CaptureSettingsManager.LoadSettings("1", saved));
                Assert.Equal(Harness.Camera1, saved.VideoDevice);
                Assert.Equal(".wmv", saved.FileType);
            }
        }

        [Fact]
        public void WithoutACameraOnlySelectSourceIsActive()
        {
            // An empty devices string means no camera exists from the first moment.
            using (Harness h = new Harness("").Start())
            {
                Assert.True(h.Pane.lblNoVideoSources.Visible);
                Assert.Equal("No Video Sources", h.Pane.lblNoVideoSources.Text);
                Assert.Equal(ButtonState.Inactive, h.Button("btnStopStart").State);
                Assert.Equal(ButtonState.Inactive, h.Button("btnRecordStopRecord").State);
                Assert.Equal(ButtonState.Inactive, h.Button("btnFullScreen").State);
                Assert.Equal(ButtonState.Inactive, h.Button("btnSetupInputs").State);
                Assert.Equal(ButtonState.Active, h.Button("btnSelectSource").State);
            }
        }

        [Fact]
        public void StopAndStartPreview()
        {
            using (Harness h = new Harness().Start())
            {
                // One button toggles the preview. The first click clears the preview window and
                // disables full screen. The second click restores both, using the same preview
                // panel.
                h.Click("btnStopStart");
                Assert.Null(h.Capture.PreviewWindow);
                Assert.Equal("Start", h.Button("btnStopStart").Text);
                Assert.Equal(ButtonState.Inactive, h.Button("btnFullScreen").State);

                h.Click("btnStopStart");
                Assert.Same(h.Pane.pnlPreviewPane, h.Capture.PreviewWindow);
                Assert.Equal("Stop", h.Button("btnStopStart").Text);
                Assert.Equal(ButtonState.Active, h.Button("btnFullScreen").State);
            }
        }

        [Fact]
        public void RecordWritesTheFileAndStopAsksForAName()
        {
            using (Harness h = new Harness().Start())
            {
                // Recording should create the temporary file in the Video share at once. The info
                // panel should read 00:00:01 after about a second, and source selection should be
                // disabled while recording.
                h.Click("btnRecordStopRecord");
                Assert.True(h.Controller.IsRecording);
                Assert.True(File.Exists(h.VideoFile("VideoCaptureTEMP.wmv")));
                Harness.WaitFor(() => h.Pane.pnlInfo.Text == "00:00:01");
                Assert.Equal(ButtonState.Inactive, h.Button("btnSelectSource").State);

                h.Click("btnRecordStopRecord");
                Assert.False(h.Controller.IsRecording);
                // Stopping should leave data in the file and open the naming dialog with a default
                // name of fourteen digits.
                Assert.True(new FileInfo(h.VideoFile("VideoCaptureTEMP.wmv")).Length > 0);
                NavNameInputDialog naming = h.Dialog<NavNameInputDialog>("NameFileToRecord");
                Assert.True(naming.Visible);
                Assert.Matches(new Regex("^[0-9]{14}$"), naming.TextBoxValue);
            }
        }

        [Fact]
        public void NamingMovesTheRecordingIntoTheLibrary()
        {
            using (Harness h = new Harness().Start())
            {
                h.Click("btnRecordStopRecord");
                h.Click("btnRecordStopRecord");
                NavNameInputDialog naming = h.Dialog<NavNameInputDialog>("NameFileToRecord");
                // Entering Holiday and pressing OK should move the temporary file into the library
                // folder as Holiday.wmv and add it to the library. The library count is awaited
                // because the move can finish after the click returns.
                naming.TextBoxValue = "Holiday";
                h.ClickDialog(naming, "btnOK");

                // Joined with a literal "\" in the same way as VideoFile.
                string moved = Path.Combine(h.Folder, "Library") + "\\Holiday.wmv";
                Harness.WaitFor(() => EditLibraryController.Library.Count == 1);
                Assert.True(File.Exists(moved));
                Assert.False(File.Exists(h.VideoFile("VideoCaptureTEMP.wmv")));
                Assert.Equal(moved, EditLibraryController.Library[0].Value);
                Assert.False(naming.Visible);
            }
        }

        [Fact]
        public void LowDiskWhileRecordingRaisesTheAlarmAndStops()
        {
            using (Harness h = new Harness().Start())
            {
                h.Click("btnRecordStopRecord");
                // Raising the threshold to long.MaxValue while recording should trip the low-disk
                // check, stop the recording and raise System.FileWritingError.
                Harness.SetAppSetting("LowDiskSpace", long.MaxValue.ToString());
                Harness.WaitFor(() => !h.Controller.IsRecording);
                Assert.True(h.HasAlarm("System.FileWritingError"));
            }
        }

        [Fact]
        public void FullScreenAndBack()
        {
            using (Harness h = new Harness().Start())
            {
                h.Click("btnFullScreen");
                // In DirectShow's boolean convention -1 means true, so the graph should be in
                // full-screen mode. The message drain should be the pane, so that messages from
                // the full-screen window reach the pane.
                IVideoWindow window = (IVideoWindow)h.Capture.GraphBuilder;
                int mode;
                IntPtr drain;
                window.get_FullScreenMode(out mode);
                window.get_MessageDrain(out drain);
                Assert.Equal(-1, mode);
                Assert.Equal(h.Pane.Handle, drain);
                Assert.True(h.Pane.IsFullScreen());

                // The host calls this after leaving full screen, and the pane should then report
                // that it is no longer full screen.
                h.Pane.ReturnFromFullScreen();
                Assert.False(h.Pane.IsFullScreen());
            }
        }

        [Fact]
        public void ChooseTheVideoSource()
        {
            using (Harness h = new Harness().Start())
            {
                h.Click("btnSelectSource");
                NavScrollingGridDialog choose = h.Dialog<NavScrollingGridDialog>("ChooseVideoSource");
                Assert.True(choose.Visible);
                ListView grid = Harness.Find<ListView>(choose);
                // Rows are coded Video0 and Video1 in devices-file order, with the display name in
                // the second column. The current camera starts selected.
                Assert.Equal(new string[] { "Video0", "Video1" }, new string[] { grid.Items[0].Text, grid.Items[1].Text });
                Assert.Equal("Camera Two", grid.Items[1].SubItems[1].Text);
                Assert.Equal(new string[] { Harness.Camera1 }, choose.GridSelectedRowCodes());

                // Choosing the second camera and pressing Select should switch the controller's
                // device and keep the preview in the same panel. The restart below checks that the
                // choice is kept.
                choose.SetRowSelected(Harness.Camera2, true, false);
                h.ClickDialog(choose, "btnSelect");
                Assert.False(choose.Visible);
                Assert.Equal(Harness.Camera2, h.Controller._MVS.GetCurrentVideoDeviceName());
                Assert.Same(h.Pane.pnlPreviewPane, h.Capture.PreviewWindow);
                h.Stop();

                h.Start();
                Assert.Equal(Harness.Camera2, h.Controller._MVS.GetCurrentVideoDeviceName());
                h.Click("btnSelectSource");
                choose = h.Dialog<NavScrollingGridDialog>("ChooseVideoSource");
                // The current device is changed directly on the controller before Cancel. Cancel
                // should put back Camera2, the device that was current when the dialog opened.
                h.Controller._MVS.SetCurrentVideo(Harness.Camera1);
                h.ClickDialog(choose, "btnCancel");
                Assert.Equal(Harness.Camera2, h.Controller._MVS.GetCurrentVideoDeviceName());
            }
        }

        [Fact]
        public void SetupInputs()
        {
            using (Harness h = new Harness().Start())
            {
                h.Click("btnSetupInputs");
                NavAppDialogSetupArea setup = h.Dialog<NavAppDialogSetupArea>("InputSetupArea");
                Assert.True(setup.Visible);
                // The first NavCheckBox in the dialog is the audio check. Clearing its inner
                // CheckBox should mute the graph to -10000 and set Mute in the settings.
                NavCheckBox audio = Harness.Find<NavCheckBox>(setup);
                Assert.True(audio.Checked);
                Harness.Find<CheckBox>(audio).Checked = false;
                Assert.Equal(-10000, Volume(h.Capture));
                Assert.True(h.Settings.Mute);

                NavListBox fileType = List(setup, "Captured File Type");
                NavListBox videoInput = List(setup, "Video Input");
                Assert.Equal("Wmv", fileType.Content);
                // Index 0 of the file-type list is expected to be .avi, applied to both the
                // settings and the capture's file extension.
                Harness.Find<ListBox>(fileType).SelectedIndex = 0;
                Assert.Equal(".avi", h.Settings.FileType);
                Assert.Equal(".avi", h.Capture.FileExt);

                Assert.True(videoInput.Visible);
                // The input list comes from the camera's Composite,S-Video entry in the devices
                // file, so its second entry is S-Video. Selecting it should enable source 1 and
                // disable source 0.
                Assert.Equal("S-Video", videoInput.ListKeyValues[1, 1]);
                Harness.Find<ListBox>(videoInput).SelectedIndex = 1;
                Assert.True(h.Capture.VideoSources[1].Enabled);
                Assert.False(h.Capture.VideoSources[0].Enabled);

                h.ClickDialog(setup, "btnReturn");
                Assert.False(setup.Visible);
                // After the dialog closes, a new recording should use the .avi extension chosen
                // above.
                h.Click("btnRecordStopRecord");
                Assert.True(File.Exists(h.VideoFile("VideoCaptureTEMP.avi")));
            }
        }

        [Fact]
        public void SettingsAreKeptBetweenRuns()
        {
            using (Harness h = new Harness().Start())
            {
                h.Click("btnSetupInputs");
                NavAppDialogSetupArea setup = h.Dialog<NavAppDialogSetupArea>("InputSetupArea");
                // Mute and the .avi type are changed, and the application is restarted in the same
                // folder. The new controller should reload both, keep the default camera and
                // microphone, and apply mute to both the graph and the checkbox.
                Harness.Find<CheckBox>(Harness.Find<NavCheckBox>(setup)).Checked = false;
                Harness.Find<ListBox>(List(setup, "Captured File Type")).SelectedIndex = 0;
                h.Stop();

                h.Start();
                Assert.True(h.Settings.Mute);
                Assert.Equal(".avi", h.Settings.FileType);
                Assert.Equal(Harness.Camera1, h.Settings.VideoDevice);
                Assert.Equal(Harness.Microphone, h.Settings.AudioDevice);
                Assert.Equal(-10000, Volume(h.Capture));
                setup = h.Dialog<NavAppDialogSetupArea>("InputSetupArea");
                Assert.False(Harness.Find<NavCheckBox>(setup).Checked);
            }
        }

        [Fact]
        public void UnplugAndPlugTheCamera()
        {
            using (Harness h = new Harness("video|" + Harness.Camera1 + "|Camera One|Composite\n").Start())
            {
                // Emptying the devices file simulates unplugging the camera. While WaitFor pumps
                // messages, the pane should show the label, drop the capture and leave only source
                // selection active.
                File.WriteAllText(h.DevicesFile, "");
                Harness.WaitFor(() => h.Pane.lblNoVideoSources.Visible);
                Assert.Null(h.Capture);
                Assert.Equal(ButtonState.Inactive, h.Button("btnStopStart").State);
                Assert.Equal(ButtonState.Active, h.Button("btnSelectSource").State);

                // Writing the camera back should rebuild a capture with a preview window. The
                // label is awaited separately because it can hide after the capture appears.
                File.WriteAllText(h.DevicesFile, "video|" + Harness.Camera1 + "|Camera One|Composite\n");
                Harness.WaitFor(() => h.Capture != null && h.Capture.PreviewWindow != null);
                Harness.WaitFor(() => !h.Pane.lblNoVideoSources.Visible);
                Assert.Equal(ButtonState.Active, h.Button("btnStopStart").State);
            }
        }

        [Fact]
        public void GraphNotificationsRaiseAlarms()
        {
            using (Harness h = new Harness().Start())
            {
                // The ln command makes the temporary file a symbolic link to /dev/full, so every
                // write to it fails with no space left. The write error should raise
                // System.FileWritingError and end the recording, and the step needs ln to be
                // available.
                System.Diagnostics.Process.Start("ln", "-s /dev/full \"" + h.VideoFile("VideoCaptureTEMP.wmv") + "\"").WaitForExit();
                h.Click("btnRecordStopRecord");
                Harness.WaitFor(() => h.HasAlarm("System.FileWritingError"));
                Harness.WaitFor(() => !h.Controller.IsRecording);

                // Replacing "video|" plus the first camera's moniker with "#" means the file no
                // longer lists that camera as a video device, which should raise DeviceLost.
                File.WriteAllText(h.DevicesFile, Harness.Devices.Replace("video|" + Harness.Camera1, "#"));
                Harness.WaitFor(() => h.HasAlarm("DeviceLost"));
            }
        }

        [Fact]
        public void PaneCallsFromTheHost()
        {
            using (Harness h = new Harness().Start())
            {
                h.Click("btnRecordStopRecord");
                // Pausing should end the recording and clear the preview. Resuming should restore
                // only the preview.
                h.Pane.PausePlaybackIfPlaying();
                Assert.False(h.Controller.IsRecording);
                Assert.Null(h.Capture.PreviewWindow);

                h.Pane.ResumePlaybackIfPaused();
                Assert.Same(h.Pane.pnlPreviewPane, h.Capture.PreviewWindow);

                // Mute applies at once, and deactivating the pane should bring the volume back to
                // full.
                h.Pane.SetMute(true);
                Assert.Equal(-10000, Volume(h.Capture));
                h.Pane.DeactivatePane();
                Assert.Equal(0, Volume(h.Capture));

                // After the resize, the no-source label should span the pane less 8 pixels, which
                // is the two 4-pixel side borders that the pane base adds.
                h.Shell.ClientSize = new System.Drawing.Size(640, 480);
                Application.DoEvents();
                Assert.Equal(h.Pane.ClientSize.Width - 8, h.Pane.lblNoVideoSources.Width);
            }
        }

        [Fact]
        public void TestValuesFormListsTheSettings()
        {
            using (Harness h = new Harness().Start())
            {
                h.Pane.ShowTestValuesInputform();
                // The form is taken as the last open form, so no other form may open in between.
                // It lists each [Setting] property with its ToString value.
                PropertiesForm form = (PropertiesForm)Application.OpenForms[Application.OpenForms.Count - 1];
                ListView values = Harness.Find<ListView>(form);
                ListViewItem video = values.FindItemWithText("IsVideoSourcesAvailable");
                Assert.Equal("True", video.SubItems[1].Text);
                // False, because the default devices file has no audio compressor. The form is
                // closed here because it is not inside Shell, so Stop does not dispose it.
                Assert.Equal("False", values.FindItemWithText("IsAudioCompressorsAvailable").SubItems[1].Text);
                form.Close();
            }
        }

        /// <summary>Lets a test send the form a window message.</summary>
        private class DeviceChangedWindow : USBDeviceChangedForm
        {
            public void Send(int msg, int wParam, IntPtr lParam)
            {
                // Reading Handle creates the window if needed. WndProc is then called directly, so
                // the message is handled synchronously, with no real device event.
                Message message = Message.Create(Handle, msg, new IntPtr(wParam), lParam);
                WndProc(ref message);
            }
        }

        [Fact]
        public void DeviceChangeWindowRaisesOnlyForDeviceInterfaceChanges()
        {
            using (DeviceChangedWindow window = new DeviceChangedWindow())
            {
                int raised = 0;
                window.OnUSBDeviceChanged += () => raised++;
                WinAPI.BroadcastHeader header = new WinAPI.BroadcastHeader();
                // The header is marshalled into newly allocated unmanaged memory to serve as the
                // lParam of a device-change message. false is passed because the block holds
                // nothing that needs freeing first.
                header.Size = Marshal.SizeOf(header);
                header.Type = WinAPI.DeviceType.BroadcastTypeDeviceInterFace;
                IntPtr lParam = Marshal.AllocHGlobal(header.Size);
                Marshal.StructureToPtr(header, lParam, false);

                // Only wParam 0x0007 with this device-interface header should raise. wParam
                // 0x8000, another message number, and a header whose 32-bit value at byte offset 4
                // is rewritten to 2 all leave the count at 1.
                window.Send(WinAPI.WM_DEVICECHANGE, 0x0007, lParam);
                Assert.Equal(1, raised);
                window.Send(WinAPI.WM_DEVICECHANGE, 0x8000, lParam);
                window.Send(0x0000, 0x0007, lParam);
                Marshal.WriteInt32(lParam, 4, 2);
                window.Send(WinAPI.WM_DEVICECHANGE, 0x0007, lParam);
                Assert.Equal(1, raised);
                // A zero lParam with wParam 0x0007 should raise too, bringing the count to 2.
                window.Send(WinAPI.WM_DEVICECHANGE, 0x0007, IntPtr.Zero);
                Assert.Equal(2, raised);
                Marshal.FreeHGlobal(lParam);
            }
        }

        [Fact]
        public void CaptureResourcesListAndChooseDevices()
        {
            // The harness is not started. It only supplies the devices file and settings that the
            // resource manager reads.
            using (Harness h = new Harness())
            using (CaptureResorcesManager resources = new CaptureResorcesManager())
            {
                // The counts follow Harness.Devices: two cameras, one microphone keyed by its
                // moniker, one video compressor and no audio compressor.
                Assert.Equal(2, resources.VideoDevicesList.Count);
                Assert.Equal("Microphone", resources.AudioDevicesList[Harness.Microphone]);
                Assert.Single(resources.VideoCompressorsList);
                Assert.Empty(resources.AudioCompressorsList);

                // Devices are chosen by index or by moniker. The out-of-range index 5 and an
                // unknown moniker should both fall back to the first device, so Camera2, set just
                // before the unknown moniker, gives way to Camera1.
                resources.SetCurrentVideo(1);
                Assert.Equal("Camera Two", resources.GetCurrentVideo().Name);
                resources.SetCurrentVideo(5);
                Assert.Equal(Harness.Camera1, resources.GetCurrentVideoDeviceName());
                resources.SetCurrentVideo(Harness.Camera2);
                resources.SetCurrentVideo("@device:unknown");
                Assert.Equal(Harness.Camera1, resources.GetCurrentVideoDeviceName());
                resources.SetCurrentAudio("@device:unknown");
                Assert.Equal(Harness.Microphone, resources.GetCurrentAudio().MonikerString);

                // Availability is read at Refresh time, so emptying the file changes nothing until
                // Refresh. After Refresh no camera is available and the current video is null.
                File.WriteAllText(h.DevicesFile, "");
                Assert.True(resources.IsVideoSourcesAvailable);
                resources.Refresh();
                Assert.False(resources.IsVideoSourcesAvailable);
                Assert.Null(resources.GetCurrentVideo());
            }
        }
    }
}
