namespace jalriVan.Models
{
    /// <summary> IImageService Base </summary>
    public interface IImageService
    {
        /// <summary>
        /// Opens the device image gallery.
        /// </summary>
        void ShowImageGallery();
    }
}
