using System.IO;
using System.Linq;
using Xunit;

namespace jalriVan.Tests
{
    /// <summary>Jobs 8 to 11 and 14: photos taken, picked, commented, cropped and deleted on the phone.</summary>
    public class PhotoTests
    {
        /// <summary>
        /// Sizes of the Edited_*.jpg files in file-name order, e.g. "3000x4000 1800x2400 150x200".
        /// </summary>
        static string Sizes(Phone phone) => string.Join(" ", phone.Files("Edited_*.jpg").Select(f => Pictures.Size(Path.Combine(phone.Data, f))));

        [Fact]
        public void TakeAPhotoStraightensShrinksAndListsIt()
        {
            var phone = new Phone();
            // 4000x3000 with EXIF orientation 6, a picture that needs a quarter turn to stand
            // upright.
            string photo = Pictures.Jpeg(phone.Data, "camera.jpg", 4000, 3000, 6);
            // The second shot gets no picture (camera none), so the count stays at 1 and the page
            // keeps its buttons.
            phone.Run($"tap 送信画像選択\ncamera {photo}\ntap 撮影\nwait 送信対象 1件\ncamera none\ntap 撮影\nwait 撮影\n");
            Assert.Contains("label 送信対象 1件\nimage Edited_3.jpg 150x200 [tap]\nlabel (タップしてコメントを入力) [tap]\n", phone.Screen);
            // Upright the photo is 3000x4000; bringing its longer side down to 2400 scales it by
            // 0.6 to 1800x2400, and the list shows it at 150x200.
            Assert.Equal("3000x4000 1800x2400 150x200", Sizes(phone));
            Assert.Contains("button 撮影\nbutton ライブラリ呼出", phone.Screen);
        }

        [Fact]
        public void PickPhotosFromTheGalleryOneOrSeveral()
        {
            var phone = new Phone();
            string a = Pictures.Jpeg(phone.Data, "a.jpg", 1200, 900);
            string b = Pictures.Jpeg(phone.Data, "b.jpg", 3000, 2000, 8);
            // Files in the storage's Download folder come with no path and are copied first.
            string download = Directory.CreateDirectory(Path.Combine(phone.Data, "sdcard", "Download")).FullName;
            string broken = Path.Combine(download, "broken.jpg");
            File.WriteAllText(broken, "not a picture");
            string c = Pictures.Jpeg(download, "c.jpg", 300, 200);
            // The first pick takes two files, the second one alone, the third a broken file
            // together with a good one.
            phone.Run($"tap 送信画像選択\ngallery {b} {a}\ntap ライブラリ呼出\nwait chooser\npick a.jpg b.jpg\nwait 送信対象 2件\ntap ライブラリ呼出\ntap b.jpg\nwait 送信対象 3件\n"
                + $"gallery {broken} {c}\ntap ライブラリ呼出\npick broken.jpg c.jpg\nwait 送信対象 4件\n");
            // The chooser shows the files in the order the gallery gave them, b before a.
            Assert.Contains("chooser Select Picture\nphoto b.jpg\nphoto a.jpg", phone.Output);
            // Listed in the order picked, the big one first.
            Assert.Equal(new[] { "200x133", "200x150", "133x200" }, ListedSizes(phone.After("wait 送信対象 3件")));
            // The broken file adds no row and brings a toast; c, 300x200, adds one more row at
            // 200x133.
            Assert.Equal(new[] { "200x133", "200x150", "133x200", "200x133" }, ListedSizes(phone.Screen));
            Assert.Contains("toast 選択されたファイルは利用可能ではありません", phone.Screen);
            // Several picked come as they are; one picked is straightened by its EXIF first.
            Assert.Equal(new[] { "1200x900", "133x200", "1600x2400", "2000x3000", "200x133", "200x133", "200x150", "2400x1600", "300x200", "300x200" },
                Sizes(phone).Split(' ').OrderBy(s => s, System.StringComparer.Ordinal));
        }

