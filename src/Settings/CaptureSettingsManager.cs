/*
 * Keeps each view's capture settings across restarts as lines of the form Name=value, one text
 * file per view id. LoadSettings splits each line at its first '=', turns the name into a
 * CaptureSettingsEnum and passes the text to SetValue. UpdateSetting applies one value through the
 * same SetValue, then rewrites all four lines. Read and write failures are logged through
 * TraceLogFilter rather than thrown.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Torrimex.Obdatra.Logging;

namespace Torrimex.Obdatra.Applications.USBCamera
{
    /// <summary>
    /// Keeps each view's capture settings, one small file per view id in the folder that the app setting
    /// "CaptureSettingsFolder" names, so that they survive a restart.
    /// </summary>
    public static class CaptureSettingsManager
    {
        #region Public

        /// <summary>
        /// Fills the settings from what was saved for the view; false when nothing was saved.
        /// </summary>
        public static bool LoadSettings(string viewId, CaptureSettings settings)
        {
            try
            {
                string fileName = GetSettingsFile(viewId);
                if (!File.Exists(fileName))
                {
                    return false;
                }

                foreach (string line in File.ReadAllLines(fileName))
                {
                    int separator = line.IndexOf('=');
                    // A line with no '=' or with '=' first is skipped; splitting at the first '='
                    // lets a value hold '='. Example: "FileType=.wmv" gives separator 8, name
                    // "FileType" and value ".wmv".
                    if (separator > 0)
                    {
                        // An unknown name makes Enum.Parse throw, so the load returns false, but
                        // values set from earlier lines stay set.
                        SetValue(settings, (CaptureSettingsEnum)Enum.Parse(typeof(CaptureSettingsEnum), line.Substring(0, separator)), line.Substring(separator + 1));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets one value on the settings and saves the view's settings.
        /// </summary>
        public static void UpdateSetting(string viewId, CaptureSettings settings, CaptureSettingsEnum setting, object value)
        {
            // The in-memory settings change even when saving fails; a bool value becomes "True" or
            // "False", which bool.Parse reads back.
            SetValue(settings, setting, Convert.ToString(value));
            try
            {
                string fileName = GetSettingsFile(viewId);
                // Creates the folder on first save and does nothing when it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                // All four settings are written each time, so the file always holds the full set.
                File.WriteAllLines(fileName, new string[]
                {
                    CaptureSettingsEnum.VideoSource + "=" + settings.VideoDevice,
                    CaptureSettingsEnum.AudioSource + "=" + settings.AudioDevice,
                    CaptureSettingsEnum.Mute + "=" + settings.Mute,
                    CaptureSettingsEnum.FileType + "=" + settings.FileType
                });
            }
            catch (Exception ex)
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        #endregion

        #region Private

        private static void SetValue(CaptureSettings settings, CaptureSettingsEnum setting, string value)
        {
            switch (setting)
            {
                case CaptureSettingsEnum.VideoSource:
                    settings.VideoDevice = value;
                    break;
                case CaptureSettingsEnum.AudioSource:
                    settings.AudioDevice = value;
                    break;
                case CaptureSettingsEnum.Mute:
                    // Accepts "True" or "False" in any case; any other text throws.
                    settings.Mute = bool.Parse(value);
                    break;
                case CaptureSettingsEnum.FileType:
                    settings.FileType = value;
                    break;
            }
        }

        private static string GetSettingsFile(string viewId)
        {
            // A relative folder is resolved against the application's base directory.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["CaptureSettingsFolder"]);
            // Example: view id "2" gives CaptureSettings_2.txt.
            return Path.Combine(folder, "CaptureSettings_" + viewId + ".txt");
        }

        #endregion
    }
}
