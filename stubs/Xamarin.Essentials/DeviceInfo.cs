// Stands in for Xamarin.Essentials.DeviceInfo and DevicePlatform: the app runs as its Android head, on the
// Android stand-in.
using System;

namespace Xamarin.Essentials
{
    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android in this stub, whereas Xamarin.Essentials reports the platform the app
        /// actually runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
