using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using jalriVan.Data;
using jalriVan.Droid;
using jalriVan.Models;
using SkiaSharp;
using Xunit;

namespace jalriVan.Tests
{
    /// <summary>The rules the jobs rest on, run in the test's own process.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Passes every check; tests change single fields of it.
        /// </summary>
        static Sender Valid() => new Sender { SenderName = "本社", URL = "http://127.0.0.1:8080/eb/a_CM.html", UserID = "u1", Password = "p1", VolumeName = "12345" };

        [Fact]
        public void SenderCheckerNamesEachEmptyAndEachMalformedField()
        {
            // One message per bad field, in field order, with different wording for empty and
            // malformed values.
            Assert.Empty(AppUtils.SenderChecker(Valid()));
            Assert.Equal(new[] { "送信先名が入力されていません。", "URLが入力されていません。", "ユーザーIDが入力されていません。", "パスワードが入力されていません。", "ボリューム名が入力されていません。" },
                AppUtils.SenderChecker(new Sender { SenderName = "", URL = "", UserID = "", Password = "", VolumeName = "" }));
            // A four-digit volume is refused where the five-digit 12345 passes.
            Assert.Equal(new[] { "URLが正しくありません。", "ユーザーIDが正しくありません。", "パスワードが正しくありません。", "ボリューム名が正しくありません。" },
                AppUtils.SenderChecker(new Sender { SenderName = "本社", URL = "abc", UserID = "-", Password = "!", VolumeName = "1234" }));
        }

        [Fact]
        public async Task SenderDatabaseInsertsIdZeroAndUpdatesAnyOtherId()
        {
            var database = new SenderDatabase(Path.Combine(Phone.NewFolder(), "Senders.db3"));
            var sender = Valid();
            // Id 0 means new: saving inserts and sets the Id on the same object, so the next save
            // updates it.
            await database.SaveSenderAsync(sender);
            Assert.NotEqual(0, sender.Id);
            sender.SenderName = "支社";
            await database.SaveSenderAsync(sender);
            // A second Valid() has Id 0 again, so it adds a row instead of changing the first.
            await database.SaveSenderAsync(Valid());
            var saved = await database.GetSendersAsync();
            Assert.Equal(new[] { "支社", "本社" }, saved.Select(s => s.SenderName));
            // An update answers 1, the one row changed.
            Assert.Equal(1, await database.SaveSenderAsync(new Sender { Id = sender.Id, SenderName = "営業所" }));
            Assert.Equal("営業所", (await database.GetSenderAsync(sender.Id)).SenderName);
        }

        [Theory]
        [InlineData(0, "40x20", 0.25, 0.25)]
        [InlineData(3, "40x20", 0.75, 0.75)]
        [InlineData(6, "20x40", 0.75, 0.25)]
        [InlineData(8, "20x40", 0.25, 0.75)]
        public void ExifRotateServiceTurnsThePhotoUpright(int orientation, string size, double redX, double redY)
        {
            // 40x20 with red in the top-left 20x10; orientation 6 turns it a quarter clockwise to
            // 20x40 with red top right, and 0.75,0.25 lands on (15,10).
            string photo = Pictures.Jpeg(Phone.NewFolder(), "photo.jpg", 40, 20, orientation);
            string upright = new ExifRotateService().ExifRotation(photo);
            // Even with no orientation the result is a new file, not the input path.
            Assert.NotEqual(photo, upright);
            Assert.Equal(size, Pictures.Size(upright));
            var red = Pictures.At(upright, redX, redY);
            Assert.True(red.Red > 200 && red.Green < 80, "the red quarter is where the turn puts it");
        }

        /// <summary>
        /// Uploads one 8x8 photo with a comment to a one-shot local server that answers with the
        /// given status and text, and returns the upload's answer with the raw body it posted.
        /// </summary>
        static async Task<(Dictionary<string, string> Answer, string Posted)> Upload(int status, string reply, Xamarin.Essentials.Location location = null)
        {
            int port = DocumentServer.FreePort();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            var served = Task.Run(() =>
            {
                // Serves exactly one request on a worker thread, so the upload must send
                // everything in one request.
                var context = server.GetContext();
                string posted = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return posted;
            });
            var sender = Valid();
            sender.URL = $"http://127.0.0.1:{port}/eb/a_CM.html";
            sender.ItemID = "100";
            // The name filedo[0] must carry in the posted form.
            string image = Pictures.Jpeg(Phone.NewFolder(), "Edited_1.jpg", 8, 8);
            var images = new List<SelectedImage> { new SelectedImage(image, image) { Comment = "北側の壁" } };
            var answer = await new DataUpload(sender, images, "r0", location).Uploader();
            string body = await served;
            server.Stop();
            return (answer, body);
        }

        /// <summary>
        /// Finds a multipart part by name and returns its filename when it has one, else the first
        /// line of its content; null when no part has that name, and only single-line values are
        /// read.
        /// </summary>
        static string Field(string posted, string name) =>
            Regex.Match(posted, "name=\"?" + Regex.Escape(name) + "\"?(?:; filename=\"?([^\";\r]*)\"?[^\r]*)?\r\n(?:[^\r]+\r\n)*\r\n([^\r]*)") is var m && m.Success
                ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;

