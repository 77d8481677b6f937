/*
 * Checks a Plugin.Permissions permission, either as a bool answer or as its full PermissionStatus.
 */
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace NodeV2.ViewModels.Interfaces
{
    public interface IPermissionsManager
    {
        Task<bool> CheckPermissionsAsync(Permission permission);
        Task<PermissionStatus> GetPermissionsAsync(Permission permission);
    }
}
