/*
 * Saves one settings object of type T as XML in a per-application folder and reads it back. The
 * constructor fixes the folder and file name and creates the folder, and every save and load
 * combines the two into a path. Save and Load swallow errors, returning false or a fresh default
 * T. SaveWithException and LoadWithExceptions report the failure message as text instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;
using PeopleCommon.Utilities;

namespace PeopleCommon.AppData
{
    [SuppressMessage("ReSharper", "RedundantStringFormatCall")]
    public class SettingsManager<T> where T : IAppData, new()
    {
        public string SettingsFile { get; }

        public string AppUserFolder { get; }

        /// <summary>
        /// Becomes true once a load finds the file; nothing here resets it to false.
        /// </summary>
        public bool HasExistingSettings { get; private set; } = false;

        public SettingsManager(string wantedAppFolder = null, string wantedSettingsFile = "settings.xml")
        {
            SettingsFile = wantedSettingsFile;

            // A T is constructed here only to read its AppName when no folder is given.
            AppUserFolder = string.IsNullOrEmpty(wantedAppFolder) ? 
                HelperFunctions.BuildDataPath(new T().AppName) : 
                wantedAppFolder;

            if (!Directory.Exists(AppUserFolder))
            {
                Directory.CreateDirectory(AppUserFolder);
            }
        }

        public bool Save(T settings)
        {
            try
            {
                var file = Path.Combine(AppUserFolder, SettingsFile);
                // FileMode.Create replaces any existing file rather than appending to it.
                using (Stream stream = File.Open(file, FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(stream, settings);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string on success and a message naming the file and the exception on
        /// failure, so callers test the result for emptiness.
        /// </summary>
        public string SaveWithException(T settings)
        {
            var file = Path.Combine(AppUserFolder, SettingsFile);
            try
            {
                using (Stream stream = File.Open(file, FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(stream, settings);
                }
            }
            catch (Exception ex)
            {
                return $"Failed to save to {file}: {Environment.NewLine} {ex.Message}";
            }

            return "";
        }

        public T Load()
        {
            try
            {
                var file = Path.Combine(AppUserFolder, SettingsFile);
                if (File.Exists(file))
                {
                    // Set before reading, so it stays true even when deserialization then fails
                    // and a default T is returned.
                    HasExistingSettings = true;
                    using (Stream stream = File.OpenRead(file))
                    {
                        var xs = new XmlSerializer(typeof(T));
                        return (T) (xs.Deserialize(stream));
                    }
                }
            }
            catch (Exception)
            {
                // Ignored
            }
            return (new T());
        }

        /// <summary>
        /// error is written only on failure; when the file is missing or loads fine it keeps the
        /// caller's value, and a new default T is returned whenever nothing was read.
        /// </summary>
        public T LoadWithExceptions(ref string error)
        {
            var file = Path.Combine(AppUserFolder, SettingsFile);
            try
            {
                if (File.Exists(file))
                {
                    HasExistingSettings = true;
                    using (Stream stream = File.OpenRead(file))
                    {
                        var xs = new XmlSerializer(typeof(T));
                        return (T) (xs.Deserialize(stream));
                    }
                }
            }
            catch (Exception ex)
            {
                error = $"Failed to load {file}. Error: {ex.Message}";
            }
            return (new T());
        }
    }
}
