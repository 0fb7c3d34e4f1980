/*
 * Shows a read-only recipient field whose control depends on the runtime platform: an Editor
 * inside a bordered, horizontally scrolling frame on iOS, and a plain Entry on Android. The
 * constructor builds the control and sets it as the view's Content, and SetText writes text into
 * it by casting the shared field back to the type chosen for that platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SenderView : ContentView
    {
        /// <summary>
        /// Typed as InputView so one field can hold either control; on any other platform it stays
        /// null, and SetText skips it there too.
        /// </summary>
        readonly InputView SenderNameInput;

        public SenderView()
        {
            InitializeComponent();

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    SenderNameInput = new Editor()
                    {
                        IsReadOnly = true,
                        WidthRequest = 200,
                        Placeholder = "送信先を入力してください",
                    };
                    // Assigned after InitializeComponent, so this replaces any content the XAML
                    // set.
                    this.Content =
                        new Frame
                        {
                            HasShadow = false,
                            Padding = 0,
                            BorderColor = Color.FromRgb(209, 209, 209),
                            Content =
                            new ScrollView
                            {
                                Orientation = ScrollOrientation.Horizontal,
                                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                                HorizontalOptions = LayoutOptions.Start,
                                Content = this.SenderNameInput,
                            }
                        };
                    break;

                case Device.Android:
                    SenderNameInput = new Entry()
                    {
                        IsReadOnly = true,
                        Placeholder = "送信先を入力して下さい",
                    };
                    this.Content = SenderNameInput;
                    break;
            }
        }

        public void SetText(string text)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    (SenderNameInput as Editor).Text = text;
                    // With non-empty text, a width of -1 drops the fixed request and AutoSize lets
                    // the Editor widen with its text inside the ScrollView; null or empty text
                    // restores the fixed 200 width and turns AutoSize off.
                    if (text != null && text.Length > 0)
                    {
                        (SenderNameInput as Editor).WidthRequest = -1;
                        (SenderNameInput as Editor).AutoSize = EditorAutoSizeOption.TextChanges;
                    }
                    else
                    {
                        (SenderNameInput as Editor).WidthRequest = 200;
                        (SenderNameInput as Editor).AutoSize = EditorAutoSizeOption.Disabled;
                    }
                    break;
                // The Entry is the whole Content here, so only its text changes.
                case Device.Android:
                    (SenderNameInput as Entry).Text = text;
                    break;
            }
        }
    }
}
