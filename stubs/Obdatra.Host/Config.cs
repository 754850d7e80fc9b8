// Stand-in for Obdatra's setup and configuration readers, network tools, node status register
// and user-named devices store; values come from the app settings at each call.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace Torrimex.Obdatra.SetupProperties
{
    /// <summary>Global setup properties.</summary>
    public sealed class GlobalProperties
    {
        /// <summary>The one set of properties.</summary>
        public static readonly GlobalProperties Instance = new GlobalProperties();

        /// <summary>The video library location (app setting EntertainmentVideoLibraryLocation), such as \\server\share.</summary>
        public string EntertainmentVideoLibraryLocation
        {
            get { return ConfigurationManager.AppSettings["EntertainmentVideoLibraryLocation"]; }
        }
    }
}

namespace Torrimex.Obdatra.Configuration
{
    /// <summary>App settings of Obdatra.</summary>
    public static class AppSettingsHelper
    {
        /// <summary>Free bytes below which the disk is low (app setting LowDiskSpace, 0 when not set).</summary>
        public static long LowDiskSpace
        {
            get
            {
                string value = ConfigurationManager.AppSettings["LowDiskSpace"];
                return string.IsNullOrEmpty(value) ? 0 : long.Parse(value);
            }
        }
    }
}

namespace Torrimex.Toolkit.NetworkTools
{
    /// <summary>Maps network shares to local folders.</summary>
    public static class NetworkShareMapper
    {
        /// <summary>The local folder of a share (app setting "NetworkShare." + share).</summary>
        public static string GetLocalDirectory(string share)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["NetworkShare." + share]);
        }
    }

    /// <summary>Free space of a drive.</summary>
    public class DriveSpaceInfo
    {
        /// <summary>Makes the info.</summary>
        public DriveSpaceInfo(long available)
        {
            Available = available;
        }

        /// <summary>Free bytes.</summary>
        public long Available { get; private set; }
    }

    /// <summary>Finds the drive of a path.</summary>
    public static class DriveInfoHelper
    {
        /// <summary>The free space of the drive (mount) that holds the path.</summary>
        public static DriveSpaceInfo GetInfo(string path)
        {
            char separator = Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separator) + separator;
            DriveInfo found = null;
            string foundRoot = string.Empty;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName.TrimEnd(separator) + separator;
                if (fullPath.StartsWith(root) && root.Length > foundRoot.Length)
                {
                    found = drive;
                    foundRoot = root;
                }
            }
            return new DriveSpaceInfo(found.AvailableFreeSpace);
        }
    }
}

namespace Torrimex.Obdatra.ServerStatusTracking
{
    /// <summary>The nodes known to be up.</summary>
    public sealed class NodeStatusRegister
    {
        /// <summary>The one register.</summary>
        public static readonly NodeStatusRegister Instance = new NodeStatusRegister();

        private readonly List<string> _AvailableNodes = new List<string>();

        /// <summary>The nodes up: none here.</summary>
        public List<string> AvailableNodes
        {
            get { return _AvailableNodes; }
        }
    }
}

namespace Torrimex.Obdatra.Applications.SettingsPanel
{
    /// <summary>Device categories.</summary>
    public enum DeviceCategoryType
    {
        Video
    }

    /// <summary>A user-named device.</summary>
    public class DeviceSaveInfo
    {
        /// <summary>The device's key.</summary>
        public string Key { get; set; }

        /// <summary>The name the user gave.</summary>
        public string DeviceName { get; set; }

        /// <summary>The device's index.</summary>
        public int Index { get; set; }
    }

    /// <summary>User-given device names, kept in the file of app setting UserNamedDevicesFile (lines category|key|name|index).</summary>
    public static class UserNamedDevicesHandler
    {
        /// <summary>How many devices of that category are named.</summary>
        public static int GetDevicesByCategoryCount(DeviceCategoryType category)
        {
            int count = 0;
            foreach (string[] line in ReadLines())
            {
                if (line[0] == category.ToString())
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>The named device of that key, or null.</summary>
        public static DeviceSaveInfo GetDevice(DeviceCategoryType category, string key)
        {
            foreach (string[] line in ReadLines())
            {
                if (line[0] == category.ToString() && line[1] == key)
                {
                    DeviceSaveInfo device = new DeviceSaveInfo();
                    device.Key = line[1];
                    device.DeviceName = line[2];
                    device.Index = int.Parse(line[3]);
                    return device;
                }
            }
            return null;
        }

        /// <summary>Names the device of that key and saves the file.</summary>
        public static void UpdateDevice(DeviceCategoryType category, string key, string name, int index)
        {
            List<string> lines = new List<string>();
            foreach (string[] line in ReadLines())
            {
                if (line[0] != category.ToString() || line[1] != key)
                {
                    lines.Add(string.Join("|", line));
                }
            }
            lines.Add(string.Join("|", new string[] { category.ToString(), key, name, index.ToString() }));
            File.WriteAllLines(FilePath(), lines.ToArray());
        }

        private static string FilePath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["UserNamedDevicesFile"]);
        }

        private static List<string[]> ReadLines()
        {
            List<string[]> lines = new List<string[]>();
            if (File.Exists(FilePath()))
            {
                foreach (string line in File.ReadAllLines(FilePath()))
                {
                    string[] parts = line.Split('|');
                    if (parts.Length == 4)
                    {
                        lines.Add(parts);
                    }
                }
            }
            return lines;
        }
    }
}
