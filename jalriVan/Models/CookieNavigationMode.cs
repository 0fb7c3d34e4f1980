/*
 * Lists five navigation kinds: back, forward, new, refresh and reset.
 */
namespace jalriVan.Models
{
    public enum CookieNavigationMode
    {
        Back,
        Forward,
        New,
        Refresh,
        Reset
    }
}