        /// <summary>
        /// The third word of each image row, its listed size.
        /// </summary>
        static string[] ListedSizes(string screen) =>
            screen.Split('\n').Where(line => line.StartsWith("image Edited_")).Select(line => line.Split(' ')[2]).ToArray();

        [Fact]
        public void ImagesOver2400PixelsAreShrunkAndOthersKeptAtTheirSize()
        {
            var phone = new Phone();
            // 2400x1000 already fits the 2400 limit and is kept; 1000x2401 is scaled by 2400/2401
            // to 999.6 wide, saved as 999, so the width is truncated rather than rounded.
            string wide = Pictures.Jpeg(phone.Data, "wide.jpg", 2400, 1000);
            string wider = Pictures.Jpeg(phone.Data, "wider.jpg", 1000, 2401);
            phone.Run($"tap 送信画像選択\ngallery {wide} {wider}\ntap ライブラリ呼出\npick wide.jpg wider.jpg\nwait 送信対象 2件\n");
            var sizes = Sizes(phone).Split(' ');
            Assert.Contains("2400x1000", sizes);
            Assert.Contains("999x2400", sizes);
            Assert.DoesNotContain("1000x2401", sizes);
        }

        [Fact]
        public void ACommentIsSavedUpTo200Characters()
        {
            var phone = new Phone();
            string a = Pictures.Jpeg(phone.Data, "a.jpg", 300, 200);
            // The first comment fits; the second, 201 characters, is one over, so saving is
            // refused, OK returns to the editor and Cancel keeps the old comment.
            phone.Run($"tap 送信画像選択\ngallery {a}\ntap ライブラリ呼出\ntap a.jpg\ntap (タップしてコメントを入力)\ntype editor = 北側の壁\ntap 保存\nwait 北側の壁 [tap]\n"
                + $"tap 北側の壁\ntype editor = {new string('あ', 201)}\ntap 保存\nwait 入力文字数が制限を超えています。\ntap OK\ntap キャンセル\n");
            // The counter shows 200 minus 201.
            Assert.Contains("label 残り -1文字", phone.After("type editor"));
            Assert.Contains("alert 確認\n  入力文字数が制限を超えています。", phone.After("tap 保存"));
            Assert.Contains("page: CommentEdit", phone.After("tap OK"));
            Assert.Contains("label 北側の壁 [tap]", phone.Screen);
        }

