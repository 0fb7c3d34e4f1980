/*
 * Declares an asynchronous camera permission request whose task yields a bool.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace jalriVan.Models
{
    public interface IRequestPermissionService
    {
         Task<bool> RequestCameraPermission();
    }
}
