/*
 * Declares a service that maps an image file path to a string.
 */
namespace jalriVan.Models
{
    public interface IExifRotateService
    {
        string ExifRotation(string FilePath);
    }
}
