// Stands in for Plugin.Permissions.CrossPermissions (Plugin.Permissions package). The phone's permission dialog
// belongs to the host, so each permission's status is read from the setting NODEV2_PERMISSION_<NAME>
// (e.g. NODEV2_PERMISSION_LOCATION=Denied); unset means Granted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new HostPermissions();

        private class HostPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(StatusOf(permission));
            }

            /// <summary>The host's answer to the request is the same setting.</summary>
            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                return Task.FromResult(permissions.Distinct().ToDictionary(p => p, StatusOf));
            }

            public bool OpenAppSettings()
            {
                Console.WriteLine("[Permissions] would open the app's settings page");
                return true;
            }

            private static PermissionStatus StatusOf(Permission permission)
            {
                var setting = Environment.GetEnvironmentVariable("NODEV2_PERMISSION_" + permission.ToString().ToUpperInvariant());
                return string.IsNullOrEmpty(setting)
                    ? PermissionStatus.Granted
                    : (PermissionStatus)Enum.Parse(typeof(PermissionStatus), setting, true);
            }
        }
    }
}
