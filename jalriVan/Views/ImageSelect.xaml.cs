/*
 * A Xamarin.Forms page that gathers images from the camera or the photo library, chooses a
 * registration mode, and uploads the images to a selected sender, with a device location when one
 * can be read. Shared state lives in ShareVariableBank (SelectedImages, KeepingSender,
 * IsSenderAutoSet, screen size), and in the static SenderKeep and RegistUnitOrder, so these values
 * outlive any single page instance. Each image handler locks the buttons, passes every image
 * through ImageSet, which shrinks it, builds a thumbnail and appends it to SelectedImages, then
 * refreshes the count and unlocks. ClickedUploadButton checks the sender and images, reads a
 * location, sends through DataUpload and parses the colon-separated reply. It may then open the
 * sender's web page, and it ends with SelectedImageReset.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalriVan.Models;
using jalriVan.Data;
using jalriVan.Controller;

using Plugin.Permissions;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions.Abstractions;

using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Acr.UserDialogs;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace jalriVan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageSelect : ContentPage
	{
        // 一括登録・個別登録選択リスト
        private static readonly string[] Choices = new string[] { "画像単位で登録", "まとめて登録" };

        /// <summary>
        /// Holds the Android GPS-settings alert. It is never cleared, so OnAppearing shows that
        /// alert at most once for each page instance and returns early after that.
        /// </summary>
        private Task<bool> GPSRequestTask;

        /// <summary>
        /// Static, so the value is shared by every instance; the constructor sets it to true.
        /// </summary>
        public static bool IsTabMoved { get; set; }

        public const string DEFAULT_DESCRIPTION = "タップして説明を入力";

        // ほかの画面で送信先が指定されていたらここに格納する
        private static Sender SenderKeep { get; set; }

        // 登録オーダー（Defaultは画像単位で登録）
        private static string RegistUnitOrder { get; set; }

        // GPSオン時の挙動を定義する用の変数
        private bool IsLocationUse;
        /// <summary>
        /// Filled by GetGeolocationAsync and handed to DataUpload. It stays null when no location
        /// could be read.
        /// </summary>
        Xamarin.Essentials.Location location;
        private readonly CustomToolBar toolbar;

		/// <summary>
		/// Because RegistUnitOrder is static, creating a page resets the mode to per-image ("r1")
		/// for all instances. The page also registers itself as App.Select.
		/// </summary>
		public ImageSelect()
		{
			InitializeComponent();

            toolbar = new CustomToolBar(Color.Azure, Title, "送信", CustomToolBar.ORDER_DATA_UPLOAD);
            // Inserting at index 0 places the custom toolbar before the grid's other children.
            maingrid.Children.Insert(0, toolbar);

            IsTabMoved = true;
            RegistUnitOrder = "r1";     // Defaultは画像単位で登録
            App.Select = this;
            IsLocationUse = true;
        }

        /// <summary>
        /// Refreshes placeholder, count, sender and mode on every appearance, then checks GPS. On
        /// iOS it asks for when-in-use location permission. On Android it offers to open the
        /// location settings.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // 送信画像を選択するためのViewの初期化
            SelectedImagesView.Instance.SetPlaceHolder();

            // 登録件数を表示する部分を更新
            ImagesCountUpdate();

            // 送信先が登録されていたらそれをSenderViewのところに表示する。
            SenderNameSet();

            // RegistUnitのEntryへの代入
            RegistUnitSet();

            // OSの設定でGPSをオンしていない場合は警告
            if (!DependencyService.Get<IGPSManagerService>().CheckGPSEnable())
            {
                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    var result = await CrossPermissions.Current.RequestPermissionAsync<LocationWhenInUsePermission>();
                    if (result == PermissionStatus.Granted)
                    {
                        IsLocationUse = true;
                    }
                }
                else if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    if (GPSRequestTask != null)
                    {
                        return;
                    }
                    string message = "GPS機能/GPS機能の高精度化が有効化されていません。\nどちらも有効化してください";
                    // DisplayAlert gives true for the accept button ("GPS設定起動"), so the settings
                    // screen opens only when that button is chosen.
                    GPSRequestTask = DisplayAlert("", message, "GPS設定起動", "GPSを使用しない");
                    if (await GPSRequestTask)
                    {
                        Device.BeginInvokeOnMainThread(
                            () => DependencyService.Get<IOpenSettings>().StartLocationSourceSettings()
                            );
                    }
                }
            }
            else
            {
                IsLocationUse = true;
            }
        }
        /// <summary>
        /// Returning true always consumes the back press. On Android the press is passed to
        /// IBackDoublePressService; on other platforms nothing else happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                DependencyService.Get<IBackDoublePressService>().BackButtonTapped();
            }
            return true;
        }

        // 回転問題対応
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // ShareVariableBank keeps the largest width and height seen so far. Example: with
            // 400x800 stored, an allocation of 380x780 returns here. A rotation to 800x400 raises
            // the stored width to 800 and recomputes the fonts.
            if (width < ShareVariableBank.ScreenWidth && height < ShareVariableBank.ScreenHeight)
            {
                return;
            }
            if (width > ShareVariableBank.ScreenWidth)
            {
                ShareVariableBank.ScreenWidth = width;
            }
            if (height > ShareVariableBank.ScreenHeight)
            {
                ShareVariableBank.ScreenHeight = height;
            }

            int ButtonsCount = buttonGrid.Children.Count;
            int MessageLength = 7;
            // The font size comes from the current width, the number of children in buttonGrid,
            // and 7 passed as the message length. Both call buttons get the same size.
            double buttonFontSize = AppUtils.ButtonFontChuner(width, ButtonsCount, MessageLength);

            shoot.FontSize = buttonFontSize;
            calllibrary.FontSize = buttonFontSize;
        }

        /// <summary>
        /// Precedence: a sender kept in ShareVariableBank wins, then the index saved in the
        /// SenderPath file, else the sender is cleared.
        /// </summary>
        public void SenderNameSet()
        {
            // SenderManage画面に移動してからこっち画面に戻ってくるときにSenderが選択してなかったら前回のが残る
            if (ShareVariableBank.KeepingSender != null)
            {
                SenderKeep = ShareVariableBank.KeepingSender;
                senderView.SetText(SenderKeep.SenderName);
            }
            else if (File.Exists(ShareVariableBank.SenderPath))
            {
                // The file holds the sender's index in the list as text. A non-numeric value makes
                // int.Parse throw, and the looked-up sender is dereferenced without a null check.
                string savedIndex = File.ReadAllText(ShareVariableBank.SenderPath);
                SenderKeep = App.Manage.GetItemSource(int.Parse(savedIndex));
                senderView.SetText(SenderKeep.SenderName);
            }
            else
            {
                SenderKeep = null;
                senderView.SetText(""); // defaultのspanの値に変更
            }
            
        }

        // 登録順番をセット
        public void RegistUnitSet()
        {
            // 送信先が連番になっていたらRegistできないようにして、一括登録モードにする
            if (ShareVariableBank.IsSenderAutoSet)
            {
                // Auto-set senders force bulk mode ("r0") and disable the mode button.
                // CallButtonsSetEnable leaves this button alone while auto-set is on, and only
                // ClickedUploadButton re-enables it when auto mode ends.
                RegistUnitOrder = "r0";
                RegistUnitButton.IsEnabled = false;
            }

            // 画像単位の登録にするか否か
            if (RegistUnitOrder.Equals("r0"))
            {
                RegistUnit.Text = Choices[1];
            }
            else if (RegistUnitOrder.Equals("r1"))
            {
                RegistUnit.Text = Choices[0];
            }
        }
        

        /// <summary>
        /// The buttons stay locked from the start until the capture path finishes. The early exits
        /// for no camera and no permission unlock them again.
        /// </summary>
        async void OnShootButtonClicked(object sender, EventArgs e)
        {
            CallButtonsSetEnable(false);   // 動いている間は呼出ボタンを押せないようにロック
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("確認", "有効なカメラ機能がありません。", "OK");
                CallButtonsSetEnable(true);
                return;
            }

            // 事前のカメラ権限チェック
            if(await PermissionUtils.CheckPermissions(Permission.Camera) != PermissionStatus.Granted)
            {
                await DisplayAlert("警告", "カメラ及びライブラリへのアクセスを許可してください", "OK");
                CallButtonsSetEnable(true);
                return;
            }

            try
            {
                /* 撮影した原稿はシステム標準の機能でカメラロールに保存してくれるので、カメラロールに保存をいちいち呼び出す必要はない */
                MediaFile mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "sample",
                    Name = "test.jpg",
                    RotateImage = true,
                    SaveToAlbum = true,
                    AllowCropping = false
                });
                // A null result (for example, a cancelled capture) unlocks the buttons without
                // changing the list.
                if (mediaFile == null)
                {
                    CallButtonsSetEnable(true);
                    return;
                }

                // 回転対応
                if (mediaFile != null)
                {
                    string ImagePath = mediaFile.AlbumPath;
                    // The rotation service returns the path to use from here on, which may differ
                    // from the album path.
                    ImagePath = DependencyService.Get<IExifRotateService>().ExifRotation(ImagePath);

                    await ImageSet(ImagePath);          // 画像の縦サイズをもとに画像をリサイズして、サムネイルの用意もする。
                }
            }
            catch (MediaPermissionException)
            {
                await DisplayAlert("警告", "カメラ及びライブラリへのアクセスを許可してください", "OK");
            }
            ImagesCountUpdate();
            CallButtonsSetEnable(true);
        }

        /// <summary>
        /// On Android both Storage and MediaLibrary must be granted. If either is refused, the
        /// buttons unlock and nothing is shown.
        /// </summary>
        async void OnCallLibraryButtonClicked(object sender, EventArgs e)
        {
            CallButtonsSetEnable(false);

            // ライブラリ呼び出し権限へのアクセス可否チェック
            if (Device.RuntimePlatform == Device.Android)
            {
                var StorageStatus = await PermissionUtils.CheckPermissions(Permission.Storage);
                var MediaLibraryStatus = await PermissionUtils.CheckPermissions(Permission.MediaLibrary);
                if (StorageStatus != PermissionStatus.Granted || MediaLibraryStatus != PermissionStatus.Granted)
                {
                    CallButtonsSetEnable(true);
                    return;
                }
            }

            var UriList = await DependencyService.Get<IPhotoPickerService>().GetImagePathAsync();

            // A null list means nothing was picked. Null entries inside the list are skipped, and
            // each URI is used through its LocalPath.
            if (UriList == null)
            {
                CallButtonsSetEnable(true);
                return;
            }

            // Each image is added in the order picked, and the buttons stay locked until all are.
            foreach (var path in UriList)
            {
                if (path != null)
                {
                    string ImagePath = path.LocalPath;
                    await ImageSet(ImagePath);          // 画像の縦サイズをもとに画像をリサイズして、サムネイルの用意もする。
                    ImagesCountUpdate();
                }
            }

            CallButtonsSetEnable(true);
        }

        /// <summary>
        /// Blocks on the size task with .Result, then picks the shrink threshold. Example:
        /// 3000x2000 exceeds 2400 and passes 2400. A 2400x2400 image does not exceed it (the test
        /// is strictly greater), so it passes 0. The thumbnail argument is 200 in both cases.
        /// </summary>
        private async Task ImageSet(string ImagePath)
        {
            Size ImageSize = DependencyService.Get<IGetImageSizeService>().GetImageSize(ImagePath).Result;
            int Threshold = 2400;

            SelectedImage selectedImage = null;
            if (ImageSize.Width > Threshold || ImageSize.Height > Threshold)
            {
                selectedImage = await AppUtils.ShrinkAndThumbnailAsync(ImagePath, Threshold, 200);    // 2400pxを超えていたら、リサイズする。
            }
            else
            {
                selectedImage = await AppUtils.ShrinkAndThumbnailAsync(ImagePath, 0, 200);
            }
            // Appending to the shared list is what makes the image count toward the count label
            // and the upload.
            ShareVariableBank.SelectedImages.Add(selectedImage);
        }

        private async void OnRegistUnitButtonClicked(Object sender, EventArgs e)
        {
            // A null choice leaves both the label and RegistUnitOrder unchanged. Otherwise the
            // label shows the choice, and the first or second entry of Choices maps to "r1" or
            // "r0".
            var action = await DisplayActionSheet("画像の登録方法を選択", null, null, Choices);

            if (action == null)
            {
                return;
            }
            RegistUnit.Text = action;
            //登録方法の変更
            if (action.Equals(Choices[0]))
            {
                RegistUnitOrder = "r1";
            }
            else if (action.Equals(Choices[1]))
            {
                RegistUnitOrder = "r0";
            }

        }

        /// <summary>
        /// Locks or unlocks every control that could start another operation, including the toolbar
        /// and other pages. When App.Main has three children the Manage page is toggled too;
        /// otherwise only Delete is.
        /// </summary>
        public void CallButtonsSetEnable(Boolean EnableStatus)
        {
            shoot.IsEnabled = EnableStatus;
            calllibrary.IsEnabled = EnableStatus;
            if (!ShareVariableBank.IsSenderAutoSet)
            {
                RegistUnitButton.IsEnabled = EnableStatus;
            }
            toolbar.ToolBtnSetEnable(EnableStatus);
            

            if (App.Main.Children.Count == 3)
            {
                App.Delete.IsEnabled = EnableStatus;
                App.Manage.IsEnabled = EnableStatus;
            }
            else
            {
                App.Delete.IsEnabled = EnableStatus;
            }
        }

        private void ImagesCountUpdate()
        {
            int count = ShareVariableBank.SelectedImages.Count;
            // Shows the current number of entries in ShareVariableBank.SelectedImages.
            RegistItemsCount.Text = "送信対象 " + count.ToString() + "件";        // 画像があります。
        }

        /// <summary>
        /// On Android it asks for location permission again and returns false if refused. It then
        /// makes one request with Lowest accuracy and a 3-second timeout. Every exception is
        /// swallowed, so the result is true only when a location came back.
        /// </summary>
        private async Task<Boolean> GetGeolocationAsync()
        {
            // Android の場合は念のため権限の確認をもう一回
            if (Device.RuntimePlatform == Device.Android)
            {
                var status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();    // 位置情報の使用が許可されているかどうかのチェック
                if (status != PermissionStatus.Granted)
                {
                    return false;
                }
            }
            
            bool result = false;
            // Clearing first means a location from an earlier call cannot make this call report
            // success.
            location = null;
            try
            {
                location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Lowest, new TimeSpan(0, 0, 3)));
                if (location == null)
                {
                    // ココは通らないと思う。何らかの不具合
                    await DisplayAlert("確認", "位置情報の取得に失敗しました。", "OK");
                }
            }
            // FeatureNotSupported : デバイスが Geolocation をサポートしていない場合
            catch (FeatureNotSupportedException) { }
            // FeatureNotEnabled : Android で GPS が未設定
            catch (FeatureNotEnabledException) { }
            // PermissionException : 位置情報の使用が許可されていない場合
            catch (PermissionException) { }
            catch (Exception) { }
            finally
            {
                // location is cleared above, so only a location from this request counts.
                if(location != null)
                {
                    result = true;
                }
            }
            return result;
        }

        // 送信ボタン処理
        public async Task ClickedUploadButton()
        {
            // Order: lock, require a sender and at least one image, read a location, confirm,
            // send, then act on the reply. Each early exit unlocks the buttons again.
            CallButtonsSetEnable(false);
            if (SenderKeep == null)
            {
                await DisplayAlert("確認", "送信先情報が選択されていません。", "OK");
                CallButtonsSetEnable(true);
                return;
            }

            if(ShareVariableBank.SelectedImages.Count == 0)
            {
                await DisplayAlert("確認", "送信画像が選択されていません。", "OK");
                CallButtonsSetEnable(true);
                return;
            }

            // アップロード前に、位置情報が取れているかチェック
            if (!IsLocationUse)
            {
                IsLocationUse = DependencyService.Get<IGPSManagerService>().CheckGPSEnable();
            }
            bool DoUpload;
            // The location is read on every upload whatever IsLocationUse says. The confirmation
            // text changes only when both flags are true.
            bool GetGeoSuccess = await GetGeolocationAsync();
            if (IsLocationUse & GetGeoSuccess)
            {
                DoUpload = await DisplayAlert("確認", "送信処理を実行します。\nよろしいですか？", "はい", "いいえ");
            }
            else
            {
                DoUpload = await DisplayAlert("確認", "位置情報が取得できていませんが、送信しますか？", "はい", "いいえ");
            }
            if (!DoUpload)
            {
                CallButtonsSetEnable(true);
                return;
            }

            List<SelectedImage> selectedImages = new List<SelectedImage>();

            // Null or empty comments become "" on the shared items themselves. The new list holds
            // the same objects, so the change shows in SelectedImages too.
            foreach (SelectedImage imagedata in ShareVariableBank.SelectedImages)
            {
                // 説明がnullだと送信できないため空文字にする
                if (imagedata.Comment == null || imagedata.Comment.Length == 0)
                {
                    imagedata.Comment = "";
                }
                selectedImages.Add(imagedata);
            }

            DataUpload data = new DataUpload(SenderKeep, selectedImages, RegistUnitOrder, location);

            Dictionary<string, string> Response;
            // The loading dialog is disposed, and so closes, once Uploader has returned.
            using(UserDialogs.Instance.Loading("データ送信中..."))
            {
                Response = await data.Uploader();
            }

            CallButtonsSetEnable(true);

            // A missing key leaves its variable null.
            Response.TryGetValue("statusCode", out string resultcode);
            Response.TryGetValue("message", out string message);
            Response.TryGetValue("Url", out string url);

            // Success needs status "200" and more than four colon-separated parts in the message.
            // Example: "a:b:c:d" has four and is a failure; "a:b:c:d:12" passes. On failure the
            // URL and message are shown and the selected images are discarded.
            if (!"200".Equals(resultcode) || message.Split(':').Length <= 4)
            {
                await DisplayAlert("失敗", "接続先URL:" + url + "\nメッセージ:" + message, "OK");
                SelectedImageReset();
                return;
            }

            if (Response != null)
            {
                // The sender is copied before auto mode may clear SenderKeep, so the URL building
                // below still has it.
                Sender ConnectSender = SenderKeep;
                // 送信先が連番送信だった場合（ワンストップ保存部分 ).
                if (ShareVariableBank.IsSenderAutoSet)
                {
                    // "はい" keeps auto mode and the same sender, clears the images and ends. "いいえ"
                    // ends auto mode, clears the sender, re-enables the mode button and puts the
                    // Manage page back at the first tab position if it is missing.
                    if (await DisplayAlert("完了", "処理が完了しました。\n続けて送信を行いますか？", "はい", "いいえ"))
                    {
                        SelectedImageReset();
                        return;
                    }
                    else
                    {
                        // 連番送信の状態を解除する
                        ShareVariableBank.KeepingSender = null;
                        ShareVariableBank.IsSenderAutoSet = false;
                        senderView.SetText(null);
                        SenderKeep = null;
                        RegistUnitButton.IsEnabled = true;

                        // タブを元に戻す。
                        if (!App.Main.Children.Contains(App.Manage))
                        {
                            App.Main.Children.Insert(0, App.Manage);
                        }
                    }
                }

                string[] result_parts = message.Split(':');

                // 送信完了。送信先画面に遷移するか否か
                if (! await DisplayAlert("送信完了しました", "送信先のWebに接続しますか？", "はい", "いいえ"))
                {
                    SelectedImageReset();
                    return;
                }

                // Parts from index 5 onward are joined back with spaces, so an id that itself
                // contained colons becomes one string. Example: "a:b:c:d:12:34" gives the id "12
                // 34" and sets isSingleID to false; "a:b:c:d:12" gives "12" with isSingleID still
                // true.
                string id = result_parts[4];
                bool isSingleID = true;
                for (int i = 5; i < result_parts.Length; i++)
                {
                    id = id + " " + result_parts[i];
                    isSingleID = false;
                }

                // 送信先画面への接続URLを作成
                string rootPath = AppUtils.GetContainerUrlString(ConnectSender.URL);
                string connectUrl = AppUtils.GetConnectionUrlString(rootPath, ConnectSender.UserID, ConnectSender.Password);
                string forwardUrl = AppUtils.GetForwardUrlString(rootPath, ConnectSender.VolumeName, id, isSingleID);

                if (connectUrl != null)
                {
                    // The web page opens modally. The images are cleared right after the push
                    // returns, in both branches.
                    await Navigation.PushModalAsync(new BrivovoWebPage(connectUrl, forwardUrl, "登録確認"));
                }
                else
                {
                    await DisplayAlert("接続できません", "", "OK");
                }
                SelectedImageReset();

            }
        }

        /* 送信後に画像キャッシュを削除 */
        private void SelectedImageReset()
        {
            // Each image goes through AppUtils.RemoveImage before the list is emptied, so no entry
            // is left unprocessed. The count label is refreshed to show zero.
            foreach (SelectedImage sp in ShareVariableBank.SelectedImages)
            {
                AppUtils.RemoveImage(sp);
            }
            ShareVariableBank.SelectedImages.Clear();
            ImagesCountUpdate();

        }

    }
}
