/*
 * A toolbar view with a coloured background, a title and one button, which a click sends to an
 * action on app-wide pages chosen by an order code set at construction.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomToolBar : ContentView
    {
        public CustomToolBar(Color CustomBackGroundColor, string TitleText)
        {
            InitializeComponent();

            this.toolbar.BackgroundColor = CustomBackGroundColor;
            this.titletext.Text = TitleText;

            // The right margin equals the button's width plus its horizontal margins, so the title
            // keeps the room the hidden button would take.
            this.titletext.Margin = new Thickness(0, 0, toolbtn.WidthRequest + toolbtn.Margin.HorizontalThickness, 0);

            this.toolbtn.IsVisible = false;
        }

        /// <summary>
        /// Order codes choose what a click does; 4 has no case and, like any unknown value, does
        /// nothing.
        /// </summary>
        public const int ORDER_DATA_UPLOAD = 1;
        public const int ORDER_DELETE_COMPLETE = 2;
        public const int ORDER_QUIT_MODAL_WINDOW = 3;
        public const int ORDER_QUIT_COMMENT = 4;
        public const int ORDER_GO_BACK_HISTORY = 5;
        public const int ORDER_QUIT_WEB_WINDOW = 6;

        public CustomToolBar(Color CustomBackGroundColor, string TitleText, string ButtonText, int Order)
        {
            InitializeComponent();

            this.toolbar.BackgroundColor = CustomBackGroundColor;
            this.titletext.Text = TitleText;
            this.toolbtn.Text = ButtonText;

            // Kept for the click handler; the title-only constructor leaves this at 0, which lands
            // in the default case.
            this.ButtonOrder = Order;
        }

        public void ToolBtnSetEnable(bool EnableStatus)
        {
            this.toolbtn.IsEnabled = EnableStatus;
        }

        readonly int ButtonOrder;
        private async void OnToolbarButtonClicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            // Disabling stops repeat clicks; only the upload case is awaited, so for the others
            // the button is re-enabled right after their action starts.
            btn.IsEnabled = false;

            switch (ButtonOrder)
            {
                case ORDER_DATA_UPLOAD:
                    await App.Select.ClickedUploadButton();
                    break;
                case ORDER_DELETE_COMPLETE:
                    // Moves the main container to the page holding App.Select, found by its index
                    // among its children.
                    App.Main.CurrentPageMove(App.Main.Children.IndexOf(App.Select));
                    break;
                case ORDER_QUIT_MODAL_WINDOW:
                    App.ScanPage.QuitWindowAsync();
                    break;

                case ORDER_GO_BACK_HISTORY:
                    BrivovoWebPage.Instance.backButtonPressed();
                    break;
                case ORDER_QUIT_WEB_WINDOW:
                    BrivovoWebPage.Instance.Navigation.PopModalAsync();
                    break;
                default:
                    break;
            }

            btn.IsEnabled = true;
        }
    }
}
