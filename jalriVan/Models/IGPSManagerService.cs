namespace jalriVan.Models
{
    /// <summary>
    /// Android 位置情報許可チェックサービス
    /// </summary>
    // PCL 向け
    public interface IGPSManagerService
    {
         /// <summary>
         /// Returns whether location services are switched on.
         /// </summary>
         bool CheckGPSEnable();
    }
}
