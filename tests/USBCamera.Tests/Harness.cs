/*
 * Sets up a throwaway world for one test and drives the USB camera application through it the way
 * the host does. The constructor writes a devices file into a new temporary folder, points the
 * process-wide app settings at paths inside that folder and empties the shared alarm and library
 * lists. Start loads the application and shows its pane in a form. Stop takes the form down, and
 * Dispose also deletes the folder. While the application runs, the helpers click menu and dialog
 * buttons, pump the message loop, find controls and read the controller's private capture state by
 * reflection.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DirectX.Capture;
using Torrimex.Obdatra.AlarmManagement;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.Entertainment;
using Torrimex.Obdatra.Applications.USBCamera;
using Torrimex.Obdatra.Common.SettingsPanel;
using Torrimex.Obdatra.Common.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USBCamera.Tests
{
    /// <summary>
    /// Runs the application as the host does, in a temporary folder of its own: the devices file, settings, shares and library.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public const string Camera1 = "@device:pnp:usb#cam1";
        public const string Camera2 = "@device:pnp:usb#cam2";
        public const string Microphone = "@device:cm:usb#mic1";
        /// <summary>
        /// Each line reads kind|moniker|display name|comma-separated inputs. The file lists two
        /// cameras, one microphone, one video compressor with no inputs, and no audio compressor,
        /// and the resource and test-values tests rely on these counts.
        /// </summary>
        public const string Devices =
            "video|" + Camera1 + "|Camera One|Composite,S-Video\n" +
            "video|" + Camera2 + "|Camera Two|Composite,S-Video\n" +
            "audio|" + Microphone + "|Microphone|Microphone,Line In\n" +
            "videocompressor|@device:cm:wmv|WMV Encoder|\n";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "usbcamera-tests-" + Guid.NewGuid().ToString("N"));
        public Form Shell;
        public USBCameraPaneForm Pane;

        /// <summary>
        /// Passing "" writes an empty devices file, so the application starts with no devices. App
        /// settings and both static lists belong to the whole process, which is why the assembly
        /// attribute turns off test parallelisation and each harness resets them here.
        /// </summary>
        public Harness(string devices = Devices)
        {
            // Creating Video also creates Folder itself. Settings and Library are only named in
            // settings.
            Directory.CreateDirectory(Path.Combine(Folder, "Video"));
            File.WriteAllText(DevicesFile, devices);
            SetAppSetting("DevicesFile", DevicesFile);
            SetAppSetting("CaptureSettingsFolder", Path.Combine(Folder, "Settings"));
            SetAppSetting("UserNamedDevicesFile", Path.Combine(Folder, "names.txt"));
            SetAppSetting("NetworkShare.Video", Path.Combine(Folder, "Video"));
            SetAppSetting("EntertainmentVideoLibraryLocation", Path.Combine(Folder, "Library"));
            // The low-disk test later raises this to long.MaxValue and expects the alarm.
            SetAppSetting("LowDiskSpace", "0");
            lock (RaiseAlarmCmd.RaisedAlarms)
            {
                RaiseAlarmCmd.RaisedAlarms.Clear();
            }
            lock (EditLibraryController.Library)
            {
                EditLibraryController.Library.Clear();
            }
        }

        public string DevicesFile
        {
            get { return Path.Combine(Folder, "devices.txt"); }
        }

        /// <summary>Where the code's "\" joins put a file of the local Video share.</summary>
        public string VideoFile(string name)
        {
            // Example: for "a.wmv" this returns Path.Combine(Folder, "Video") followed by a
            // literal "\a.wmv". Where "\" is not a path separator, that is a different name from
            // Path.Combine(Folder, "Video", "a.wmv").
            return Path.Combine(Folder, "Video") + "\\" + name;
        }

        public USBCameraController Controller
        {
            get { return (USBCameraController)Pane.Controller; }
        }

        public Capture Capture
        {
            // The private field is read on every access, so after a restart or a device change it
            // returns the current capture, including null while no camera is listed.
            get { return (Capture)typeof(USBCameraController).GetField("capture", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Controller); }
        }

        public CaptureSettings Settings
        {
            get { return (CaptureSettings)typeof(USBCameraController).GetField("_Settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Controller); }
        }

        /// <summary>The host's part: load the application, get its pane, show it and activate it.</summary>
        public Harness Start()
        {
            // Same order as the host. After Initialise, LoadPane marks this thread as the GUI
            // thread, builds the pane, and has the controller set up the menu before the dialogs.
            USBCameraApplication application = new USBCameraApplication();
            application.Initialise();
            Pane = (USBCameraPaneForm)application.LoadPane(new ChangePaneContentsEventArgs());
            Pane.Dock = DockStyle.Fill;
            Shell = new Form();
            Shell.ClientSize = new System.Drawing.Size(800, 600);
            Shell.Controls.Add(Pane);
            // Showing the form creates the window handles before ActivatePane runs. DoEvents then
            // runs queued messages before the test inspects the pane.
            Shell.Show();
            Pane.ActivatePane();
            Application.DoEvents();
            // Returning this allows new Harness().Start() as the head of a using block.
            return this;
        }

        /// <summary>Closes the running application, as a restart does.</summary>
        public void Stop()
        {
            // Clearing Shell turns a second Stop into a no-op, such as the one Dispose makes after
            // a test calls Stop itself. Disposing the form also disposes the pane inside it.
            if (Shell != null)
            {
                Shell.Dispose();
                Shell = null;
                Application.DoEvents();
            }
        }

        public MultiButton Button(string name)
        {
            return Pane.ApplicationMenu.GetButton("MainPanel", name);
        }

        public void Click(string name)
        {
            Button(name).PerformClick();
            // Pumping after the click lets work queued by the handler run before the test checks
            // the result.
            Application.DoEvents();
        }

        public T Dialog<T>(string key) where T : NavDialog
        {
            // Only the pane's direct children are searched, because RegisterDialog adds dialogs
            // there. It returns null when no Key matches, and the cast throws if T is the wrong
            // type.
            foreach (Control control in Pane.Controls)
            {
                NavDialog dialog = control as NavDialog;
                if (dialog != null && dialog.Key == key)
                {
                    return (T)dialog;
                }
            }
            return null;
        }

        public void ClickDialog(NavDialog dialog, string name)
        {
            dialog.DialogMenu.GetButton("MainPanel", name).PerformClick();
            Application.DoEvents();
        }

        /// <summary>The first control of that type inside the given one.</summary>
        public static T Find<T>(Control parent) where T : Control
        {
            // Depth-first: each child is tested and then searched inside before its next sibling
            // is looked at.
            foreach (Control control in parent.Controls)
            {
                T found = (control as T) ?? Find<T>(control);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public bool HasAlarm(string name)
        {
            lock (RaiseAlarmCmd.RaisedAlarms)
            {
                return RaiseAlarmCmd.RaisedAlarms.Exists(delegate(RaiseAlarmCmd alarm) { return alarm.AlarmName == name; });
            }
        }

        /// <summary>Pumps the GUI until the condition holds; fails after ten seconds.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked first, so one that already holds returns without pumping.
            // Otherwise the loop asserts the limit, pumps messages and sleeps 20 ms between
            // checks.
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>Changes an app setting of the running process (Mono keeps the loaded configuration in its configuration system).</summary>
        public static void SetAppSetting(string key, string value)
        {
            // Edits the configuration that ConfigurationManager has already loaded, so readers in
            // this process see the change and no file is written.
            object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            Configuration configuration = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system, null);
            configuration.AppSettings.Settings.Remove(key);
            configuration.AppSettings.Settings.Add(key, value);
        }

        public void Dispose()
        {
            // The form and its capture are disposed before the folder is deleted. An IOException
            // leaves the folder in place instead of failing the test.
            Stop();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
