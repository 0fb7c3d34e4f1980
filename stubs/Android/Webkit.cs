// Stand-in for Android's WebView: pages fetched for real over HTTP with the cookie manager's
// cookies, a back/forward history, and the page read as text and links for the phone's screen.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;

namespace Android.Webkit
{
    public class WebViewClient
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public sealed class WebBackForwardList
    {
        internal WebBackForwardList(int currentIndex, int size)
        {
            CurrentIndex = currentIndex;
            Size = size;
        }

        public int CurrentIndex { get; }
        public int Size { get; }
    }

    public sealed class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        internal readonly CookieContainer Cookies = new CookieContainer();

        /// <summary>The cookies for the URL as "name=value; name2=value2", or null when there are none.</summary>
        public string GetCookie(string url)
        {
            string header = Cookies.GetCookieHeader(new System.Uri(url));
            return header.Length == 0 ? null : header;
        }

        public void SetCookie(string url, string value) => Cookies.SetCookies(new System.Uri(url), value);
    }

    public class WebView
    {
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { CookieContainer = CookieManager.Instance.Cookies });

        readonly List<string> history = new List<string>();
        int index = -1;
        int loads;
        WebViewClient client = new WebViewClient();

        public WebView(Context context) { }

        public string Url { get; private set; }

        /// <summary>The page as the screen shows it: its text lines, and its links with their targets.</summary>
        public List<string> Lines { get; } = new List<string>();
        public List<KeyValuePair<string, string>> Links { get; } = new List<KeyValuePair<string, string>>();

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Push(url);
            Load(url);
        }

        public bool CanGoBack() => index > 0;

        public bool CanGoForward() => index < history.Count - 1;

        public void GoBack()
        {
            if (CanGoBack())
            {
                Load(history[--index]);
            }
        }

        public void GoForward()
        {
            if (CanGoForward())
            {
                Load(history[++index]);
            }
        }

        public WebBackForwardList CopyBackForwardList() => new WebBackForwardList(index, history.Count);

        /// <summary>Follows a link of the page, as a tap on it does.</summary>
        public void Click(string href) => LoadUrl(new System.Uri(new System.Uri(Url), href).AbsoluteUri);

        /// <summary>Shows markup given by the app, under the base URL.</summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Push(baseUrl);
            Url = baseUrl;
            Read(data);
            client.OnPageFinished(this, baseUrl);
        }

        /// <summary>A new page drops the pages ahead of the current one and becomes the current one.</summary>
        void Push(string url)
        {
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add(url);
            index = history.Count - 1;
        }

        async void Load(string url)
        {
            int load = ++loads;
            int entry = index;
            // Android reports the start on a later turn of the main thread, to the client set by then.
            await Task.Yield();
            client.OnPageStarted(this, url, null);
            string html;
            try
            {
                using (var response = await Http.GetAsync(url))
                {
                    url = response.RequestMessage.RequestUri.AbsoluteUri;
                    html = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                html = "<h1>Webpage not available</h1><p>" + WebUtility.HtmlEncode(e.Message) + "</p>";
            }
            if (load != loads)
            {
                return;
            }
            history[entry] = url;
            Url = url;
            Read(html);
            client.OnPageFinished(this, url);
        }

        void Read(string html)
        {
            Lines.Clear();
            Links.Clear();
            foreach (Match link in Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                Links.Add(new KeyValuePair<string, string>(Text(link.Groups[2].Value), WebUtility.HtmlDecode(link.Groups[1].Value)));
            }
            string body = Regex.Replace(html, "<a\\s.*?</a>|<(script|style|head)\\b.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(body, "<br\\s*/?>|</(p|div|li|h\\d|tr|title)>", "\n", RegexOptions.IgnoreCase);
            foreach (var line in body.Split('\n'))
            {
                string text = Text(line);
                if (text.Length > 0)
                {
                    Lines.Add(text);
                }
            }
        }

        static string Text(string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
    }
}
