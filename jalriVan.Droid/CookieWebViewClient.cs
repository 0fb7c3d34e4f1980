using System;
using System.Net;
using jalriVan.Data;
using jalriVan.Models;
using Android.Webkit;
using Android.Graphics;

namespace jalriVan.Droid
{
	/// <seealso cref="Android.Webkit.WebViewClient" />
	class CookieWebViewClient : WebViewClient
	{
		private readonly CookieWebView _cookieWebView;

		/// <summary>
		/// Initializes a new instance of the <see cref="CookieWebViewClient"/> class.
		/// </summary>
		/// <param name="cookieWebView">The cookie web view.</param>
		internal CookieWebViewClient(CookieWebView cookieWebView)
		{
			this._cookieWebView = cookieWebView;
		}

		/// <summary>
		/// Notify the host application that a page has started loading.
		/// </summary>
		/// <param name="view">The WebView that is initiating the callback.</param>
		/// <param name="url">The url to be loaded.</param>
		/// <param name="favicon">The favicon for this page if it already exists in the database.</param>
		public override void OnPageStarted(WebView view, string url, Bitmap favicon)
		{
			base.OnPageStarted(view, url, favicon);

			// Raised on page start so the shared element sees the URL before the page finishes
			// loading.
			var eventArgs = new CookieNavigationEventArgs() { Url = url };
			this._cookieWebView.OnNavigating(eventArgs);
		}
		public override void OnPageFinished(WebView view, string url)
		{
			//CookieManagerインスタンスのGetCookieメソッドを呼び出す
			var cookie = Android.Webkit.CookieManager.Instance.GetCookie(url);

			// No cookies stored for this URL means no navigated event and no back or forward state
			// update for this page.
			if (cookie == null)
			{
				return;
			}
			var sysCookies = new CookieCollection();

			//Cookieの解析　：を;で分割してkey、値のペアを取得
			var cookies = cookie.Split(';');
			// Android joins the cookies with "; ". Only the first '=' splits a field, and a field
			// without '=' is a cookie with an empty value.
			foreach (var cookieField in cookies)
			{
				var pair = cookieField.Trim().Split(new[] { '=' }, 2);

				// Anything from the first ':' in the name onward is dropped, so "a:b=1" becomes
				// the name "a" with value "1".
				if (pair[0].Contains(":"))
				{
					pair[0] = pair[0].Substring(0, pair[0].IndexOf(":"));
				}
				sysCookies.Add(new System.Net.Cookie { Name = pair[0], Value = pair.Length > 1 ? pair[1] : "" });
			}

			WebBackForwardList history = view.CopyBackForwardList();
			int currentIndex = history.CurrentIndex;
			// Index 0 is the first history entry, so going back needs an index of at least 1.
			// Going forward needs an entry after the current one.
			ShareVariableBank.CanGoBack = currentIndex >= 1;
			ShareVariableBank.CanGoForward = currentIndex < history.Size - 1;

			var eventArgs = new CookieNavigatedEventArgs()
			{
				Cookies = sysCookies,
				Url = url
			};
			this._cookieWebView.OnNavigated(eventArgs);

		}   
	}
}
