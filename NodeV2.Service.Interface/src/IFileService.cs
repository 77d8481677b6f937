/*
 * Contract for platform file access: paths for the database, temporary firmware files, images and
 * the app folder, plus reading files as bytes.
 */
namespace NodeV2.Service.Interface
{
    public interface IFileService
    {
        string GetDatabaseFilePath(string databaseFilename);

        string GetTempFirmwareFilePath(string firmwareFilename);

        string GetImageStorageFilePath();

        byte[] GetImageBytes(string filePath);

        byte[] ReadAllBytes(string filePath);

        string GetImageFilePath(string imagePath);
        string GetAppFolder();
    }
}
