/*
 * One chosen image: the paths of its shrunk copy and thumbnail plus a comment.
 * ShrinkAndThumbnailAsync creates it, RemoveImage deletes its files, and DataUpload sends
 * ImagePath and Comment.
 */
namespace jalriVan.Models
{
    public class SelectedImage
    {
        public SelectedImage() { }

        //縮小済み画像のパス、サムネイル画像のパスをセットする
        public SelectedImage(string ImagePath, string ThumbnailPath)
        {
            this.ImagePath = ImagePath;
            this.ThumbnailPath = ThumbnailPath;
        }

        //縮小済み画像のパス
        public string ImagePath { get; set; }

        //サムネイル画像のパス
        public string ThumbnailPath { get; set; }

        /// <summary>
        /// Sent as commentdo[i] on upload and must not be null by then.
        /// </summary>
        public string Comment { get; set; }
    }
}
