/*
 * Declares the handler signature taking a sender object and CookieNavigatedEventArgs.
 */
namespace jalriVan.Models
{
    public delegate void WebViewNavigatedHandler(object sender, CookieNavigatedEventArgs args);
}
