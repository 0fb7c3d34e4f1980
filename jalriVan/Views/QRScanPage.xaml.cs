/*
 * Shows a modal camera barcode scanner under a custom toolbar and passes the first decoded text on
 * through ShareVariableBank.QRText. The page stores itself in App.ScanPage, starts scanning when
 * it appears and stops when it disappears. The first result halts scanning and pops the page on
 * the main thread.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using jalriVan.Data;
using jalriVan.ViewModels;
using ZXing;
using System;

namespace jalriVan.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class QRScanPage : ContentPage
	{
		public QRScanPage ()
		{
			InitializeComponent ();

			// Inserting at index 0 puts the toolbar before the children that maingrid already has.
			CustomToolBar customToolBar = new CustomToolBar (Color.Azure, "QRコード読み取り", "終了", (int)ButtonID.ButtonQuitScanPage);
			maingrid.Children.Insert (0, customToolBar);

			App.ScanPage = this;

			var options = new MobileBarcodeScanningOptions ();
			options.AutoRotate = false;
			options.TryInverted = true;
			options.TryHarder = true;

			zxing.Options = options;
		}

		void Handle_OnScanResult (Result result)
		{
			// Only the first result closes the page; the text stays set until the page below uses it.
			if (jalriVan.Data.ShareVariableBank.QRText != null)
			{
				return;
			}

			Device.BeginInvokeOnMainThread (async () => {

				zxing.IsScanning = false;
				zxing.IsAnalyzing = false;
				await Navigation.PopModalAsync ();

			});

			// The text is set right away, while the pop is only queued, so any result that arrives
			// before the pop runs hits the null check and returns.
			jalriVan.Data.ShareVariableBank.QRText = result.Text;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			zxing.IsScanning = true;
		}

		protected override void OnDisappearing ()
		{
			zxing.IsScanning = false;
			base.OnDisappearing ();
		}

		public void QuitWindowAsync ()
		{
			Navigation.PopModalAsync ();
		}
	}
}
