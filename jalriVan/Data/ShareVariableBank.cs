/*
 * Holds app-wide state in static members that pages read and write directly: launch status, the
 * sender being edited or kept, screen size, selected images, QR text and web view history flags.
 */
using jalriVan.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;

namespace jalriVan.Data
{
    public class ShareVariableBank
    {
        public enum LaunchStatusEnum { Default, YYYLaunch, XXXLaunch, LaunchFinished }

        public static LaunchStatusEnum LaunchStatus { get; set; } = LaunchStatusEnum.Default;

        public static bool IsSenderAutoSet { get; set; } = false;

        public static Models.Sender EditSender { get; set; }

        public static Models.Sender KeepingSender { get; set; }

        public static double ScreenWidth { get; set; } = 0;

        public static double ScreenHeight { get; set; } = 0;

        /// <summary>
        /// SenderPath is computed once, when the class is first used, as a SelectedSender.txt file
        /// in local application data.
        /// </summary>
        public static string SenderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelectedSender.txt");

        /// <summary>
        /// The field is readonly but its contents can change, and ObservableCollection raises
        /// change notifications that bound views can follow.
        /// </summary>
        public static readonly ObservableCollection<SelectedImage> SelectedImages = new ObservableCollection<SelectedImage>();

        // QR 

        public static string QRText { get; set; }

        // スキャンURLで起動 

        /// <summary> スキャンURLで起動 </summary>
        public static bool IsURLLaunch = false;

        // トリミングまで複数回タップ状態継続 

        /// <summary> トリミングか終了するまで複数回タップ状態継続 </summary>
        public static bool MultiTapUntilCrop = false;

        // WebView History 

        /// <summary> Back </summary>
        public static bool CanGoBack = false;

        /// <summary> Forward </summary>
        public static bool CanGoForward = true;//True
    }
}
