/*
 * Checks the USB camera application's rules for loading saved capture settings, naming sources,
 * naming a recording and enabling the record button. Each test builds a Harness in a using block
 * so it is disposed at the end, and any files the test seeds are written before Start, which then
 * runs against them. The Harness supplies the folder, the Camera1, Camera2 and Microphone names,
 * clicks, dialogs and alarm checks.
 */
using System.IO;
using System.Collections.Generic;
using Torrimex.Obdatra.Applications.Entertainment;
using Torrimex.Obdatra.Applications.USBCamera;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Xunit;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace USBCamera.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Writes the given key=value text as the saved settings with id 1; CreateDirectory does
        /// nothing if the Settings folder already exists.
        /// </summary>
        private static void Save(Harness h, string settings)
        {
            Directory.CreateDirectory(Path.Combine(h.Folder, "Settings"));
            File.WriteAllText(Path.Combine(h.Folder, "Settings", "CaptureSettings_1.txt"), settings);
        }

        [Fact]
        public void SettingsWithoutAFileTypeFallBackToTheDefaults()
        {
            using (Harness h = new Harness())
            {
                // An empty FileType rejects the whole saved file: Mute stays false, the type is
                // .wmv and Camera1 is chosen even though Camera2 was saved.
                Save(h, "VideoSource=" + Harness.Camera2 + "\nMute=True\nFileType=\n");
                h.Start();
                Assert.False(h.Settings.Mute);
                Assert.Equal(".wmv", h.Settings.FileType);
                Assert.Equal(Harness.Camera1, h.Controller._MVS.GetCurrentVideoDeviceName());
            }
        }

        [Fact]
        public void SavedCameraGoneAtStartChoosesTheFirstAndSavesIt()
        {
            using (Harness h = new Harness())
            {
                // "@device:gone" matches no harness camera, so Start falls back to Camera1.
                // Reloading into a fresh CaptureSettings shows that Camera1 was written back and
                // the saved .avi type was kept.
                Save(h, "VideoSource=@device:gone\nAudioSource=" + Harness.Microphone + "\nMute=False\nFileType=.avi\n");
                h.Start();
                Assert.Equal(Harness.Camera1, h.Controller._MVS.GetCurrentVideoDeviceName());
                CaptureSettings saved = new CaptureSettings();
                CaptureSettingsManager.LoadSettings("1", saved);
                Assert.Equal(Harness.Camera1, saved.VideoDevice);
                Assert.Equal(".avi", saved.FileType);
            }
        }

        [Fact]
        public void UserGivenNamesAreShownAndOthersSavedOnceTheStoreHasNames()
        {
            using (Harness h = new Harness())
            {
                // The store names only Camera2, as Desk. The grid must show the default name
                // Video0 for Camera1, and Camera1 must then be added to names.txt.
                File.WriteAllText(Path.Combine(h.Folder, "names.txt"), "Video|" + Harness.Camera2 + "|Desk|1\n");
                h.Start();
                h.Click("btnSelectSource");
                System.Windows.Forms.ListView grid = Harness.Find<System.Windows.Forms.ListView>(h.Dialog<NavScrollingGridDialog>("ChooseVideoSource"));
                Assert.Equal("Video0", grid.Items[0].Text);
                Assert.Equal("Desk", grid.Items[1].Text);
                Assert.Contains(Harness.Camera1, File.ReadAllText(Path.Combine(h.Folder, "names.txt")));
            }
        }

        [Fact]
        public void NamingDialogRefusesAnEmptyNameAndAFullLibraryDisk()
        {
            using (Harness h = new Harness().Start())
            {
                // Two clicks on the record button lead to the NameFileToRecord dialog.
                h.Click("btnRecordStopRecord");
                h.Click("btnRecordStopRecord");
                NavNameInputDialog naming = h.Dialog<NavNameInputDialog>("NameFileToRecord");
                // With an empty name, OK is inactive and clicking it leaves the dialog open.
                naming.TextBoxValue = "";
                Assert.Equal(ButtonState.Inactive, naming.DialogMenu.GetButton("MainPanel", "btnOK").State);
                h.ClickDialog(naming, "btnOK");
                Assert.True(naming.Visible);

                naming.TextBoxValue = "Holiday";
                // A LowDiskSpace threshold of long.MaxValue makes any free space too little.
                // Saving then raises System.FileWritingError, keeps the temporary capture and adds
                // nothing to the library.
                Harness.SetAppSetting("LowDiskSpace", long.MaxValue.ToString());
                h.ClickDialog(naming, "btnOK");
                Assert.True(h.HasAlarm("System.FileWritingError"));
                Assert.True(File.Exists(h.VideoFile("VideoCaptureTEMP.wmv")));
                Assert.Empty(EditLibraryController.Library);
            }
        }

        [Fact]
        public void RecordButtonFollowsEachLibraryEvent()
        {
            using (Harness h = new Harness())
            {
                // With no library location, recording starts inactive.
                Harness.SetAppSetting("EntertainmentVideoLibraryLocation", "");
                h.Start();
                MultiButton record = h.Button("btnRecordStopRecord");
                Assert.Equal(ButtonState.Inactive, record.State);

                // A UNC library path on media1 activates record, and a plain "Video" path
                // deactivates it again.
                EventMediatorFacade.Publish(new VideoLibraryChangedEventArgs("\\\\media1\\Video"));
                Assert.Equal(ButtonState.Active, record.State);
                EventMediatorFacade.Publish(new VideoLibraryChangedEventArgs("Video"));
                Assert.Equal(ButtonState.Inactive, record.State);
                // While the library is local, a node list change leaves record inactive.
                EventMediatorFacade.Publish(new AvailableNodesChangedEventArgs(new List<string> { "media1" }, new List<string>()));
                Assert.Equal(ButtonState.Inactive, record.State);
                // Switching the media server to media2 activates record, and media2 in the second
                // node list deactivates it.
                EventMediatorFacade.Publish(new MediaServerChangedEventArgs("media2"));
                Assert.Equal(ButtonState.Active, record.State);
                EventMediatorFacade.Publish(new AvailableNodesChangedEventArgs(new List<string> { "media1" }, new List<string> { "media2" }));
                Assert.Equal(ButtonState.Inactive, record.State);
            }
        }
    }
}
