// Stand-in for Plugin.Permissions on Android: a permission is granted when all its manifest
// permissions are; requests go to the phone through the current activity and are answered in
// its OnRequestPermissionsResult. A permission Android does not ask for is granted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Core.App;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using Manifest = Android.Manifest.Permission;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Calendar,
        Camera,
        Contacts,
        Location,
        Microphone,
        Phone,
        Photos,
        Reminders,
        Sensors,
        Sms,
        Storage,
        Speech,
        LocationAlways,
        LocationWhenInUse,
        MediaLibrary,
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class CameraPermission : BasePermission { public CameraPermission() : base(Permission.Camera) { } }
    public class LocationPermission : BasePermission { public LocationPermission() : base(Permission.Location) { } }
    public class LocationWhenInUsePermission : BasePermission { public LocationWhenInUsePermission() : base(Permission.LocationWhenInUse) { } }
    public class PhotosPermission : BasePermission { public PhotosPermission() : base(Permission.Photos) { } }
    public class StoragePermission : BasePermission { public StoragePermission() : base(Permission.Storage) { } }
    public class MediaLibraryPermission : BasePermission { public MediaLibraryPermission() : base(Permission.MediaLibrary) { } }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        const int RequestCode = 25;

        TaskCompletionSource<bool> request;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(Status(new T().Permission));

        public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            var permission = new T().Permission;
            if (Status(permission) == PermissionStatus.Granted)
            {
                return PermissionStatus.Granted;
            }
            request = new TaskCompletionSource<bool>();
            ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity, ManifestNames(permission), RequestCode);
            await request.Task;
            return Status(permission);
        }

        /// <summary>Opens the app's page of the system settings.</summary>
        public bool OpenAppSettings()
        {
            // The intent carries no package data here; Plugin.Permissions sets the app's package
            // as its URI so the settings open on this app's page.
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS"));
            return true;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == RequestCode)
            {
                // permissions and grantResults are ignored, and RequestPermissionAsync reads the
                // status again afterwards, whereas Plugin.Permissions takes each result from
                // grantResults.
                request?.TrySetResult(true);
            }
        }

        static PermissionStatus Status(Permission permission)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            bool granted = ManifestNames(permission).All(name => activity.CheckSelfPermission(name) == Android.Content.PM.Permission.Granted);
            return granted ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        static string[] ManifestNames(Permission permission)
        {
            switch (permission)
            {
                case Permission.Camera:
                    return new[] { Manifest.Camera };
                case Permission.Location:
                case Permission.LocationWhenInUse:
                case Permission.LocationAlways:
                    return new[] { Manifest.AccessCoarseLocation, Manifest.AccessFineLocation };
                case Permission.Storage:
                    return new[] { Manifest.ReadExternalStorage, Manifest.WriteExternalStorage };
                default:
                    return new string[0];
            }
        }
    }
}
