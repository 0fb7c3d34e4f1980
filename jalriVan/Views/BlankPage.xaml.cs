/*
 * Content page with no behavior beyond loading its XAML layout.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlankPage : ContentPage
    {
        public BlankPage()
        {
            InitializeComponent();
        }
    }
}
