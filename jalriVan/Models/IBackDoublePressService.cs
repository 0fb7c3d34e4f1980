using jalriVan.Views;

namespace jalriVan.Models
{
    /// <summary>
    /// Android 戻るボタン連続チェックサービス
    /// </summary>
    // PCL 向け
    public interface IBackDoublePressService
    {
         /// <summary>
         /// Implemented on each platform and called when the back button is pressed.
         /// </summary>
         void BackButtonTapped();
    }
}
