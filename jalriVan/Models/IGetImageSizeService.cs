/*
 * Declares an asynchronous service that returns the Size for an image source string.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace jalriVan.Models
{
    public interface IGetImageSizeService
    {
        Task<Size> GetImageSize(string imageSource);
    }
}
