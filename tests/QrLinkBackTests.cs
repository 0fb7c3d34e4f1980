using System.IO;
using System.Linq;
using System.Threading.Tasks;
using jalriVan.Data;
using Xunit;

namespace jalriVan.Tests
{
    /// <summary>Jobs 6 and 15 to 17: QR codes, links, the back key and location switched off.</summary>
    public class QrLinkBackTests
    {
        /// <summary>
        /// After the URL come user, password, volume number and a percent-encoded sender name.
        /// </summary>
        const string Filled = "http://127.0.0.1:8080/eb/a_CM.htmlYYY_YYYu1YYY_YYYp1YYY_YYY12345YYY_YYY%E6%9C%AC%E7%A4%BE";
        const string AutoSet = "http://127.0.0.1:8080/eb/a_CM.htmlXXX_XXXu1XXX_XXXp1XXX_XXX12345XXX_XXX100";
        /// <summary>
        /// The form as Filled leaves it; the password shows one bullet per character.
        /// </summary>
        const string Fields = "entry 送信先名: 本社\nlabel URL\nentry URL: http://127.0.0.1:8080/eb/a_CM.html\nlabel ユーザーID\nentry ユーザーID: u1\nlabel パスワード\nentry パスワード: ●●\nlabel ボリューム番号\nentry ボリューム番号: 12345\n";

        /// <summary>
        /// An auto-set code removes the sender tab, chooses batch registration and locks it, and
        /// names the sender 送信先自動設定.
        /// </summary>
        static void AssertAutoSet(string screen)
        {
            Assert.Contains("tabs: [送信画像選択] | 選択画像削除\n", screen);
            Assert.Contains("entry 登録単位: まとめて登録\nbutton 変更 (disabled)\n", screen);
            Assert.Contains("entry 送信先名: 送信先自動設定\n", screen);
        }

        [Fact]
        public async Task AQrCodeFillsTheSendersFields()
        {
            var phone = new Phone();
            string filled = Pictures.Qr(phone.Data, "filled.png", Filled);
            // The same code with another volume and name, read later while editing the saved
            // sender.
            string other = Pictures.Qr(phone.Data, "other.png", Filled.Replace("12345", "54321").Replace("%E6%9C%AC%E7%A4%BE", "%E6%94%AF%E7%A4%BE"));
            string plain = Pictures.Qr(phone.Data, "plain.png", "hello");
            // Codes with too few fields, or with no URL, are not read.
            string few = Pictures.Qr(phone.Data, "few.png", Filled.Substring(0, Filled.IndexOf("YYY_YYY12345")));
            string noUrl = Pictures.Qr(phone.Data, "nourl.png", Filled.Replace("http://", ""));
            // Each refused code brings an error alert that OK closes.
            string refused = "tap QRコードから読み取り\nwait QRコードの情報が読み取れませんでした\ntap OK\n";
            // Ending the reader with 終了 returns to an empty form; the plain and short codes are
            // refused, the filled one is saved, and in the edit form the short and URL-less codes
            // are refused before the other code replaces the values.
            phone.Run($"tap 追加\ntap QRコードから読み取り\nwait QRコード読み取り\ntap 終了\ncamera {plain}\n{refused}camera {few}\n{refused}"
                + $"camera {filled}\ntap QRコードから読み取り\nwait 本社\ntap 保存\ntap 本社\ntap 編集\ncamera {few}\n{refused}camera {noUrl}\n{refused}"
                + $"camera {other}\ntap QRコードから読み取り\nwait 支社\ntap 保存\ntap OK\n");
            // Fails if the phone reported any touched text as not on the screen.
            Assert.DoesNotContain("(not on the screen", phone.Output);
            Assert.Contains("page: SenderAdd\n", phone.After("tap 終了"));
            Assert.Contains("entry 送信先名: (未入力)", phone.After("tap 終了"));
            Assert.Contains("alert エラー\n  QRコードの情報が読み取れませんでした", phone.Output);
            Assert.Contains("page: SenderAdd\nlabel 送信先情報の追加\nbutton QRコードから読み取り\nlabel 送信先名\n" + Fields, phone.After("wait 本社"));
            Assert.Contains("entry 送信先名: 支社", phone.After("wait 支社"));
            // Editing replaced the saved sender instead of adding one, so the database file the
            // phone wrote holds exactly one row.
            var saved = (await new SenderDatabase(Path.Combine(phone.Data, "Senders.db3")).GetSendersAsync()).Single();
            Assert.Equal("支社 http://127.0.0.1:8080/eb/a_CM.html u1 p1 54321", $"{saved.SenderName} {saved.URL} {saved.UserID} {saved.Password} {saved.VolumeName}");
        }