        [Fact]
        public void CropAndRotateReplaceTheListedPhoto()
        {
            var phone = new Phone();
            string photo = Pictures.Jpeg(phone.Data, "camera.jpg", 4000, 3000, 6);
            // Turning right makes the 1800x2400 photo 2400x1800, saved as Edited_4.jpg and listed
            // in its place.
            phone.Run($"tap 送信画像選択\ncamera {photo}\ntap 撮影\ntap Edited_3.jpg\ntap rotateright.png\nwait image areacircle.png [drag] at 320,296\ntap 完了\nwait Edited_4.jpg 2400x1800\n");
            // The 1800x2400 file is gone; the taken photo, the 150x200 Edited_3.jpg and the turned
            // photo remain.
            Assert.Equal("3000x4000 150x200 2400x1800", Sizes(phone));

            phone = new Phone();
            photo = Pictures.Jpeg(phone.Data, "camera.jpg", 4000, 3000, 6);
            // Corner #4 dragged up and left by 100: 220/320 of 1800 is 1237.5 and 327/427 of 2400
            // is 1837.9, saved as 1238x1838.
            phone.Run($"tap 送信画像選択\ncamera {photo}\ntap 撮影\ntap Edited_3.jpg\ndrag areacircle.png #4 -100 -100\ntap 完了\nwait 1238x1838\n"
                + "tap Edited_4.jpg\ntap setratio.png\ntap 16:9\ntap キャンセル\nwait 送信画像選択\n");
            // The frame of 320x427 dragged to 220x327 keeps the top left 1238x1838 of the 1800x2400 photo.
            Assert.Equal("3000x4000 150x200 1238x1838", Sizes(phone));
            // Upright, the red quarter is the top right one: x from 900, y up to 1200.
            var red = Pictures.At(Path.Combine(phone.Data, "Edited_4.jpg"), 0.9, 0.3);
            // Within the 1238 kept columns red runs from 900, so 0.9 (column 1114) is red and 0.2
            // (column 247) white; 0.3 of 1838 is row 551, inside the top 1200.
            var white = Pictures.At(Path.Combine(phone.Data, "Edited_4.jpg"), 0.2, 0.3);
            Assert.True(red.Red > 200 && red.Green < 80 && white.Green > 200);
            // 16:9 on the 320x475 picture: full width, 180 high, centred below the 56 above it.
            Assert.Contains("image areacircle.png [drag] at 0,204\nimage areacircle.png [drag] at 320,204\nimage areacircle.png [drag] at 0,384\nimage areacircle.png [drag] at 320,384", phone.After("tap 16:9"));
            // Cancelling after choosing 16:9 keeps the earlier crop.
            Assert.Contains("image Edited_4.jpg 1238x1838 [tap]", phone.Screen);

            phone = new Phone();
            // No EXIF this time: 4000x3000 becomes 2400x1800, listed at 200x150.
            photo = Pictures.Jpeg(phone.Data, "camera.jpg", 4000, 3000);
            // A turn that can't be saved (a folder stands where it goes) leaves the photo as it was.
            Directory.CreateDirectory(Path.Combine(phone.Data, "Edited_4.jpg"));
            phone.Run($"tap 送信画像選択\ncamera {photo}\ntap 撮影\ntap Edited_3.jpg\ntap rotateright.png\ntap 完了\nwait 送信画像選択\n"
                + "tap Edited_3.jpg\ndrag areacircle.png #1 100 100\ntap setratio.png\ntap 16:9\ndrag area 0 10\ntap 完了\nwait Edited_5.jpg\n");
            // The failed turn leaves Edited_3.jpg listed as before.
            Assert.Contains("image Edited_3.jpg 200x150 [tap]", phone.After("wait 送信画像選択"));
            // The corner dragged by 100,100 on the 320x240 picture keeps 1650x1050 of the 2400x1800
            // photo; the 16:9 frame moved down within it keeps its whole width.
            Assert.Contains("area [drag] at 20,98 320x180", phone.After("drag area"));
            // The corner drag keeps 220 of 320 and 140 of 240, that is 1650 of 2400 and 1050 of
            // 1800; 1650 at 16:9 is about 928.1 high, saved as 929.
            Assert.Contains("image Edited_5.jpg 1650x929 [tap]", phone.Screen);
        }

        [Fact]
        public void DeleteTakesThePhotoAndItsFilesAway()
        {
            var phone = new Phone();
            string a = Pictures.Jpeg(phone.Data, "a.jpg", 300, 200);
            string b = Pictures.Jpeg(phone.Data, "b.jpg", 200, 300);
            // Both photos are picked, then the delete tab removes row #1 once はい confirms it.
            phone.Run($"tap 送信画像選択\ngallery {a} {b}\ntap ライブラリ呼出\npick a.jpg b.jpg\nwait 送信対象 2件\ntap 選択画像削除\ntap 削除 #1\ntap はい\ntap 完了\n");
            var rows = phone.After("tap 選択画像削除").Split('\n').Where(line => line.StartsWith("image Edited_")).ToArray();
            Assert.Equal(2, rows.Length);
            // After the deletion the delete page lists only the second row, its empty comment and
            // its delete button.
            Assert.Contains("label 選択画像削除\nbutton 完了\n" + rows[1] + "\nlabel  [tap]\nbutton 削除\n----", phone.After("tap はい") + "----");
            // Only two Edited_ files remain, and the surviving row's file is one of them.
            Assert.Equal(2, phone.Files("Edited_*.jpg").Length);
            Assert.Contains(rows[1].Split(' ')[1], phone.Files("Edited_*.jpg"));
            // The delete tab stays while one photo is left.
            Assert.Contains("tabs: 送信先選択 | [送信画像選択] | 選択画像削除", phone.Screen);
            Assert.Contains("label 送信対象 1件", phone.Screen);
        }
    }
}
