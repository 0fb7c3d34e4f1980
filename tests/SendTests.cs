/*
 * Checks sending photos and browsing the server's pages by driving a scripted Phone against a
 * local DocumentServer. Each test starts a fresh server in a using block, so it is disposed when
 * the test ends. It then feeds phone.Run a script of taps, typed text and waits, and checks what
 * the phone recorded in Output and Screen and what the server wrote to Log.
 */
using System.Linq;
using Xunit;

namespace jalriVan.Tests
{
    /// <summary>Jobs 12, 13 and 7: the unit, sending to the document server and its web pages.</summary>
    public class SendTests
    {
        /// <summary>
        /// The pictures are written under phone.Data, so the step needs the phone. Both photos get
        /// different sizes. The script ends by waiting for the count to read 2, so later steps
        /// start only once both are picked.
        /// </summary>
        static string TwoPhotos(Phone phone) =>
            $"tap 送信画像選択\ngallery {Pictures.Jpeg(phone.Data, "a.jpg", 300, 200)} {Pictures.Jpeg(phone.Data, "b.jpg", 200, 300)}\n"
            + "tap ライブラリ呼出\npick a.jpg b.jpg\nwait 送信対象 2件\n";

        [Fact]
        public void SendPostsThePhotosAndOpensTheServersPageOfWhatWasRegistered()
        {
            using (var server = new DocumentServer())
            {
                var phone = new Phone();
                // Send is tapped first with no sender and then with no photos, which raises the
                // two warning alerts. Only after that does the script add a sender, pick photos,
                // give one of them a comment and confirm sending without a location.
                phone.Run("tap 送信画像選択\ntap 送信\nwait 送信先情報が選択されていません。\ntap OK\ntap 送信先選択\n" + Phone.AddSender(server.Url)
                    + "tap 本社\ntap 送信画像選択\ntap 送信\nwait 送信画像が選択されていません。\ntap OK\n" + TwoPhotos(phone)
                    + "tap (タップしてコメントを入力)\ntype editor = 北側の壁\ntap 保存\nwait 北側の壁\n"
                    + "tap 送信\nwait 位置情報が取得できていませんが、送信しますか？\ntap はい\nwait 送信完了しました\ntap はい\nwait 検索結果\n");
                // These alerts were dismissed later in the script, so they are looked for in the
                // whole Output rather than in the last Screen.
                Assert.Contains("alert 確認\n  送信先情報が選択されていません。", phone.Output);
                Assert.Contains("alert 確認\n  送信画像が選択されていません。", phone.Output);
                // The two photos are listed in the order their processing ends; each is one item with r1.
                Assert.Matches("registered 1001: unit=r1 itemID= linkTitle= geolat= geolong= photos=Edited_\\d.jpg \\(\\d+ bytes\\) comment=(北側の壁)?\n"
                    + "registered 1002: unit=r1 itemID= linkTitle= geolat= geolong= photos=Edited_\\d.jpg \\(\\d+ bytes\\) comment=(北側の壁)?\n", server.Log);
                // Splitting on the comment and skipping the first piece leaves one piece per
                // occurrence, so exactly one registration has it.
                Assert.Single(server.Log.Split("comment=北側の壁").Skip(1));
                // Both registered IDs reach the search page joined by %20, an encoded space.
                Assert.Contains($"web http://127.0.0.1:{server.Port}/eb/DispSearch.do?volumeName=12345&saitemID=ITEM_ID_OR_FULL&svitemID=1001%201002\n", phone.Screen);
                Assert.Contains("  link 登録 1001\n  link 登録 1002\n", phone.Screen);
                // Reopening the tab shows 0, so a successful send clears the picked photos.
                phone.Run("tap 送信画像選択\n");
                Assert.Contains("label 送信対象 0件", phone.Screen);
            }
        }

