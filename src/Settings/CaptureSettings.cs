namespace Torrimex.Obdatra.Applications.USBCamera
{
    #region Capture Settings

    /// <summary>
    /// The capture settings of one view: the chosen devices, the captured file type and the mute state.
    /// </summary>
    public class CaptureSettings
    {
        /// <summary>
        /// Moniker of the video capture device.
        /// </summary>
        public string VideoDevice { get; set; }

        /// <summary>
        /// Moniker of the audio capture device.
        /// </summary>
        public string AudioDevice { get; set; }

        /// <summary>
        /// Extension of the captured file, such as ".wmv".
        /// </summary>
        public string FileType { get; set; }

        /// <summary>
        /// Whether the audio is muted.
        /// </summary>
        public bool Mute { get; set; }
    }

    /// <summary>
    /// Settings that can be copied onto a view's capture settings.
    /// </summary>
    public interface ICaptureSettings
    {
        /// <summary>
        /// Copies these settings onto the given ones.
        /// </summary>
        void CopyTo(CaptureSettings settings);
    }

    /// <summary>
    /// The defaults: no device, not muted, the setup dialog's default file type.
    /// </summary>
    public class DefaultCaptureSettings : ICaptureSettings
    {
        /// <summary>
        /// Copies the defaults onto the given settings.
        /// </summary>
        public void CopyTo(CaptureSettings settings)
        {
            // Empty monikers match no device, so CaptureResorcesManager falls back to the first
            // device when these are applied.
            settings.VideoDevice = string.Empty;
            settings.AudioDevice = string.Empty;
            settings.FileType = ".wmv";
            settings.Mute = false;
        }
    }

    /// <summary>
    /// Which capture setting is changed.
    /// </summary>
    public enum CaptureSettingsEnum
    {
        /// <summary>
        /// These member names are written to the settings file and parsed back with Enum.Parse.
        /// Renaming one makes files saved earlier fail to load.
        /// </summary>
        VideoSource,
        AudioSource,
        Mute,
        FileType
    }

    #endregion
}
