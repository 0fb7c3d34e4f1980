// Stand-in for Plugin.Media on Android: the phone's camera takes what it sees into the public
// pictures album, where MediaFile.AlbumPath points; nothing seen is a cancelled shot (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.PM;
using AndroidStub;
using Plugin.CurrentActivity;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool RotateImage { get; set; }
        public bool SaveToAlbum { get; set; }
        public bool AllowCropping { get; set; }
    }

    /// <summary>
    /// Unlike Plugin.Media's MediaFile, there is no Path or GetStream here, only AlbumPath.
    /// </summary>
    public sealed class MediaFile
    {
        public MediaFile(string albumPath)
        {
            AlbumPath = albumPath;
        }

        public string AlbumPath { get; }
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(params Permission[] permissions)
            : base(string.Join(", ", permissions) + " permission(s) are required.") { }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        public bool IsCameraAvailable { get; private set; }

        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize()
        {
            IsCameraAvailable = true;
            return Task.FromResult(true);
        }

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (CrossCurrentActivity.Current.Activity.CheckSelfPermission(Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                throw new MediaPermissionException(Permission.Camera);
            }
            // Only Directory and Name are read; the shot always lands in public Pictures, whereas
            // Plugin.Media saves to the album only when SaveToAlbum is set.
            string folder = Path.Combine(World.StorageRoot, "Pictures", options.Directory ?? "");
            string name = Path.GetFileNameWithoutExtension(options.Name);
            string file = Path.Combine(folder, options.Name);
            for (int i = 1; File.Exists(file); i++)
            {
                file = Path.Combine(folder, name + "_" + i + Path.GetExtension(options.Name));
            }
            return await Task.Run(() => World.TakePicture(file)) ? new MediaFile(file) : null;
        }
    }
}
