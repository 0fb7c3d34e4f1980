// Stand-in for ZXing.Net.Mobile.Forms: while scanning, the view decodes what the phone's camera
// sees with ZXing.Net and raises OnScanResult on the scanner's own thread, then waits the
// continuous-scan delay before it reads again.
using System;
using System.IO;
using System.Threading.Tasks;
using AndroidStub;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    /// <summary>
    /// Holds only three of the library's scanning options; the library's class has more, such as
    /// PossibleFormats, which code built against this stub cannot set.
    /// </summary>
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? TryInverted { get; set; }
        public bool? TryHarder { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        /// <summary>
        /// These waits are fixed here, while the library takes them from the options'
        /// DelayBetweenContinuousScans and DelayBetweenAnalyzingFrames.
        /// </summary>
        const int ContinuousScanDelay = 1000;
        const int FrameInterval = 200;

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (view, oldValue, newValue) => { if ((bool)newValue) ((ZXingScannerView)view).Scan(); });

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        async void Scan()
        {
            var reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = Options.TryHarder ?? false;
            reader.Options.TryInverted = Options.TryInverted ?? false;
            reader.AutoRotate = Options.AutoRotate ?? false;
            while (IsScanning)
            {
                string seen = World.CameraSees;
                if (IsAnalyzing && seen != null)
                {
                    var result = await Task.Run(() => Decode(reader, seen));
                    if (result != null && IsScanning && IsAnalyzing)
                    {
                        var handler = OnScanResult;
                        await Task.Run(() => handler?.Invoke(result));
                        await Task.Delay(ContinuousScanDelay);
                        continue;
                    }
                }
                await Task.Delay(FrameInterval);
            }
        }

        static Result Decode(BarcodeReaderGeneric reader, string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            using (var codec = SKCodec.Create(file))
            using (var bitmap = codec == null ? null : SKBitmap.Decode(codec, codec.Info.WithColorType(SKColorType.Bgra8888).WithAlphaType(SKAlphaType.Premul)))
            {
                if (bitmap == null)
                {
                    return null;
                }
                var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                return reader.Decode(source);
            }
        }
    }

    /// <summary>The scanner's overlay: drawn over the camera's picture, it holds nothing to touch.</summary>
    public class ZXingDefaultOverlay : Grid { }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        /// <summary>Keeps the scanner's renderer in a linked build; the headless view needs none.</summary>
        public static void Init() { }
    }
}
