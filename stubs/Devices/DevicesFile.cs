// Stand-in for the Windows device enumeration: reads the devices file that lists what is plugged in now.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;

namespace DirectX.Capture
{
    /// <summary>One line of the devices file: kind|moniker|name|inputs.</summary>
    internal class DeviceEntry
    {
        public string Kind;
        public string Moniker;
        public string Name;
        public string[] Inputs;
    }

    /// <summary>Reads the devices file named by the app setting DevicesFile, fresh each time.</summary>
    internal static class DevicesFile
    {
        #region Read

        /// <summary>The devices listed now; empty when the file is missing. Throws IOException when it cannot be read.</summary>
        public static List<DeviceEntry> Read()
        {
            List<DeviceEntry> devices = new List<DeviceEntry>();
            string setting = ConfigurationManager.AppSettings["DevicesFile"];
            if (string.IsNullOrEmpty(setting))
            {
                return devices;
            }
            foreach (string line in ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, setting)))
            {
                string text = line.Trim();
                string[] fields = text.Split('|');
                if (text.Length == 0 || text.StartsWith("#") || fields.Length < 3)
                {
                    continue;
                }
                DeviceEntry device = new DeviceEntry();
                device.Kind = fields[0].Trim();
                device.Moniker = fields[1].Trim();
                device.Name = fields[2].Trim();
                device.Inputs = (fields.Length > 3 && fields[3].Trim().Length > 0) ? fields[3].Split(',') : new string[0];
                for (int i = 0; i < device.Inputs.Length; i++)
                {
                    device.Inputs[i] = device.Inputs[i].Trim();
                }
                devices.Add(device);
            }
            return devices;
        }

        /// <summary>The device with that moniker, or null when it is not listed.</summary>
        public static DeviceEntry Find(List<DeviceEntry> devices, string moniker)
        {
            foreach (DeviceEntry device in devices)
            {
                if (device.Moniker == moniker)
                {
                    return device;
                }
            }
            return null;
        }

        // A few tries, as someone may be writing the file right now.
        private static string[] ReadLines(string path)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return File.ReadAllLines(path);
                }
                catch (FileNotFoundException)
                {
                    return new string[0];
                }
                catch (DirectoryNotFoundException)
                {
                    return new string[0];
                }
                catch (IOException)
                {
                    if (attempt == 5)
                    {
                        throw;
                    }
                    Thread.Sleep(50);
                }
            }
        }

        #endregion
    }
}
