/*
 * Static helpers for the upload flow: they read sender settings from QR text, check them, build
 * the device URLs for logon and page display, shrink chosen images into temporary JPEG files, and
 * delete those files again. QR text reaches SenderAutoSet through LaunchByURL on the main thread.
 * SenderAutoSet fills a Sender, stores it in ShareVariableBank and then closes modal pages.
 * SenderChecker runs CheckURL, CheckAlphabets and CheckVolumeName and returns messages instead of
 * throwing. GetImagePathLocalArea, ShrinkAndThumbnailAsync and RemoveAllImage all share the static
 * EditedImageIndex and the Edited_N.jpg naming in local application data.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http.Headers;
using Plugin.ImageEdit;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using jalriVan.Data;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace jalriVan.Models
{
    public class AppUtils
    {
        /// <summary>
        /// Counter behind the Edited_N.jpg names. It is static, so every caller in the process
        /// shares it, and RemoveAllImage resets it to 0 after deleting the files.
        /// </summary>
        private static int EditedImageIndex = 0;

        public static double ButtonFontChuner(double ScreenWidth, int ButtonCount, int StringMaxCount)
        {
            // Takes the width left after 30 units per button, splits it per button and then per
            // character. For example, width 360 with 3 buttons and 4 characters gives (360-90)/3/4
            // = 22.5. Math.Abs makes a negative result positive when the buttons need more than
            // the width. A zero count divides by zero, which gives infinity (capped to 28 below)
            // or NaN.
            double buttonFontSize = Math.Abs((ScreenWidth - (ButtonCount * 30)) / ButtonCount / StringMaxCount);

            // Caps the size at 28, so a few buttons on a wide screen do not get oversized text.
            if(buttonFontSize > 28)
            {
                buttonFontSize = 28;
            }

            return buttonFontSize;
        }

        /*
         * 受け取ったURLから機器自体のURL(連絡先)を取り出して返す
         */
        public static string GetContainerUrlString(string urlString)
        {
            // Same pattern as CheckURL and not anchored, so an http or https URL anywhere in the
            // text counts as a match.
            Regex url = new Regex("http(s)?://([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?");

            if (url.Match(urlString).Success)
            {
                //_CM.html等が示す部分を取り出して返す
                return urlString.Substring(0, urlString.LastIndexOf("/"));
            }
            else
            {
                // Null means no URL was found. GetConnectionUrlString and GetForwardUrlString also
                // return null when given a null container.
                return null;
            }

        }

        /*
         * 連絡先とユーザ名とパスワードからログオン用限定版URLを生成
         */
        public static string GetConnectionUrlString(string containerUrl, string username, string password)
        {
            // Any null argument yields null. Otherwise the values are appended as given, without
            // URL-encoding.
            if (containerUrl == null || username == null || password == null)
            {
                return null;
            }
            else
            {
                //ここでは機器自体のログオン用機能限定URLを生成。
                return containerUrl + "/Logon.do?username=" + username + "&password=" + password;
            }
        }

        /*
         * 連絡先とボリューム名と管理番号から添付画像アップロードアプリで表示する部分のURLを生成
         */        
        public static string GetForwardUrlString(string containerUrl, string volumeName, string itemIDs)
        {
            // Defaults isSingleID to false, so non-empty itemIDs go to the search page.
            return GetForwardUrlString(containerUrl, volumeName, itemIDs, false);
        }

        /*
         * 連絡先とボリューム名と管理番号から添付画像アップロードアプリで表示する部分のURLを生成
         * 管理番号が現場の場合、この処理を通る。ボリューム名と現場番号から複数の還元データ一覧に到達する。
         */
        public static string GetForwardUrlString(string containerUrl, string volumeName, string itemIDs, bool isSingleID)
        {
            // Picks one of three pages. Null or empty itemIDs gives the category list, isSingleID
            // gives the detail page for that ID, and anything else passes the IDs as a search
            // term. A null container or volume yields null before any of these.
            if (containerUrl == null || volumeName == null)
            {
                return null;
            }
            else if (itemIDs == null || "".Equals(itemIDs))
            {
                return containerUrl + "/DispCate.do?volumeName=" + volumeName;
            }
            else if (isSingleID)
            {
                return containerUrl + "/DispDetail.do?volumeName=" + volumeName + "&itemID=" + itemIDs;
            }
            else
            {
                return containerUrl + "/DispSearch.do?volumeName=" + volumeName + "&saitemID=ITEM_ID_OR_FULL&svitemID=" + itemIDs;
            }
        }

        /*
         * QRコードの読み込み結果をYYY_YYYで区切って配列にする
         * (An empty array when the text has not the five parts with the URL first.)
         */
        public static string[] QRCodeSpliter(string QRText)
        {
            // Text without the separator is not split and falls through to the empty array.
            if (QRText.IndexOf("YYY_YYY") != -1)
            {
                string[] separator = { "YYY_YYY" };

                // StringSplitOptions.None keeps empty fields, so each field keeps its position
                // even when blank.
                string[] parts = QRText.Split(separator, StringSplitOptions.None);
                // Needs at least five fields and "http" somewhere in the first one. Fields beyond
                // five are returned as well.
                if (parts.Length >= 5 && parts[0].IndexOf("http") != -1)
                {
                    return parts;
                }
            }

            // Returns an empty array, not null, so callers test Length.
            return new string[0];
        }




        /*
         * ストリームからバイト配列へ
         */
        public static byte[] GetByteArrayFromStream(Stream sm)
        {
            // Copies from the stream's current position to its end. The using disposes only the
            // MemoryStream and leaves sm open for the caller.
            using (var memoryStream = new MemoryStream())
            {
                sm.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }


        /// <summary>
        /// QRコードの内容から送信先をメインスレッドで自動設定します
        /// </summary>
        /// <param name="QRText">読み取ったQRコードの文字列です</param>
        public static void LaunchByURL(string QRText)
        {
            // Queues SenderAutoSet on the UI thread because it changes navigation and page
            // children. LaunchByURL returns before that work runs.
            Device.BeginInvokeOnMainThread(() => {

                AppUtils.SenderAutoSet(QRText);
            
            });
        }

        /**
         * 送信先をエンコード
         */
        public static Sender SenderEncode(Sender NotYetEncodeSender)
        {
            int splitPoint = NotYetEncodeSender.URL.LastIndexOf('/') + 1;
            string encodedURL = NotYetEncodeSender.URL.Substring(0, splitPoint) + WebUtility.UrlEncode(NotYetEncodeSender.URL.Substring(splitPoint));

            // The passed Sender is changed in place and the same instance is returned, so encoding
            // it twice encodes its values twice.
            NotYetEncodeSender.URL = encodedURL;
            NotYetEncodeSender.UserID = WebUtility.UrlEncode(NotYetEncodeSender.UserID);
            NotYetEncodeSender.Password = WebUtility.UrlEncode(NotYetEncodeSender.Password);

            return NotYetEncodeSender;
        }

        /**
         * 送信先自動設定
         * 送信先の設定移動と、QRCode設定画面を閉じて画面フラグの最初の部分をtrueに、残りをfalseにする
         * 全画面キャッシュクリア
         */
        public static void SenderAutoSet(string QRText)
        {
            // Splits on XXX_XXX and keeps empty fields. The fields, in order, are URL, user ID,
            // password, volume name, item ID and an optional link title.
            string[] separator = { "XXX_XXX" };
            string[] QRCodeContents = QRText.Split(separator, StringSplitOptions.None);

            // A code without the five fields or the URL sets nothing.
            if (QRCodeContents.Length < 5 || QRCodeContents[0].IndexOf("http") == -1)
            {
                return;
            }

            // The URL is cut from the first "http" onward, which drops any prefix in the first
            // field. The sender name is fixed text, not taken from the code.
            var sender = new Sender
            {
                SenderName = "送信先自動設定",
                URL = QRCodeContents[0].Substring(QRCodeContents[0].IndexOf("http")),
                UserID = QRCodeContents[1],
                Password = QRCodeContents[2],
                VolumeName = QRCodeContents[3],
                ItemID = QRCodeContents[4]
            };

            // A sixth field becomes LinkTitle. Fields after the sixth are ignored.
            if (QRCodeContents.Length >= 6)
            {
                sender.LinkTitle = QRCodeContents[5];
            }

            //各ページへの命令(詳しくはShareVariableBank参照)
            ShareVariableBank.IsSenderAutoSet = true;

            // The flag and the sender are both stored before any page is popped or removed below.
            ShareVariableBank.KeepingSender = sender;

            //QRCode設定画面を閉じて送信先の設定画面を開く
            while (App.Main.Navigation.ModalStack.Count > 0)
            {
                App.Main.Navigation.PopModalAsync();
            }

            App.Main.Children.Remove(App.Manage);
        }

        /**
         * 送信先設定のための入力値チェック
         * @param sender (入力値)
         * @return  checkMessages　(チェック後のメッセージ一覧)
         */
        public static List<string> SenderChecker(Sender sender)
        {
            // Collects one message per failing field instead of stopping at the first, and an
            // empty list means the sender passed. A field reports either missing or invalid, never
            // both, because the format check runs only on non-empty values. ItemID and LinkTitle
            // are not checked.
            var checkMessages = new List<string>();

            if (sender.SenderName == null || sender.SenderName.Length == 0)
            {
                checkMessages.Add("送信先名が入力されていません。");
            }

            if (sender.URL == null || sender.URL.Length == 0)
            {
                checkMessages.Add("URLが入力されていません。");
            }
            else if (!AppUtils.CheckURL(sender.URL))
            {
                checkMessages.Add("URLが正しくありません。");
            }

            if (sender.UserID == null || sender.UserID.Length == 0)
            {
                checkMessages.Add("ユーザーIDが入力されていません。");
            }
            else if (!AppUtils.CheckAlphabets(sender.UserID))
            {
                checkMessages.Add("ユーザーIDが正しくありません。");
            }

            if (sender.Password == null || sender.Password.Length == 0)
            {
                checkMessages.Add("パスワードが入力されていません。");
            }
            else if (!AppUtils.CheckAlphabets(sender.Password))
            {
                checkMessages.Add("パスワードが正しくありません。");
            }

            if (sender.VolumeName == null || sender.VolumeName.Length == 0)
            {
                checkMessages.Add("ボリューム名が入力されていません。");
            }
            else if (!AppUtils.CheckVolumeName(sender.VolumeName))
            {
                checkMessages.Add("ボリューム名が正しくありません。");
            }

            return checkMessages;
        }

        /*************************************************************/
        /********************URL入力値チェック処理********************/
        /*************************************************************/
        public static bool CheckURL(string URL)
        {
            // Not anchored, so the text only needs to contain an http or https URL with a dotted
            // host.
            Regex url = new Regex("http(s)?://([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?");

            return url.Match(URL).Success;
        }

        /*************************************************************/
        /********************ユーザIDパスワード入力値チェック処理********************/
        /*************************************************************/
        public static bool CheckAlphabets(string str)
        {
            // Not anchored: returns true when at least one ASCII letter or digit appears anywhere,
            // so "ab#" passes and "###" fails.
            Regex alphabets = new Regex("[a-zA-Z0-9]+");

            return alphabets.Match(str).Success;
        }

        /*************************************************************/
        /********************ボリューム名入力値チェック処理********************/
        /*************************************************************/
        public static bool CheckVolumeName(string volumeName)
        {
            // True when five digits in a row appear anywhere: "V12345" and "123456" pass, "1234"
            // fails.
            Regex num = new Regex("\\d{5}");

            return num.Match(volumeName).Success;
        }

        public static string GetImagePathLocalArea(bool isNeedNewPath)
        {
            // Passing true advances the shared counter first and so yields a new Edited_N.jpg.
            // Passing false returns the current name again.
            if (isNeedNewPath)
            {
                EditedImageIndex++;
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Edited_" + EditedImageIndex + ".jpg");
        }

        //元画像のパスから、縮小済み画像のパスとサムネイル画像のパスへのセットを作成して返す
        //元画像は保存してからメソッドを呼び出す
        public async static Task<SelectedImage> ShrinkAndThumbnailAsync(string ImagePath, int MaxSize, int ThumbnailSize)
         {
            // Two calls with true reserve two consecutive names. With the counter at 0, the shrunk
            // image gets Edited_1.jpg and the thumbnail Edited_2.jpg.
            string ImageShrinkPath = AppUtils.GetImagePathLocalArea(true);
            string ImageThumbnailPath = AppUtils.GetImagePathLocalArea(true);
            var ImageShrink = new byte[] { };
            byte[] ImageThumbnail;
            //縮小画像(JPEGに変換)とサムネイル画像のバイト列を作成する
            using (var stream = new FileStream(ImagePath, FileMode.Open, FileAccess.Read))
            {
                var bytes = GetByteArrayFromStream(stream);
                // The whole source file is read into memory and decoded by the image plugin.
                var image = await CrossImageEdit.Current.CreateImageAsync(bytes);

                // A MaxSize of 0 or less keeps the original dimensions and only re-encodes to JPEG
                // at quality 80.
                if (MaxSize > 0)
                {
                    ImageShrink = image.Resize(MaxSize).ToJpeg(80f);
                }
                else
                {
                    ImageShrink = image.ToJpeg(80f);
                }

                // The thumbnail is resized from the same decoded image, not from the shrunk copy.
                ImageThumbnail = image.Resize(ThumbnailSize).ToJpeg(80f);
            }

            //縮小画像のバイト列を保存する
            using (Stream imageFileStream = new FileStream(ImageShrinkPath, FileMode.Create))
            {
                // Outputs are written only after the source stream is closed. FileMode.Create
                // overwrites any file left under the same name.
                imageFileStream.Write(ImageShrink, 0, ImageShrink.Length);
            }

            //サムネイル画像のバイト列を保存する
            using (Stream imageThumbnailStream = new FileStream(ImageThumbnailPath, FileMode.Create, FileAccess.Write))
            {
                imageThumbnailStream.Write(ImageThumbnail, 0, ImageThumbnail.Length);
            }

            // The returned SelectedImage has no Comment yet.
            return new SelectedImage(ImageShrinkPath, ImageThumbnailPath);
        }

        //リストから個別の画像を削除する
        internal static void RemoveImage(SelectedImage removeImage)
        {
            // Each path is checked on its own, so a missing shrunk file does not stop the
            // thumbnail from being deleted.
            if (File.Exists(removeImage.ImagePath))
            {
                File.Delete(removeImage.ImagePath);
            }

            if (File.Exists(removeImage.ThumbnailPath))
            {
                File.Delete(removeImage.ThumbnailPath);
            }
        }

        //アプリの終了時に全ての残り画像を削除する
        public static Task RemoveAllImage()
        {
            return Task.Run(() => {

                // Runs on a thread-pool thread. It deletes every file in local application data
                // whose path contains "Edited", not only the Edited_N.jpg names.
                string[] files = System.IO.Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i].IndexOf("Edited") != -1)
                    {
                        File.Delete(files[i]);
                    }
                }

                // The reset comes after deletion, so new names start again at Edited_1.jpg.
                EditedImageIndex = 0;
            });
        }
    }
}
