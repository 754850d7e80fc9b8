/*
 * Loads the USB camera application, docks its pane across an 800x600 window and runs the message
 * loop until that window closes. Initialise runs before LoadPane. The pane is activated only once
 * the window is shown. Escape and F12 at the window level drive full-screen exit and the
 * test-values form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Torrimex.Obdatra.Applications.Common;
using Torrimex.Obdatra.Applications.USBCamera;
using Torrimex.Obdatra.Common.SettingsPanel;
using Torrimex.Toolkit.NetworkTools;

namespace USBCameraHost
{
    /// <summary>
    /// The host's part, as the Obdatra shell does it: loads the USB camera application, shows its pane and runs the message loop.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            // CreateDirectory does nothing when the directory already exists, so repeated starts
            // are harmless.
            Directory.CreateDirectory(NetworkShareMapper.GetLocalDirectory("Video"));

            USBCameraApplication application = new USBCameraApplication();
            application.Initialise();
            PaneBaseControl pane = application.LoadPane(new ChangePaneContentsEventArgs());
            pane.Dock = DockStyle.Fill;

            Form shell = new Form();
            shell.Text = "Obdatra - USB Camera";
            shell.ClientSize = new System.Drawing.Size(800, 600);
            // KeyPreview lets the form's KeyDown see Escape and F12 even while the pane or a child
            // control has focus.
            shell.KeyPreview = true;
            shell.Controls.Add(pane);
            // Activation waits for Shown, by which point the form and the pane have their window
            // handles.
            shell.Shown += delegate { pane.ActivatePane(); };
            shell.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape && pane.IsFullScreen())
                {
                    pane.ReturnFromFullScreen();
                }
                else if (e.KeyCode == Keys.F12)
                {
                    pane.ShowTestValuesInputform();
                }
            };
            Application.Run(shell);
        }
    }
}
