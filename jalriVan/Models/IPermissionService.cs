/*
 * Declares synchronous checks, one per permission kind (location, phone, contacts, calendars,
 * camera, photo library read and write), each returning a bool.
 */
namespace jalriVan.Models
{
    /// <summary>
    /// Android 許可チェックサービス
    /// </summary>
    // PCL 向け
    public interface IPermissionService
    {
        bool AllowedLocationPermission();
        bool AllowedPhonePermission();
        bool AllowedReadContactPermission();
        bool AllowedReadCalendarsPermission();
        bool AllowedCameraPermission();
        bool AllowedReadPhotoLibraryPermission();
        bool AllowedWritePhotoLibraryPermission();
    }
}
