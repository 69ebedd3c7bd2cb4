// Stands in for Plugin.Permissions (CrossPermissions): every permission reads as granted; checks and requests are recorded.
namespace Plugin.Permissions.Abstractions
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public enum Permission { Camera, Location, LocationAlways, LocationWhenInUse, Photos, Storage }

    /// <summary>
    /// Only Granted exists here; the plugin's status also has Denied, Restricted, Disabled and
    /// Unknown.
    /// </summary>
    public enum PermissionStatus { Granted }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Plugin.Permissions.Abstractions;
    using StandIns;

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new GrantedPermissions();
    }

    internal class GrantedPermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            Say.Record("Permissions.Check", permission, "-> Granted");
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            Say.Record("Permissions.Request", string.Join(", ", permissions), "-> Granted");
            return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        }

        public bool OpenAppSettings()
        {
            Say.Record("Permissions.OpenAppSettings");
            return true;
        }
    }
}
