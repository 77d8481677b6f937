// Stands in for Xamarin.Essentials.Preferences (whose netstandard build throws): string values kept in the file
// "preferences" under the folder named by NODEV2_PREFERENCES_DIR (default <local app data>/NodeV2), one
// escaped key=value pair a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object Sync = new object();

        private static string FilePath => Path.Combine(
            Environment.GetEnvironmentVariable("NODEV2_PREFERENCES_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "NodeV2"),
            "preferences");

        public static string Get(string key, string defaultValue)
        {
            lock (Sync)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (Sync)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // A null value is stored as an empty string, so Get then returns empty rather than
                // the default; Xamarin.Essentials removes the key instead.
                File.WriteAllLines(FilePath, values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            }
        }

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }

            return File.ReadAllLines(FilePath)
                .Select(line => line.Split('='))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => Uri.UnescapeDataString(parts[0]), parts => Uri.UnescapeDataString(parts[1]));
        }
    }
}