        [Fact]
        public async Task DataUploadPostsThePhotosWithTheSendersFieldsAndReadsTheAnswer()
        {
            // The location goes out as geolat 35.5 and geolong 139.25.
            var (answer, posted) = await Upload(200, "OK:12345:r0:1:1001", new Xamarin.Essentials.Location(35.5, 139.25));
            Assert.Equal("200", answer["statusCode"]);
            Assert.Equal("OK:12345:r0:1:1001", answer["message"]);
            Assert.Equal("Edited_1.jpg", Field(posted, "filedo[0]"));
            Assert.Equal("北側の壁", Field(posted, "commentdo[0]"));
            Assert.Equal(new[] { "12345", "u1", "p1", "100", "r0", "35.5", "139.25" },
                new[] { "volumeName", "username", "password", "itemID", "registUnit", "geolat", "geolong" }.Select(name => Field(posted, name)));
            // linkTitle is not among the fields sent.
            Assert.Null(Field(posted, "linkTitle"));
            var (_, withoutLocation) = await Upload(200, "OK:12345:r0:1:1002");
            Assert.Null(Field(withoutLocation, "geolat"));
        }

        [Theory]
        [InlineData(403, "ユーザーに送信先のサーバーを利用する権限がありませんでした(403)")]
        [InlineData(404, "送信先のサーバーが見つかりませんでした(404)")]
        [InlineData(500, "登録中にサーバー内でエラーが発生しました(500)")]
        [InlineData(503, "送信先のサーバーは現在利用できません(503)")]
        [InlineData(502, "送信できませんでした。（502）")]
        public async Task DataUploadNamesEachRefusal(int status, string message)
        {
            // The answer keeps the status as text, a message for it and the URL posted to; a
            // status with no message of its own, such as 502, gets the general one with the code
            // in full-width parentheses.
            var (answer, _) = await Upload(status, "refused");
            Assert.Equal(status.ToString(), answer["statusCode"]);
            Assert.Equal(message, answer["message"]);
            Assert.EndsWith("/eb/a_CM.html", answer["Url"]);
        }

        [Fact]
        public async Task DataUploadWithNoServerCouldNotSend()
        {
            var sender = Valid();
            // Nothing listens on loopback port 1, so the connection fails and the answer has only
            // the failure message and no status.
            sender.URL = "http://127.0.0.1:1/eb/a_CM.html";
            var answer = await new DataUpload(sender, new List<SelectedImage>(), "r1", null).Uploader();
            Assert.False(answer.ContainsKey("statusCode"));
            Assert.Equal(DataUpload.UPLOAD_FAILED, answer["message"]);
        }

        [Fact]
        public async Task RequestPermissionServiceAnswersWhatTheUserChose()
        {
            // The stub world declares only the camera permission; its looper runs on a background
            // thread, which does not keep the test process alive.
            AndroidStub.World.Declared = new HashSet<string> { Android.Manifest.Permission.Camera };
            new System.Threading.Thread(AndroidStub.World.Looper.Run) { IsBackground = true }.Start();
            MainActivity.Instance = new MainActivity();
            Assert.True(await new RequestPermissionService().RequestCameraPermission());
        }

        [Fact]
        public void CookieWebViewClientReportsCookiesAndWhereTheHistoryStands()
        {
            var element = new CookieWebView();
            var navigated = new List<CookieNavigatedEventArgs>();
            element.Navigated += (sender, e) => navigated.Add(e);
            var client = new CookieWebViewClient(element);
            var view = new Android.Webkit.WebView(null);
            // Three pages loaded in turn give the web view a history of three, with DispSearch.do
            // current.
            foreach (var page in new[] { "Logon.do", "DispCate.do", "DispSearch.do" })
            {
                view.LoadDataWithBaseURL("http://127.0.0.1:9/eb/" + page, "<p>" + page + "</p>", "text/html", "UTF-8", null);
            }

            // With no cookies set, a finished page raises no Navigated event.
            client.OnPageFinished(view, "http://127.0.0.1:9/eb/DispSearch.do");
            Assert.Empty(navigated);

            Android.Webkit.CookieManager.Instance.SetCookie("http://127.0.0.1:9/eb/", "JSESSIONID=abc; path=/eb");
            // A value that itself holds = is kept whole: view=a=b gives the cookie view with value
            // a=b.
            Android.Webkit.CookieManager.Instance.SetCookie("http://127.0.0.1:9/eb/", "view=a=b; path=/eb");
            client.OnPageFinished(view, "http://127.0.0.1:9/eb/DispSearch.do");
            Assert.Equal("http://127.0.0.1:9/eb/DispSearch.do", navigated.Single().Url);
            Assert.Equal("abc", element.Cookies["JSESSIONID"].Value);
            Assert.Equal("a=b", element.Cookies["view"].Value);
            // At the last of three pages there is history behind and none ahead.
            Assert.True(ShareVariableBank.CanGoBack);
            Assert.False(ShareVariableBank.CanGoForward);

            // Two steps back reach the first page: nothing behind, two pages ahead.
            view.GoBack();
            view.GoBack();
            client.OnPageFinished(view, "http://127.0.0.1:9/eb/Logon.do");
            Assert.False(ShareVariableBank.CanGoBack);
            Assert.True(ShareVariableBank.CanGoForward);
        }
    }
}
