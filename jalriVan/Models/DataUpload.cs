/*
 * Posts the selected images with their comments, the sender's credentials and volume, and optional
 * location and IDs as one multipart form to the sender URL. The constructor captures all inputs.
 * Uploader reads each image from disk, sends the form, and returns a dictionary with Url, message
 * and, when a response arrived, statusCode.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;

using jalriVan.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace jalriVan.Models
{
    public class DataUpload
    {
        public const string UPLOAD_TIMEDOUT = "通信がタイムアウトしました。";
        public const string UPLOAD_FAILED = "送信できませんでした。";
        private readonly Sender sender;
        private readonly List<SelectedImage> SelectedImages;
    	private readonly string Regist_Unit;
        private readonly Location location;
        /// <summary>
        /// Maps HTTP status codes to user messages. Codes not listed get the generic failure text
        /// with the code appended.
        /// </summary>
        private readonly Dictionary<string, string> responseMessages = new Dictionary<string, string>
        {
            {"404", "送信先のサーバーが見つかりませんでした(404)"},
            {"403", "ユーザーに送信先のサーバーを利用する権限がありませんでした(403)"},
            {"500", "登録中にサーバー内でエラーが発生しました(500)"},
            {"503", "送信先のサーバーは現在利用できません(503)"}
        };

        public DataUpload(Sender sender, List<SelectedImage> SelectedImages, string Regist_Unit, Location location)
        {
            this.sender = sender;
            this.SelectedImages = SelectedImages;
            this.Regist_Unit = Regist_Unit;
            this.location = location;
        }

        /**
         * 画像データをPOSTする
         * SelectedImageからフィールドへ（画像パスは画像ファイルだけこちらになる。未使用。）
         */
        public async Task<Dictionary<string, string>> Uploader()
        {
            string uri = sender.URL;

            var handler = new HttpClientHandler();

            //タイムアウトを30秒にする
            var httpClient = new HttpClient(handler);  
    		// 30-second limit. When it is exceeded, PostAsync throws TaskCanceledException, which
    		// is caught below.
    		httpClient.Timeout = new TimeSpan(0, 0, 30);

            //バウンダリを含めたリクエストボディを出力
            var multipartContent = new MultipartFormDataContent();

            // File and comment fields share index i, so filedo[0] pairs with commentdo[0]. The
            // file name sent is the local one, e.g. Edited_1.jpg.
            for (var i = 0; i < SelectedImages.Count; i++)
            {
        		var imageContent = new ByteArrayContent(System.IO.File.ReadAllBytes(SelectedImages[i].ImagePath));
        		multipartContent.Add(imageContent, "filedo[" + i + "]", Path.GetFileName(SelectedImages[i].ImagePath));
        		// A null Comment makes StringContent throw here, before the try block, so that
        		// exception leaves Uploader.
        		multipartContent.Add(new StringContent(SelectedImages[i].Comment), "commentdo[" + i + "]");
            }

            multipartContent.Add(new StringContent(sender.VolumeName), "volumeName");//ボリューム名
            multipartContent.Add(new StringContent(sender.UserID), "username");//ユーザID
        	multipartContent.Add(new StringContent(sender.Password), "password");//パスワード

        	if (location != null)
        	{
                // Invariant culture keeps a dot as the decimal separator whatever the device
                // locale.
                string latStr = location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            	string lonStr = location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
        		multipartContent.Add(new StringContent(latStr), "geolat");//現在地
        		multipartContent.Add(new StringContent(lonStr), "geolong");//現在地
            }

            if (sender.ItemID != null)
            {
                multipartContent.Add(new StringContent(sender.ItemID), "itemID");//個別管理番号
            }

            if (sender.LinkTitle != null)
            {
                multipartContent.Add(new StringContent(sender.LinkTitle), "linkTitle");
            }

        	multipartContent.Add(new StringContent(Regist_Unit), "registUnit");//登録単位

            string result = "";
    		var resultTable = new Dictionary<string, string>();
            try
            {
                //送信する(ここから)
                //async版を使う
                var response = await httpClient.PostAsync(uri, multipartContent);
                // statusCode and message are stored before EnsureSuccessStatusCode, so the catch
                // below can still read the code. For example, 404 maps to the not-found text.
                resultTable.Add("statusCode", ((int)response.StatusCode).ToString());
                resultTable.Add("Url", uri);
                result = response.Content.ReadAsStringAsync().Result;
                resultTable.Add("message", result);

                // Throws for any non-2xx code, which sends control to the general catch with
                // statusCode already present.
                response.EnsureSuccessStatusCode();

                //送信する(ここまで)
            }
            catch (TaskCanceledException time)
            {
                Console.WriteLine(time.Message);
                resultTable["Url"] = uri;
                // On a timeout no response arrived, so statusCode stays absent.
                resultTable["message"] = UPLOAD_TIMEDOUT;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                resultTable["Url"] = uri;
                // With no statusCode, the generic failure text is used. With an unlisted code such
                // as 418, the text becomes the failure message followed by (418).
                resultTable.TryGetValue("statusCode", out string errorCode);

                if (string.IsNullOrEmpty(errorCode))
                {
                    resultTable["message"] = UPLOAD_FAILED;
                }
                else if (responseMessages.ContainsKey(errorCode))
                {
                    resultTable["message"] = responseMessages[errorCode];
                }
                else
                {
                    resultTable["message"] = "送信できませんでした。（" + errorCode + "）";
                }
            }
            finally
            {
                // Runs on every path. Disposing the client also disposes the handler it was given.
                httpClient.Dispose();
            }

    		return resultTable;
        }
    }
}
