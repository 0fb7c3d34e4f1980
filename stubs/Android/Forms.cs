// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity, the
// renderers), run headless: Device's platform services on the phone's main thread, pages laid out
// at a 360x640 screen, appearing and disappearing as Android sends them, modal navigation,
// alerts and action sheets as the phone's dialogs, and a renderer made for each element of a
// shown page that an [assembly: ExportRenderer] names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using AndroidStub;
using SkiaSharp;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResources>();
            Platform.Android.Platform.RegisterRenderers();
        }
    }

    /// <summary>Names the renderer for an element type: the element first, its renderer second.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            Element = handler;
            Renderer = target;
        }

        internal Type Element { get; }
        internal Type Renderer { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class FormsAppCompatActivity : Activity
    {
        Application application;
        Platform platform;
        bool started;
        bool restarted;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            platform = new Platform(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (restarted)
            {
                application?.SendResume();
            }
            else if (!started)
            {
                application?.SendStart();
            }
            started = true;
            restarted = false;
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            restarted = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            platform?.OnResumed();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (platform != null && platform.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    public sealed class Platform : INavigation
    {
        /// <summary>
        /// The screen is fixed at 360 by 640 units whatever the device, where Xamarin.Forms on
        /// Android reads the display's real size.
        /// </summary>
        public const double ScreenWidth = 360;
        public const double ScreenHeight = 640;

        static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Made = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        readonly global::Android.Content.Context context;
        readonly Application application;
        readonly List<Page> modals = new List<Page>();
        bool mainAppeared;
        bool shown;

        /// <summary>The platform of the running app; the phone reads its screen through it.</summary>
        public static Platform Current { get; private set; }

        internal Platform(global::Android.Content.Context context, Application application)
        {
            Current = this;
            this.context = context;
            this.application = application;
            application.NavigationProxy.Inner = this;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, arguments) => ShowAlert(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, arguments) => ShowActionSheet(arguments));

            var main = application.MainPage;
            main.Appearing += (sender, e) => mainAppeared = true;
            main.Disappearing += (sender, e) => mainAppeared = false;
            if (main is MultiPage<Page> tabs)
            {
                tabs.CurrentPageChanged += (sender, e) => World.Post(ShowCurrentTab);
            }
            Show(main);
        }

        public Page MainPage => application.MainPage;

        public IReadOnlyList<Page> ModalStack => modals;

        /// <summary>The page in front: the top modal page, else the main page.</summary>
        public Page TopPage => modals.Count > 0 ? modals[modals.Count - 1] : MainPage;

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            Made.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void RegisterRenderers()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (ExportRendererAttribute export in assembly.GetCustomAttributes(typeof(ExportRendererAttribute), false))
                {
                    Renderers[export.Element] = export.Renderer;
                }
            }
        }

        /// <summary>The main page appears once the activity first resumes, as its view attaches.</summary>
        internal void OnResumed()
        {
            if (shown)
            {
                return;
            }
            shown = true;
            World.Post(() => MainPage.SendAppearing());
        }

        internal bool SendBackButtonPressed() => TopPage.SendBackButtonPressed();

        /// <summary>
        /// The animated flag is ignored here, and the page is shown and made to appear with no
        /// transition.
        /// </summary>
        public async Task PushModalAsync(Page modal, bool animated)
        {
            TopPage.SendDisappearing();
            modals.Add(modal);
            Show(modal);
            // Shown on a later turn of the main thread, as after Android's presentation.
            await Task.Yield();
            if (TopPage == modal)
            {
                modal.SendAppearing();
            }
        }

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        /// <summary>Takes the page off the stack at once; the task ends on a later turn.</summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            modal.SendDisappearing();
            var popped = new TaskCompletionSource<Page>();
            World.Post(() =>
            {
                popped.TrySetResult(modal);
                TopPage.SendAppearing();
            });
            return popped.Task;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        // As on Android, only modal navigation is served without a NavigationPage.
        public IReadOnlyList<Page> NavigationStack => new List<Page>();
        public void InsertPageBefore(Page page, Page before) => throw Unsupported();
        public Task<Page> PopAsync() => throw Unsupported();
        public Task<Page> PopAsync(bool animated) => throw Unsupported();
        public Task PopToRootAsync() => throw Unsupported();
        public Task PopToRootAsync(bool animated) => throw Unsupported();
        public Task PushAsync(Page page) => throw Unsupported();
        public Task PushAsync(Page page, bool animated) => throw Unsupported();
        public void RemovePage(Page page) => throw Unsupported();

        static Exception Unsupported() =>
            new InvalidOperationException("This navigation is not supported globally on Android, please use a NavigationPage.");

        /// <summary>A change of tab: the other tabs disappear and the current one appears.</summary>
        void ShowCurrentTab()
        {
            if (!(MainPage is MultiPage<Page> tabs) || modals.Count > 0 || !mainAppeared)
            {
                return;
            }
            foreach (var child in tabs.Children.Where(child => child != tabs.CurrentPage))
            {
                child.SendDisappearing();
            }
            tabs.CurrentPage?.SendAppearing();
        }

        void Show(Page page)
        {
            if (!page.IsPlatformEnabled)
            {
                page.DescendantAdded += (sender, e) => MakeRenderers(e.Element);
            }
            MakeRenderers(page);
            page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
        }

        /// <summary>Each element gets its platform side, and a renderer when one is exported for it.</summary>
        void MakeRenderers(Element element)
        {
            if (element is VisualElement view && !view.IsPlatformEnabled)
            {
                view.IsPlatformEnabled = true;
                for (var type = view.GetType(); type != null; type = type.BaseType)
                {
                    if (Renderers.TryGetValue(type, out var rendererType))
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, context);
                        Made.Add(view, renderer);
                        renderer.SetElement(view);
                        break;
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                MakeRenderers(child);
            }
        }

        static void ShowAlert(AlertArguments arguments)
        {
            var dialog = new Dialog { Title = arguments.Title, Message = arguments.Message, Cancel = () => arguments.SetResult(false) };
            if (arguments.Accept != null)
            {
                dialog.Buttons.Add(new KeyValuePair<string, Action>(arguments.Accept, () => arguments.SetResult(true)));
            }
            dialog.Buttons.Add(new KeyValuePair<string, Action>(arguments.Cancel, () => arguments.SetResult(false)));
            dialog.Show();
        }

        static void ShowActionSheet(ActionSheetArguments arguments)
        {
            var dialog = new Dialog { Title = arguments.Title, Cancel = () => arguments.SetResult(null) };
            var buttons = arguments.Buttons.Concat(new[] { arguments.Destruction, arguments.Cancel }).Where(text => text != null);
            foreach (var text in buttons)
            {
                dialog.Buttons.Add(new KeyValuePair<string, Action>(text, () => arguments.SetResult(text)));
            }
            dialog.Show();
        }
    }

    public class WebViewRenderer : IVisualElementRenderer, IWebViewDelegate
    {
        public WebViewRenderer(global::Android.Content.Context context)
        {
            Context = context;
        }

        protected global::Android.Content.Context Context { get; }

        public WebView Element { get; private set; }

        public global::Android.Webkit.WebView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (WebView)element;
            OnElementChanged(new ElementChangedEventArgs<WebView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (Control == null)
            {
                Control = new global::Android.Webkit.WebView(Context);
                Control.SetWebViewClient(new global::Android.Webkit.WebViewClient());
            }
            if (e.OldElement != null)
            {
                var old = (IWebViewController)e.OldElement;
                old.GoBackRequested -= OnGoBackRequested;
                old.GoForwardRequested -= OnGoForwardRequested;
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            if (e.NewElement != null)
            {
                var controller = (IWebViewController)e.NewElement;
                controller.GoBackRequested += OnGoBackRequested;
                controller.GoForwardRequested += OnGoForwardRequested;
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
                Element.Source?.Load(this);
            }
        }

        public void LoadUrl(string url) => Control.LoadUrl(url);

        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Element.Source?.Load(this);
            }
        }

        void OnGoBackRequested(object sender, EventArgs e)
        {
            if (Control.CanGoBack())
            {
                Control.GoBack();
            }
            UpdateCanGoBackForward();
        }

        void OnGoForwardRequested(object sender, EventArgs e)
        {
            if (Control.CanGoForward())
            {
                Control.GoForward();
            }
            UpdateCanGoBackForward();
        }

        void UpdateCanGoBackForward()
        {
            var controller = (IWebViewController)Element;
            controller.CanGoBack = Control.CanGoBack();
            controller.CanGoForward = Control.CanGoForward();
        }
    }

    sealed class ScreenInfo : DeviceInfo
    {
        public ScreenInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// The density is fixed at 3, so the pixel size is always 360 × 3 by 640 × 3, that is 1080
        /// by 1920, while Android takes both from the display.
        /// </summary>
        public override Size PixelScreenSize => new Size(Platform.ScreenWidth * ScalingFactor, Platform.ScreenHeight * ScalingFactor);
        public override Size ScaledScreenSize => new Size(Platform.ScreenWidth, Platform.ScreenHeight);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty, so Device.Styles keys such as TitleStyle find nothing, unlike
        /// Xamarin.Forms on Android, which supplies those styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class FrameTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => World.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The app's isolated store: a folder in its data folder.</summary>
    sealed class AppStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".isolated", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => Thread.CurrentThread != World.Looper.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light, unlike Android, where the theme follows the system's dark mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => World.Post(action);

        public Ticker CreateTicker() => new FrameTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Android's sizes, in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default:
                    return typeof(InputView).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas Xamarin.Forms on Android looks the name up
        /// among the platform's colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        public void OpenUriAction(Uri uri) =>
            World.Activity?.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => World.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => World.Activity?.Finish();

        /// <summary>What Android's views would measure: text by its characters, images by their pixels.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated from text and image data rather than measured by native views as
            // on Android; any other element asks for 40 by 40.
            switch (view)
            {
                case Label label:
                    return TextSize(label.Text, label.FontSize, widthConstraint, 0, 0);
                case Button button:
                    return TextSize(button.Text, button.FontSize, widthConstraint, 32, 48);
                case Editor editor:
                    return TextSize(editor.Text, editor.FontSize, widthConstraint, 16, 48);
                case Entry entry:
                    return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 200 : widthConstraint, 48));
                case Image image:
                    return new SizeRequest(PictureSize(image.Source as FileImageSource));
                default:
                    return new SizeRequest(new Size(40, 40));
            }
        }

        static SizeRequest TextSize(string text, double fontSize, double widthConstraint, double padding, double minimumHeight)
        {
            // Each character below U+2E80 counts as 0.55 of the font size and any other character
            // as a full one. A Button "Hi" at size 14 is 2 × 7.7 + 32 = 47.4 wide and max(48, 16.8
            // + 16) = 48 high. A Label 100 wide in a 50-wide constraint gains ceil(100 / 50) − 1 =
            // 1 line and is clamped to 50.
            double width = (text ?? "").Sum(c => c < 0x2E80 ? fontSize * 0.55 : fontSize) + padding;
            int lines = 1 + (text ?? "").Count(c => c == '\n');
            if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > padding)
            {
                lines += (int)Math.Ceiling(width / widthConstraint) - 1;
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, Math.Max(minimumHeight, lines * fontSize * 1.2 + padding / 2)));
        }

        /// <summary>A file's pixels, or a drawable of the app's Resources folder.</summary>
        static Size PictureSize(FileImageSource source)
        {
            string file = source?.File;
            if (string.IsNullOrEmpty(file))
            {
                return Size.Zero;
            }
            if (!Path.IsPathRooted(file))
            {
                // A relative name is looked up as a file in Resources/drawable under the app's
                // base folder, where Android resolves it as a drawable resource; a missing or
                // unreadable file measures zero.
                file = Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", file);
            }
            using (var codec = File.Exists(file) ? SKCodec.Create(file) : null)
            {
                return codec == null ? Size.Zero : new Size(codec.Info.Width, codec.Info.Height);
            }
        }
    }
}
