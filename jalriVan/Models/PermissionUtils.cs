/*
 * Checks a runtime permission, requests it when not granted, and offers to open the app settings
 * when access stays refused, using Plugin.Permissions. CheckPermissions drives the flow.
 * GetPermissionStatusAsync reads the current state, RequestPermissionAsync asks the user, and
 * TransratePermission supplies the name and reason shown in the alert. Only Camera, Location,
 * Photos, Storage and MediaLibrary map to plugin permission types. Every other value reads as
 * Unknown, and requesting it returns Unknown without a system prompt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace jalriVan.Models
{
    public static class PermissionUtils
    {

        //iOSでは一回はアクセス許可を拒否した場合での再試行にしか対応できていない。
        public static async Task<PermissionStatus> CheckPermissions(Permission permission)
        {
            //許可されているかチェック
            var status = await GetPermissionStatusAsync(permission);

            // Set only when the status is Denied on a platform other than iOS.
            bool alertFlg = false;
            //許可されていない場合
            string[] permissionString = TransratePermission(permission);

            // On iOS, a Denied permission is not requested again. The user is only offered the
            // settings page, and Denied is returned.
            if (status == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    string title = "“" + AppInfo.Name + "”は" + permissionString[0] + "へのアクセスを求めています";
                    string message = permissionString[1];

                    // Only Camera has reason text. For any other permission, the alert uses a
                    // generic title and moves the request sentence into the message.
                    if (permissionString[1].Length == 0)
                    {
                        title = "確認";
                        message = "“" + AppInfo.Name + "”は" + permissionString[0] + "へのアクセスを求めています";
                    }
                    string positiveText = "OK";
                    string negativeText = "許可しない";

                    // Null when there is no current application or main page. In that case no
                    // alert is shown and the status is returned unchanged.
                    var goSetting = Application.Current?.MainPage?.DisplayAlert(title, message, positiveText, negativeText);
                    if (goSetting == null)
                    {
                        return status;
                    }
                    //ユーザの回答を得てからアクセス許可の設定に飛ばす
                    if (await goSetting)
                    {
                        // OK opens the app settings. The method does not wait for the user to
                        // return and still returns the status from before.
                        CrossPermissions.Current.OpenAppSettings();
                    }
                    return status;
                }
                else
                {
                    alertFlg = true;
                }
            }

            // Every status other than Granted reaches the request here, including Unknown.
            if (alertFlg || status != PermissionStatus.Granted)
            {
                var results = await RequestPermissionAsync(permission);
                // RequestPermissionAsync adds the passed key in every case, so the else branch
                // only guards.
                if (results.ContainsKey(permission))
                {
                    status = results[permission];
                }
                else
                {
                    return status;
                }

                // After a refused request, the alert offers the settings page, and the refused
                // status is returned whatever the user answers.
                if (results[permission] != PermissionStatus.Granted)
                {
                    status = results[permission];
                    string title = "“" + AppInfo.Name + "”は" + permissionString[0] + "へのアクセスを求めています";
                    string message = permissionString[1];

                    if (permissionString[1].Length == 0)
                    {
                        title = "確認";
                        message = "“" + AppInfo.Name + "”は" + permissionString[0] + "へのアクセスを求めています";
                    }
                    string positiveText = "OK";
                    string negativeText = "許可しない";

                    Task<bool> goSetting = null;

                    // Without a main page, goSetting stays null and the refused status is returned
                    // without an alert.
                    if (Application.Current?.MainPage != null)
                    {
                        goSetting = Application.Current?.MainPage?.DisplayAlert(title, message, positiveText, negativeText);
                    }
                    if (goSetting == null)
                    {
                        return status;
                    }
                    //ユーザの回答を得てからアクセス許可の設定に飛ばす
                    if (await goSetting)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                    return status;
                }
            }
            // Reached when access was already Granted, or when the request just granted it.
            return status;
        }

        /// <summary>
        /// パーミッションのステータスを取得
        /// </summary>
        /// <param name="permission">パーミッション</param>
        /// <returns>ステータス</returns>
        public static async Task<PermissionStatus> GetPermissionStatusAsync(Permission permission)
        {
            // Starts as Unknown, so unmapped values such as Calendar report Unknown. Traced
            // through CheckPermissions, Calendar is then requested, comes back Unknown, and the
            // alert about the calendar is shown before Unknown is returned.
            var status = PermissionStatus.Unknown;

            switch (permission)
            {
                case Permission.Unknown:
                    break;
                case Permission.Calendar:
                    break;
                case Permission.Camera:
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                    break;
                case Permission.Contacts:
                    break;
                case Permission.Location:
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                    break;
                case Permission.Microphone:
                    break;
                case Permission.Phone:
                    break;
                case Permission.Photos:
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                    break;
                case Permission.Reminders:
                    break;
                case Permission.Sensors:
                    break;
                case Permission.Sms:
                    break;
                case Permission.Storage:
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                    break;
                case Permission.Speech:
                    break;
                case Permission.LocationAlways:
                    break;
                case Permission.LocationWhenInUse:
                    break;
                case Permission.MediaLibrary:
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync<MediaLibraryPermission>();
                    break;
            }

            return status;
        }


        /// <summary>
        /// 指定したパーミッションの権限要求
        /// </summary>
        /// <param name="permission"></param>
        /// <returns>権限要求結果</returns>
        public static async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionAsync(Permission permission)
        {
            // Returns a one-entry dictionary keyed by the permission passed in. Unknown and
            // unmapped values get Unknown without any system prompt.
            var result = new Dictionary<Permission, PermissionStatus>();
            switch (permission)
            {
                case Permission.Unknown:
                    result.Add(permission, (PermissionStatus.Unknown));
                    break;
                case Permission.Camera:
                    result.Add(permission, await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>());
                    break;
                case Permission.Location:
                    result.Add(permission, await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>());
                    break;
                case Permission.Photos:
                    result.Add(permission, await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>());
                    break;
                case Permission.Storage:
                    result.Add(permission, await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>());
                    break;
                case Permission.MediaLibrary:
                    result.Add(permission, await CrossPermissions.Current.RequestPermissionAsync<MediaLibraryPermission>());
                    break;
                default:
                    result.Add(permission, (PermissionStatus.Unknown));
                    break;
            }
            return result;
        }

        //返却する文字が重複しているパーミッションに対処不可。
        //パーミッションのString配列 {見出し, 内容}
        public static string[] TransratePermission(Permission permission)
        {
            // Index 0 is the name used in the alert and index 1 the reason. Both start empty, so a
            // value missing from the switch yields two empty strings.
            string[] permissionString = { "", "" };
            switch (permission)
            {
                case Permission.Unknown:
                    permissionString[0] = "不明";
                    break;
                case Permission.Calendar:
                    permissionString[0] = "カレンダー";
                    break;
                case Permission.Camera:
                    permissionString[0] = "カメラ";
                    // The reason text here becomes the alert message in CheckPermissions.
                    permissionString[1] = "写真の撮影、QRコードの読み取りに使用します";
                    break;
                case Permission.Contacts:
                    permissionString[0] = "連絡先";
                    break;
                case Permission.Location:
                    permissionString[0] = "位置情報サービス";
                    break;
                case Permission.Microphone:
                    permissionString[0] = "マイク";
                    break;
                case Permission.Phone:
                    permissionString[0] = "電話";
                    break;
                case Permission.Photos:
                    permissionString[0] = "写真";
                    break;
                case Permission.Reminders:
                    permissionString[0] = "リマインダー";
                    break;
                case Permission.Sensors:
                    permissionString[0] = "センサー";
                    break;
                case Permission.Sms:
                    permissionString[0] = "SMS";
                    break;
                case Permission.Storage:
                    permissionString[0] = "ストレージ";
                    break;
                case Permission.Speech:
                    permissionString[0] = "スピーチ";
                    break;
                case Permission.LocationAlways:
                    permissionString[0] = "位置情報サービス";
                    break;
                case Permission.LocationWhenInUse:
                    permissionString[0] = "位置情報サービス";
                    break;
                case Permission.MediaLibrary:
                    permissionString[0] = "メディアライブラリ";
                    break;
            }
            return permissionString;
        }
    }
}
