/*
 * Runs the phone through start-up and through adding, choosing, editing and deleting senders. It
 * checks both the screens shown and what was kept under phone.Data. A second Run on the same Phone
 * checks that the state is still there afterwards. Saved reads the sender database file directly
 * and flattens each sender to one string, so whole lists compare with Assert.Equal.
 */
using System.IO;
using System.Linq;
using jalriVan.Data;
using Xunit;

namespace jalriVan.Tests
{
    /// <summary>Jobs 1 to 5: the start and the senders, through MainActivity on the phone.</summary>
    public class StartAndSenderTests
    {
        /// <summary>
        /// None of these tests starts a server at this address.
        /// </summary>
        const string Url = "http://127.0.0.1:8080/eb/a_CM.html";

        /// <summary>
        /// .Result blocks until the asynchronous read finishes.
        /// </summary>
        static string[] Saved(Phone phone) =>
            new SenderDatabase(Path.Combine(phone.Data, "Senders.db3")).GetSendersAsync().Result.Select(s => s.SenderName + " " + s.URL + " " + s.UserID + " " + s.Password + " " + s.VolumeName).ToArray();

        [Fact]
        public void StartShowsTheSenderTabFirstWithItsThreeTabs()
        {
            var phone = new Phone();
            phone.Run("tap 送信画像選択\n");
            // Output holds every screen, split by "----", so the text before the first split is
            // the start screen.
            string start = phone.Output.Substring(0, phone.Output.IndexOf("----"));
            Assert.Contains("tabs: [送信先選択] | 送信画像選択 | 選択画像削除", start);
            Assert.Contains("button Web接続 (disabled)\nbutton 編集 (disabled)\nbutton 追加\n", start);
            Assert.Contains("label 送信対象 0件", phone.Screen);
            Assert.Contains("entry 登録単位: 画像単位で登録", phone.Screen);
            Assert.Contains("button 撮影\nbutton ライブラリ呼出", phone.Screen);
        }

        [Fact]
        public void AddChecksTheFieldsThenSavesAndListsTheSender()
        {
            var phone = new Phone();
            // Saving the empty form lists all five missing fields. With only the bad URL "abc"
            // typed, the name is still missing and the URL is reported as wrong. Cancel discards
            // the form before the two real senders are added.
            phone.Run("tap 追加\ntap 保存\nwait 確認\ntap OK\ntype URL = abc\ntap 保存\nwait 確認\ntap OK\ntap キャンセル\n"
                + Phone.AddSender(Url) + Phone.AddSender(Url, "支店", volume: "54321"));
            Assert.Contains("alert 確認\n  送信先名が入力されていません。\n  URLが入力されていません。\n  ユーザーIDが入力されていません。\n  パスワードが入力されていません。\n  ボリューム名が入力されていません。", phone.Output);
            Assert.Contains("alert 確認\n  送信先名が入力されていません。\n  URLが正しくありません。\n", phone.Output);
            Assert.Contains("row 本社\nrow 支店\n", phone.Screen);
            // AddSender fills in user u1, password p1 and volume 12345 unless told otherwise, and
            // senders come back in the order they were added.
            Assert.Equal(new[] { "本社 " + Url + " u1 p1 12345", "支店 " + Url + " u1 p1 54321" }, Saved(phone));
        }

        [Fact]
        public void AChosenSenderIsShownAndChosenAgainAfterARestart()
        {
            var phone = new Phone();
            phone.Run(Phone.AddSender(Url) + Phone.AddSender(Url, "支店") + "tap 支店\ntap 送信画像選択\n");
            Assert.Contains("entry 送信先名: 支店", phone.Screen);
            Assert.Equal("1", File.ReadAllText(Path.Combine(phone.Data, "SelectedSender.txt")));
            phone.Run("wait 支店\n");
            // Once a sender is selected, Web接続 and 編集 are enabled.
            Assert.Contains("row 本社\nrow 支店 (selected)\nbutton Web接続\nbutton 編集\n", phone.Screen);
            phone.Run("tap 送信画像選択\n");
            Assert.Contains("entry 送信先名: 支店", phone.Screen);
        }

        [Fact]
        public void AnEditedSenderIsSavedAndListedInItsPlace()
        {
            var phone = new Phone();
            phone.Run(Phone.AddSender(Url) + Phone.AddSender(Url, "支店") + "tap 本社\ntap 編集\ntype 送信先名 = 支社\ntap 保存\nwait 送信先情報を変更しました。\ntap OK\n");
            // The renamed sender keeps its first place and its selection.
            Assert.Contains("row 支社 (selected)\nrow 支店\n", phone.Screen);
            phone.Run("");
            Assert.Contains("row 支社 (selected)\nrow 支店\n", phone.Screen);
            Assert.Equal("支社 " + Url + " u1 p1 12345", Saved(phone)[0]);
        }

        [Fact]
        public void ADeletedSenderIsGoneFromTheListAndTheDatabase()
        {
            var phone = new Phone();
            phone.Run(Phone.AddSender(Url) + Phone.AddSender(Url, "支店") + "tap 本社\ntap 編集\ntap 削除\ntap はい\nwait 送信先情報を削除しました。\ntap OK\n");
            // With the selected sender deleted, nothing is selected, so Web接続 is disabled again.
            Assert.Contains("row 支店\nbutton Web接続 (disabled)", phone.Screen);
            Assert.DoesNotContain("本社", phone.Screen);
            phone.Run("");
            Assert.Contains("row 支店\nbutton Web接続 (disabled)", phone.Screen);
            Assert.Equal(new[] { "支店 " + Url + " u1 p1 12345" }, Saved(phone));
        }
    }
}