        [Fact]
        public void TheUnitChosenIsShownAndSentAndOneItemIsOpened()
        {
            using (var server = new DocumentServer())
            {
                var phone = new Phone();
                // The unit is toggled three times and ends on まとめて登録, so only the last choice may
                // decide what is sent.
                phone.Run(Phone.AddSender(server.Url) + "tap 本社\n" + TwoPhotos(phone)
                    + "tap 変更\ntap まとめて登録\ntap 変更\ntap 画像単位で登録\ntap 変更\ntap まとめて登録\n"
                    + "tap 送信\ntap はい\nwait 送信完了しました\ntap はい\nwait 登録 1001\n");
                Assert.Contains("entry 登録単位: 画像単位で登録", phone.After("tap 画像単位で登録"));
                Assert.Contains("entry 登録単位: まとめて登録", phone.After("tap まとめて登録"));
                // The combined unit goes out as r0 in a single registration, so no 1002 exists.
                Assert.Contains("registered 1001: unit=r0", server.Log);
                Assert.DoesNotContain("registered 1002", server.Log);
                Assert.Contains($"web http://127.0.0.1:{server.Port}/eb/DispDetail.do?volumeName=12345&itemID=1001\n  登録 1001\n  まとめて登録\n  Edited_", phone.Screen);
                // Splitting on the marker gives one more piece than there are matches; 2 means
                // both photos sit in the one item.
                Assert.Equal(2, phone.Screen.Split("  Edited_").Length - 1);
            }
        }

        [Fact]
        public void ARefusedSendShowsTheServersReason()
        {
            using (var server = new DocumentServer())
            {
                var phone = new Phone();
                // The first sender has a different password and the second an unknown volume. The
                // server refuses these with 403 and 404. The first alert was dismissed, so it is
                // found in Output, while the second is still on Screen.
                phone.Run(Phone.AddSender(server.Url, "別人", password: "p2") + Phone.AddSender(server.Url, "別巻", volume: "54321") + "tap 別人\n" + TwoPhotos(phone)
                    + "tap 送信\ntap はい\nwait 失敗\ntap OK\ntap 送信先選択\ntap 別巻\n" + TwoPhotos(phone) + "tap 送信\ntap はい\nwait 失敗\n");
                Assert.Contains($"alert 失敗\n  接続先URL:{server.Url}\n  メッセージ:ユーザーに送信先のサーバーを利用する権限がありませんでした(403)", phone.Output);
                Assert.Contains($"alert 失敗\n  接続先URL:{server.Url}\n  メッセージ:送信先のサーバーが見つかりませんでした(404)", phone.Screen);
                Assert.DoesNotContain("registered", server.Log);
            }
        }

        [Fact]
        public void WebConnectLogsOnAndStepsThroughTheHistory()
        {
            using (var server = new DocumentServer())
            {
                var phone = new Phone();
                // The 〈 and 〉 buttons and the back command walk the page history. Each button is
                // disabled at its end of the history, and 終了 leaves the web view.
                phone.Run(Phone.AddSender(server.Url) + "tap 本社\ntap Web接続\nwait カテゴリ 12345\ntap 全件検索\nwait 検索結果\ntap カテゴリ\nwait button 〉 (disabled)\n"
                    + "tap 〈\nwait 検索結果\nback\nwait button 〈 (disabled)\ntap 〉\nwait 検索結果\ntap 終了\n");
                Assert.Contains($"web http://127.0.0.1:{server.Port}/eb/DispCate.do?volumeName=12345\n  カテゴリ 12345\n  link カテゴリ\n  link 全件検索\n", phone.After("wait カテゴリ 12345"));
                Assert.Contains("DispSearch.do?volumeName=12345\n  検索結果\n", phone.After("tap 〈"));
                Assert.Contains("button 〈\nbutton 〉\n", phone.After("tap 〈"));
                Assert.Contains("DispCate.do?volumeName=12345\n", phone.After("back"));
                Assert.Contains("DispSearch.do?volumeName=12345\n", phone.After("tap 〉"));
                Assert.Contains("page: 送信先選択", phone.Screen);
            }
        }
    }
}
