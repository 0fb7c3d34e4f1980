/*
 * Shows a web view that opens the given logon URL and, once a loaded page's URL contains "Logon",
 * loads the forward URL in its place. The toolbar is added at runtime, and the web view's
 * navigation events drive the state of the back and forward buttons. The hardware back button and
 * the on-screen buttons share one back routine, so both step back through web history instead of
 * closing the page. The latest instance is kept in a static field.
 */
using Plugin.Media.Abstractions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalriVan.Data;
using Xamarin.Essentials;
using jalriVan.Models;
using System.Threading.Tasks;

using System.Net.Http;
using Acr.UserDialogs;
using Plugin.ImageEdit;
using Plugin.Media;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrivovoWebPage : ContentPage
    {
        readonly string forwardUrl;
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently built page.
        /// </summary>
        public static BrivovoWebPage Instance;
        /// <summary>
        /// Makes the link handler act only on the first click for the page's lifetime.
        /// </summary>
        private bool isClicked = false;
        public BrivovoWebPage(string logonUrl , string forwardUrl , string headerTitle)
        {
            InitializeComponent();

            CustomToolBar customToolBar = new CustomToolBar(Color.Azure, headerTitle , "終了" , CustomToolBar.ORDER_QUIT_WEB_WINDOW);
            // Inserting at index 0 puts the toolbar ahead of the grid's children declared in XAML.
            maingrid.Children.Insert(0, customToolBar);

            brivoVoWebView.Navigated += BrivoVoWebView_Navigated;
            brivoVoWebView.Navigating += BrivoVoWebView_Navigating;
            brivoVoWebView.LinkClicked += BrivoVoWebView_LinkClicked;
            brivoVoWebView.Source = logonUrl;
            this.forwardUrl = forwardUrl;
            Instance = this;
        }
        private void BrivoVoWebView_LinkClicked(object sender, EventArgs e)
        {
            if (isClicked)
                return;

            isClicked = true;
            // Takes the last path segment; for example "a/b/42" splits into three parts and yields
            // "42".
            var array = (sender as CookieWebView).NavigationUrl.Split('/');
            var kiosk = array[array.Length - 1];
        }
        private void BrivoVoWebView_Navigating(object sender, CookieNavigationEventArgs args)
        {
            Console.WriteLine("navigating!");
        }
        private void BrivoVoWebView_Navigated(object sender, CookieNavigatedEventArgs e)
        {
            backButton.IsEnabled = ShareVariableBank.CanGoBack;
            forwardButton.IsEnabled = ShareVariableBank.CanGoForward;

            // The match is case-sensitive and may fall anywhere in the URL.
            if (e.Url.Contains("Logon"))
            {
                brivoVoWebView.Source = forwardUrl;
            }
        }
        protected override bool OnBackButtonPressed()
        {
            backButtonPressed();
            // Returning true consumes the press, so the page stays open.
            return true;
        }
        public void backButtonPressed()
        {
            brivoVoWebView.GoBack();
            // The back button is disabled once the web view reports no further history.
            if (!brivoVoWebView.CanGoBack) backButton.IsEnabled = false;
        }
        public async Task OpenBrowser(Uri uri)
        {
            // Opens supplied URI in browser
            await Xamarin.Essentials.Browser.OpenAsync(uri);
        }

        void BackButton_Clicked(System.Object sender, System.EventArgs e)
        {
            backButtonPressed();
        }

        void ForwardButton_Clicked(System.Object sender, System.EventArgs e)
        {
            brivoVoWebView.GoForward();
            if (!brivoVoWebView.CanGoForward) forwardButton.IsEnabled = false;
        }
    }
}
