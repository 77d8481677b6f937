// Stands in for Plugin.FilePicker (the system file chooser): the "user" picks the file that the setting
// NODEV2_PICK_FILE names; when it names none, the pick is cancelled (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new SettingFilePicker();

        class SettingFilePicker : IFilePicker
        {
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                var path = Environment.GetEnvironmentVariable("NODEV2_PICK_FILE");
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileData(Path.GetFullPath(path)));
            }
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }

    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
