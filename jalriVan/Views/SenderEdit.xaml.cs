/*
 * Lets the user edit or delete one stored sender entry, picked by its index in App.Manage. The
 * constructor loads that entry once, and OnAppearing fills the fields either from it or from a QR
 * scan result that QRScanPage leaves in ShareVariableBank.QRText. Saving copies the fields into a
 * new Sender that keeps the original Id, validates it with AppUtils.SenderChecker, stores it and
 * publishes it through ShareVariableBank.EditSender. Deleting removes the entry from the database,
 * from App.Manage and from the file at ShareVariableBank.SenderPath. Each button handler disables
 * all four buttons while it runs.
 */
using jalriVan.Data;
using jalriVan.Models;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SenderEdit : ContentPage
    {
        /// <summary>
        /// Position of the entry in App.Manage, used again by the delete handler to remove it from
        /// that list.
        /// </summary>
        int EditingIndex;
        /// <summary>
        /// Entry as loaded at construction; its Id is reused on save and the entry is passed to the
        /// database on delete.
        /// </summary>
        Sender EditingSender;

        public SenderEdit(int Index)
        {
            InitializeComponent();

            EditingIndex = Index;
            EditingSender = App.Manage.GetItemSource(EditingIndex);
            //Headerの生成
            CustomToolBar toolBar = new CustomToolBar(Color.Azure, "送信先情報の編集");
            // Inserting at index 0 places the toolbar before the grid's other children.
            maingrid.Children.Insert(0, toolBar);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs again when the modal scan page closes, so a pending scan result is
            // applied and then cleared. Clearing it keeps the next appearance from applying it
            // again. On that pass the fields are not refilled from EditingSender.
            if (ShareVariableBank.QRText != null)
            {
                QRCodeReaded(ShareVariableBank.QRText);
                ShareVariableBank.QRText = null;
            }
            else
            {
                SenderName.Text = EditingSender.SenderName;
                URL.Text = EditingSender.URL;
                UserID.Text = EditingSender.UserID;
                Password.Text = EditingSender.Password;
                VolumeName.Text = EditingSender.VolumeName;
                SenderName.Focus();
            }
        }

        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            ButtonsSetEnable(false);

            // The new object takes its Id from the entry being edited and every other value from
            // the form.
            Sender editedsender = new Sender {
                Id = EditingSender.Id,
                SenderName = SenderName.Text,
                URL = URL.Text,
                UserID = UserID.Text,
                Password = Password.Text,
                VolumeName = VolumeName.Text
            };

            List<string> senderCheckResult = AppUtils.SenderChecker(editedsender);
            if (senderCheckResult.Count > 0)
            {
                // Each message is followed by a newline, so the messages "A" and "B" give
                // "A\nB\n".
                string ErrorMessage = "";
                senderCheckResult.ForEach(result => {
                    ErrorMessage = ErrorMessage + result + "\n";
                });
                await DisplayAlert("確認", ErrorMessage, "OK");
                // Buttons come back only after the alert is dismissed, so the user can correct the
                // fields and save again.
                ButtonsSetEnable(true);
            }
            else
            {
                App.Database.SaveSenderAsync(editedsender);
                ShareVariableBank.EditSender = editedsender;
                await DisplayAlert("確認", "送信先情報を変更しました。", "OK");
                await Navigation.PopModalAsync();
                ButtonsSetEnable(true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true on every platform stops the back press from closing the page. Only
            // Android passes the press on to the service.
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                DependencyService.Get<IBackDoublePressService>().BackButtonTapped();
            }
            return true;
        }

        private async void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            ButtonsSetEnable(false);

            bool answer = await DisplayAlert("確認", "「" + SenderName.Text + "」を削除します。\nよろしいですか？", "はい", "いいえ");
            if (answer)
            {
                // Removal runs in this order: the database, then the in-memory list at
                // EditingIndex, then the kept sender and its file.
                App.Database.DeleteSenderAsync(EditingSender).Wait();
                App.Manage.DeleteItemSource(EditingIndex);
                ShareVariableBank.KeepingSender = null;
                File.Delete(ShareVariableBank.SenderPath);
                await DisplayAlert("確認", "送信先情報を削除しました。", "OK");
                await Navigation.PopModalAsync();
            }
            ButtonsSetEnable(true);
        }

        private async void OnQRReadButtonClicked(object sender, EventArgs e)
        {
            ButtonsSetEnable(false);

            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.CameraPermission>();
                // If permission is not granted, nothing opens and the buttons are simply
                // re-enabled.
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await Navigation.PushModalAsync(new QRScanPage());
                }
            }catch(System.UnauthorizedAccessException)
            {
                await DisplayAlert("警告", "カメラ及びライブラリへのアクセスを許可してください", "OK");
            }catch (Plugin.Media.Abstractions.MediaPermissionException)
            {
                await DisplayAlert("警告", "カメラ及びライブラリへのアクセスを許可してください", "OK");
            }

            ButtonsSetEnable(true);
        }

        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            ButtonsSetEnable(false);
            await Navigation.PopModalAsync();
            ButtonsSetEnable(true);
        }

        public void QRCodeReaded(string QRText)
        {
            // When the text contains this marker, it goes whole to SenderAutoSet and the page
            // closes without filling any field.
            if(QRText.IndexOf("XXX_XXX") != -1)
            {
                AppUtils.SenderAutoSet(QRText);
                Navigation.PopModalAsync();
            }
            else
            {
                string[] SplitedQRText = AppUtils.QRCodeSpliter(QRText);
                // An empty array means the text could not be split. Any other result is read at
                // indexes 0 to 4.
                if (SplitedQRText.Length == 0)
                {
                    DisplayAlert("エラー", "QRコードの情報が読み取れませんでした", "OK");
                }
                else
                {
                    // The split order is URL, user ID, password, volume, name.
                    SenderName.Text = System.Web.HttpUtility.UrlDecode(SplitedQRText[4]);
                    // Drops everything before "http".
                    URL.Text = SplitedQRText[0].Substring(SplitedQRText[0].IndexOf("http"));
                    UserID.Text = SplitedQRText[1];
                    Password.Text = SplitedQRText[2];
                    VolumeName.Text = SplitedQRText[3];
                }
            }
        }

        private void ButtonsSetEnable(bool EnableStatus)
        {
            // Toggling all four buttons together keeps a second action from starting while one is
            // in progress.
            QRReadButton.IsEnabled = EnableStatus;
            SaveButton.IsEnabled = EnableStatus;
            CancelButton.IsEnabled = EnableStatus;
            DeleteButton.IsEnabled = EnableStatus;
        }
    }   
}
