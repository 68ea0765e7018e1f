// Stand-in for the phone's app package and storage: IsolatedStorageSettings kept in a file in the app-data folder
// (saved on Save), TitleContainer reading files of the app package (beside the app), and the device's fixed
// extended properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using WindowsPhone.StandIn;

namespace System.IO.IsolatedStorage
{
    public sealed partial class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings s_settings;
        private static string s_folder;
        private readonly Dictionary<string, object> m_values;

        private IsolatedStorageSettings(Dictionary<string, object> values) { m_values = values; }

        private static string FilePath { get { return Path.Combine(Phone.AppDataFolder, "__ApplicationSettings"); } }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                // Reread from file whenever Phone.AppDataFolder changes, as after a Reset; the
                // platform keeps one instance for the app's life.
                if (s_settings == null || s_folder != Phone.AppDataFolder)
                {
                    var values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        using (var stream = File.OpenRead(FilePath))
                            values = (Dictionary<string, object>)Serializer.ReadObject(stream);
                    s_settings = new IsolatedStorageSettings(values);
                    s_folder = Phone.AppDataFolder;
                }
                return s_settings;
            }
        }

        private static DataContractSerializer Serializer
        {
            get { return new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(string[]) }); }
        }

        public object this[string key]
        {
            get { return m_values[key]; }
            set { m_values[key] = value; }
        }

        public bool Contains(string key) { return m_values.ContainsKey(key); }

        public void Add(string key, object value) { m_values.Add(key, value); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            if (m_values.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            Directory.CreateDirectory(Phone.AppDataFolder);
            using (var stream = File.Create(FilePath))
                Serializer.WriteObject(stream, m_values);
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public static partial class TitleContainer
    {
        /// <summary>Opens a file of the app package: the files copied beside the app.</summary>
        public static Stream OpenStream(string name)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, name));
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static partial class DeviceExtendedProperties
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>
        {
            { "DeviceManufacturer", "StandIn" },
            { "DeviceName", "StandInPhone" },
            { "DeviceUniqueId", Encoding.ASCII.GetBytes("stand-in-device-id00") },
            { "DeviceFirmwareVersion", "1.0.0.0" },
            { "DeviceHardwareVersion", "1.0.0.0" },
            { "DeviceTotalMemory", 512L * 1024 * 1024 },
        };

        public static object GetValue(string propertyName)
        {
            return s_values[propertyName];
        }

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            return s_values.TryGetValue(propertyName, out propertyValue);
        }
    }
}
