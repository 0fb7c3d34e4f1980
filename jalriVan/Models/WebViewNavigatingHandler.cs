/*
 * Declares the handler signature taking a sender object and CookieNavigationEventArgs.
 */
namespace jalriVan.Models
{
    public delegate void WebViewNavigatingHandler(object sender, CookieNavigationEventArgs args);
}
