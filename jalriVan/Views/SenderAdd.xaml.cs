/*
 * A modal page for adding a send destination, typed in by hand or filled from a scanned QR code.
 * The scan runs on a modally pushed QRScanPage whose text comes back through
 * Data.ShareVariableBank.QRText, which OnAppearing applies via QRCodeReaded and then clears.
 * Saving checks the fields with AppUtils.SenderChecker, stores the Sender in App.Database, adds it
 * to App.Manage and closes the page. Each button handler disables all three buttons while it runs,
 * so a second tap cannot start overlapping navigation or saves.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Web;
using jalriVan.Models;

namespace jalriVan.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SenderAdd : ContentPage
    {
        public SenderAdd()
        {
            InitializeComponent();

            var toolbar = new CustomToolBar(Color.Azure, "送信先情報の追加");
            // Inserting at index 0 puts the toolbar first among maingrid's children, ahead of the
            // XAML-declared content.
            this.maingrid.Children.Insert(0, toolbar);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing also runs on return from QRScanPage; clearing the shared text stops it
            // being applied again on a later appearance, and the return skips focusing the name
            // field.
            if (Data.ShareVariableBank.QRText != null)
            {
                QRCodeReaded(Data.ShareVariableBank.QRText);

                Data.ShareVariableBank.QRText = null;

                return;
            }

            SenderName.Focus();

        }

        protected override bool OnBackButtonPressed()
        {
            // The press is always consumed by returning true; only on Android is it passed to the
            // double-press service.
            if (Xamarin.Forms.Device.RuntimePlatform.Equals(Device.Android))
            {
                Xamarin.Forms.DependencyService.Get<IBackDoublePressService>().BackButtonTapped();
            }
            return true;
        }

        async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            ButtonsSetEnable(false);

            var senderdata = new Sender() { SenderName = SenderName.Text, URL = URL.Text, UserID = UserID.Text, Password = Password.Text, VolumeName = VolumeName.Text };

            List<string> ErrorList = AppUtils.SenderChecker(senderdata);

            if (ErrorList.Count > 0)
            {
                // Messages are joined with a trailing newline each, so errors "A" and "B" give
                // "A\nB\n".
                string ErrorMessage = "";

                ErrorList.ForEach(result =>
                {
                    ErrorMessage = ErrorMessage + result + "\n";
                });

                await DisplayAlert("確認", ErrorMessage, "OK");

                ButtonsSetEnable(true);

            }
            else 
            {

                // The save is waited on, so the record is stored before it is added to App.Manage
                // and the page closes.
                App.Database.SaveSenderAsync(senderdata).Wait();

                App.Manage.AddItemSource(senderdata);

                await this.Navigation.PopModalAsync();

                ButtonsSetEnable(true);
            }
 
        }

        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            ButtonsSetEnable(false);
            await this.Navigation.PopModalAsync();
            ButtonsSetEnable(true);
        }

        async void OnQRReadButtonClicked(object sender, EventArgs e)
        {
            ButtonsSetEnable(false);

            try
            {
                // A non-granted status and both caught exceptions show the same alert, and since
                // none rethrows, the buttons are re-enabled on every path.
                var permisionResults = await PermissionUtils.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Camera);

                if (permisionResults == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await this.Navigation.PushModalAsync(new QRScanPage());
                }
                else 
                { 
                    await DisplayAlert("警告", "カメラ及びライブラリへのアクセスを許可してください", "OK");
                }
            }
            catch (UnauthorizedAccessException) 
            {
                await DisplayAlert("警告", "カメラ及びライブラリへのアクセスを許可してください", "OK");
            }
            catch (Plugin.Media.Abstractions.MediaPermissionException)
            {
                await DisplayAlert("警告", "カメラ及びライブラリへのアクセスを許可してください", "OK");
            }
            ButtonsSetEnable(true);
        }

        public void QRCodeReaded(string QRText)
        {
            // Text containing this marker is handed to AppUtils.SenderAutoSet and the page is
            // closed without filling the fields.
            if (QRText.IndexOf("XXX_XXX") != -1)
            {
                Models.AppUtils.SenderAutoSet(QRText);
                this.Navigation.PopModalAsync();
                return;
            }

            string[] QRTextArr = Models.AppUtils.QRCodeSpliter(QRText);
          
            // An empty array from QRCodeSpliter is treated as unreadable and leaves the fields
            // untouched.
            if (QRTextArr.Length == 0)
            {
                DisplayAlert("エラー", "QRコードの情報が読み取れませんでした", "OK");
                return;
            }
            SenderName.Text = HttpUtility.UrlDecode(QRTextArr[4]);
            URL.Text = QRTextArr[0].Substring(QRTextArr[0].IndexOf("http"));
            UserID.Text = QRTextArr[1];
            Password.Text = QRTextArr[2];
            VolumeName.Text = QRTextArr[3];
        }

        /// <summary>
        /// Takes the enabled state for the QR, save and cancel buttons together.
        /// </summary>
        private void ButtonsSetEnable(bool EnableStatus)
        {
            this.QRReadButton.IsEnabled = EnableStatus;
            this.SaveButton.IsEnabled = EnableStatus;
            this.CancelButton.IsEnabled = EnableStatus;
        }
    }
}