        [Fact]
        public void AnAutoSetQrCodeSetsTheSenderAndBatchMode()
        {
            var phone = new Phone();
            string code = Pictures.Qr(phone.Data, "auto.png", AutoSet);
            // Cut just before the volume field; read from the add form, it goes back to the sender
            // list with nothing set.
            string few = Pictures.Qr(phone.Data, "few.png", AutoSet.Substring(0, AutoSet.IndexOf("XXX_XXX12345")));
            phone.Run($"camera {few}\ntap 追加\ntap QRコードから読み取り\nwait page: 送信先選択\ncamera {code}\ntap 追加\ntap QRコードから読み取り\nwait 送信先自動設定\n");
            // A code with too few fields sets nothing.
            Assert.Contains("tabs: [送信先選択] | 送信画像選択 | 選択画像削除\n", phone.After("wait page: 送信先選択"));
            AssertAutoSet(phone.Screen);
        }

        [Fact]
        public void ALinkStartsTheAppWithTheSenderSetOrFilledIn()
        {
            var phone = new Phone();
            // No touches: the link is the phone's only input, and Screen is the page it ends on.
            phone.Run("", "photouploader://" + AutoSet);
            AssertAutoSet(phone.Screen);
            phone = new Phone();
            phone.Run("", "photouploader://" + Filled);
            Assert.Contains("page: SenderAdd\nlabel 送信先情報の追加\nbutton QRコードから読み取り\nlabel 送信先名\n" + Fields, phone.Screen);
        }

        /// <summary>The screen shown after each time the touch was made, in order.</summary>
        static string[] ShownAfter(Phone phone, string touch) =>
            phone.Output.Split("> " + touch + "\n").Skip(1).Select(rest => rest.Substring(0, rest.IndexOf("----"))).ToArray();

        [Fact]
        public void TheBackKeyGoesBackAsEachPageSays()
        {
            var phone = new Phone();
            string photo = Pictures.Jpeg(phone.Data, "a.jpg", 300, 200);
            phone.Run($"back\nback\nback\ntap 選択画像削除\nback\ngallery {photo}\ntap ライブラリ呼出\ntap a.jpg\ntap Edited_3.jpg\nwait page: ImageCrop\nback\n"
                + "tap 送信先選択\ntap 追加\nback\nback\n");
            // shown[i] is the screen after the i-th back.
            var shown = ShownAfter(phone, "back");
            // The first back leaves the photo tab as it is; the second brings the press-again
            // toast.
            Assert.Contains("tabs: 送信先選択 | [送信画像選択] | 選択画像削除", shown[0]);
            Assert.Contains("toast もう一度押すと終了します", shown[1]);
            Assert.Contains("tabs: 送信先選択 | [送信画像選択] | 選択画像削除", shown[2]);
            // Back on the delete tab returns to the photo tab.
            Assert.Contains("tabs: 送信先選択 | [送信画像選択] | 選択画像削除", shown[3]);
            // Back from the crop page returns to the photo page with the photo still 200x133.
            Assert.Contains("page: 送信画像選択", shown[4]);
            Assert.Contains("image Edited_3.jpg 200x133 [tap]", shown[4]);
            // On the add-sender form the first back only warns; the next goes to the sender list.
            Assert.Contains("page: SenderAdd", shown[5]);
            Assert.Contains("toast もう一度押すと終了します", shown[5]);
            Assert.Contains("page: 送信先選択", shown[6]);
        }

        [Fact]
        public void LocationOffWarnsOnceAndOpensTheLocationSettings()
        {
            var phone = new Phone();
            // After the settings screen opens, back returns to the app, and the second visit to
            // the photo tab shows no alert.
            phone.Run("location off\ntap 送信画像選択\ntap GPS設定起動\nwait system\nback\ntap 送信先選択\ntap 送信画像選択\n");
            var shown = ShownAfter(phone, "tap 送信画像選択");
            Assert.Contains("alert \n  GPS機能/GPS機能の高精度化が有効化されていません。\n  どちらも有効化してください\n  button GPS設定起動\n  button GPSを使用しない", shown[0]);
            Assert.Contains("system android.settings.LOCATION_SOURCE_SETTINGS", phone.After("tap GPS設定起動"));
            Assert.Contains("page: 送信画像選択", phone.After("back"));
            Assert.DoesNotContain("alert", shown[1]);
        }
    }
}
