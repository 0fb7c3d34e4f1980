using jalriVan.Views;

namespace jalriVan.ViewModels
{
    /// <summary>
    /// Orders of the CustomToolBar button, by the page that shows it.
    /// </summary>
    public enum ButtonID
    {
        ButtonQuitScanPage = CustomToolBar.ORDER_QUIT_MODAL_WINDOW
    }
}
