/*
 * Renders CookieWebView on Android with the Forms WebView renderer. On first attachment it gives
 * the native WebView a CookieWebViewClient, which reports each page start and finish back to that
 * element.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using jalriVan.Models;

[assembly: Xamarin.Forms.ExportRenderer(typeof(jalriVan.Models.CookieWebView), typeof(jalriVan.Droid.CookieWebViewRenderer))]
namespace jalriVan.Droid
{
	public class CookieWebViewRenderer: WebViewRenderer
	{
		public CookieWebViewRenderer(Context context): base(context)
		{
		}
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement == null)
			{
				Control.SetWebViewClient(new CookieWebViewClient(this.CookieWebView));
			}
		}
		public CookieWebView CookieWebView
		{
			get { return this.Element as CookieWebView; }
		}
	}
}
