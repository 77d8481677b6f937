using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Services.Mock;

namespace NodeV2.Tests.Services
{
    /// <summary>
    /// The app's files, kept in a fresh temp folder.
    /// </summary>
    public class TempFileService : IFileService
    {
        public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nodev2_" + Guid.NewGuid().ToString("N"))).FullName;

        public string GetDatabaseFilePath(string databaseFilename) => Path.Combine(Root, databaseFilename);
        public string GetTempFirmwareFilePath(string firmwareFilename) => Path.Combine(Root, firmwareFilename);
        public string GetImageStorageFilePath() => Root;
        public byte[] GetImageBytes(string filePath) => File.ReadAllBytes(filePath);
        public byte[] ReadAllBytes(string filePath) => File.ReadAllBytes(filePath);
        public string GetImageFilePath(string imagePath) => imagePath;
        public string GetAppFolder() => Root;
    }

    /// <summary>
    /// Any interface, answered by one function of the method called and its arguments.
    /// </summary>
    public class Fake<T> : DispatchProxy
    {
        private Func<MethodInfo, object[], object> _answer;

        public static T Of(Func<MethodInfo, object[], object> answer)
        {
            var fake = Create<T, Fake<T>>();
            ((Fake<T>)(object)fake)._answer = answer;
            return fake;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) => _answer(targetMethod, args);
    }

    public static class MockController
    {
        public static readonly Guid Id = Guid.Parse("00000000-0000-0000-0000-000000000001");

        /// <summary>
        /// A state manager linked to the first controller of the mock adapter, after a read of everything.
        /// </summary>
        public static async Task<DeviceStateManager> ConnectAsync(IDataService data)
        {
            var manager = new DeviceStateManager(data, new TraceLog());
            manager.Connection = await new MockCommunicationAdapter().ConnectToDeviceAsync(new PeripheralDevice { DeviceId = Id }, TimeSpan.FromSeconds(5));
            await manager.ReadAllAsync();
            return manager;
        }

        /// <summary>
        /// Waits up to two seconds for work the code starts without awaiting it.
        /// </summary>
        public static async Task Until(Func<Task<bool>> condition)
        {
            for (var i = 0; i < 100 && !await condition(); i++)
            {
                await Task.Delay(20);
            }
        }
    }
}
