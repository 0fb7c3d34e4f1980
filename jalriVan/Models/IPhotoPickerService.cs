/*
 * Declares an asynchronous service that yields a list of image URIs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace jalriVan.Models
{
    public interface IPhotoPickerService
    {
        Task<List<System.Uri>> GetImagePathAsync();
    }
}
