/*
 * Root tabbed page that registers itself as App.Main and picks the starting tab once, from
 * ShareVariableBank.LaunchStatus. It also keeps the user off disabled tabs by switching back to
 * the last enabled tab. The CHILDREN_ constants are indexes into Children in XAML order.
 */
using Xamarin.Forms.Xaml;
using jalriVan.Data;
using jalriVan.Views;
using Xamarin.Forms;
using System.ComponentModel;

namespace jalriVan
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public const int CHILDREN_SENDER_MANAGE = 0;
        public const int CHILDREN_IMAGE_SELECT = 1;
        public const int CHILDREN_IMAGE_DELETE = 2;

        Page _lastKnownPage;
        public bool IsLaunching = true;

        public MainPage()
        {
            InitializeComponent();
            App.Main = this;   
        }

        public void CurrentPageMove (int PageNumber)
        {
            base.CurrentPage = Children[PageNumber];
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (IsLaunching)
            {
                Launching();
            }
        }

        /// <summary>
        /// Setting CurrentPage back runs this override again, and because the restored page is
        /// enabled, that second pass only records it.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            if (CurrentPage.IsEnabled)
            {
                _lastKnownPage = CurrentPage;
            }
            else
            {
                CurrentPage = _lastKnownPage;
            }
        }

        /// <summary>
        /// A finished status opens the image-select tab. XXXLaunch leaves the tab unchanged and
        /// refreshes the sender name and unit on App.Select. Any other status opens sender
        /// management.
        /// </summary>
        public void Launching()
        {
            if (ShareVariableBank.LaunchStatus == ShareVariableBank.LaunchStatusEnum.LaunchFinished)
            {
                CurrentPage = Children[ CHILDREN_IMAGE_SELECT ];
            }
            else if (ShareVariableBank.LaunchStatus == ShareVariableBank.LaunchStatusEnum.XXXLaunch)
            {
                App.Select.SenderNameSet();
                App.Select.RegistUnitSet();
            }
            else 
            {
                CurrentPage = Children[ CHILDREN_SENDER_MANAGE ];
            }
            IsLaunching = false;
        }
    }
}
