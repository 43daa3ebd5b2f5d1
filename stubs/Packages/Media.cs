// Stand-in for the Xam.Plugin.Media, Plugin.Permissions and Plugin.DeviceOrientation packages. There is no
// camera or gallery: the platform host puts the path of the image file that the next photo gives in NextPhotoPath.
// Permissions are granted, and orientation has nothing to turn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }

    public class Media
    {
        /// <summary>The file the next photo gives; null when the user cancels.</summary>
        public string NextPhotoPath { get; set; }

        /// <summary>
        /// Fixed at true here, while the plugin reports whether the device has a usable camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(TakeNext());

        /// <summary>
        /// The options are ignored here, so there is no resizing and no saving under Directory and
        /// Name as the plugin does.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(TakeNext());

        MediaFile TakeNext()
        {
            var path = NextPhotoPath;
            NextPhotoPath = null;
            return path == null ? null : new MediaFile(path);
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Photos }

    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }

    public class Permissions
    {
        /// <summary>
        /// Always Granted here, with no prompt, while the plugin asks the operating system.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                result[permission] = PermissionStatus.Granted;
            return Task.FromResult(result);
        }
    }
}

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations { Portrait, Landscape }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static DeviceOrientation Current { get; } = new DeviceOrientation();
    }

    public class DeviceOrientation
    {
        public void LockOrientation(DeviceOrientations orientation) { }

        public void UnlockOrientation() { }
    }
}
