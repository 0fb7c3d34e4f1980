/*
 * Sets up the application: it builds the tabbed MainPage, keeps a static handle to itself, and
 * lazily opens the sender database file in local app data. On start it calls
 * AppUtils.RemoveAllImage. On resume it runs MainPage's launch routine again if that routine has
 * not yet run.
 */
using System;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalriVan.Data;
using jalriVan.Models;
using jalriVan.Views;

namespace jalriVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static App Instance;
        static SenderDatabase database;

        /// <summary>
        /// Created on the first read and reused after that, so every caller shares one
        /// SenderDatabase.
        /// </summary>
        public static SenderDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new SenderDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Senders.db3"));
                }
                return database;
            }
        }

        public static ImageSelect Select { get; set; }
        public static ImageDelete Delete { get; set; }
        public static SenderManage Manage { get; set; }
        public static QRScanPage ScanPage { get; set; }
        public static MainPage Main {get; set;}

        
        public App()
        {
            InitializeComponent();

            // The MainPage constructor sets App.Main, so Main is non-null by the time OnResume
            // reads it.
            MainPage = new MainPage();

            Instance = this;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            AppUtils.RemoveAllImage();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            if (Main.IsLaunching)
            {
                Main.Launching();
            }
        }
    }
}
