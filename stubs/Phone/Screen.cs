// stubs/Phone: the phone's screen read as text lines, each with the names a touch can use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidStub;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    static class Screen
    {
        public sealed class Item
        {
            public string Line;
            public List<string> Names = new List<string>();
            public bool Enabled = true;
            public Action Tap;
            public Action<string> Input;
            public View Pan;
        }

        /// <summary>What the phone shows, top to bottom; under an open dialog nothing else takes a touch.</summary>
        public static List<Item> Read()
        {
            var items = new List<Item>();
            if (World.Activity == null)
            {
                items.Add(new Item { Line = "(the app is closed)" });
            }
            else if (World.Top != null)
            {
                SystemScreen(World.Top, items);
            }
            else if (Platform.Current != null)
            {
                Page(Platform.Current.TopPage, items);
            }
            if (World.Dialogs.Count > 0)
            {
                items.ForEach(item => item.Enabled = false);
            }
            foreach (var dialog in World.Dialogs)
            {
                Dialog(dialog, dialog == World.Dialogs.Last(), items);
            }
            if (World.Toast != null && DateTime.Now < World.ToastUntil)
            {
                items.Add(new Item { Line = "toast " + World.Toast.Text });
            }
            return items;
        }

        static void SystemScreen(SystemActivity top, List<Item> items)
        {
            var target = top.Intent.Target;
            if (target?.Action == Intent.ActionGetContent)
            {
                items.Add(new Item { Line = "chooser " + top.Intent.Title });
                foreach (var file in World.GalleryOffers)
                {
                    items.Add(new Item { Line = "photo " + Path.GetFileName(file), Names = { Path.GetFileName(file) }, Tap = () => World.Pick(new[] { file }) });
                }
                return;
            }
            items.Add(new Item { Line = "system " + top.Intent.Action + (top.Intent.Data == null ? "" : " " + top.Intent.Data) });
        }

        static void Dialog(Android.App.Dialog dialog, bool top, List<Item> items)
        {
            if (dialog is ProgressDialog)
            {
                items.Add(new Item { Line = "loading " + dialog.Message });
                return;
            }
            items.Add(new Item { Line = "alert " + dialog.Title });
            items.AddRange((dialog.Message ?? "").Split('\n').Where(l => l.Length > 0).Select(l => new Item { Line = "  " + l }));
            foreach (var button in dialog.Buttons)
            {
                items.Add(new Item
                {
                    Line = "  button " + button.Key,
                    Names = { button.Key },
                    Enabled = top,
                    Tap = () =>
                    {
                        dialog.Dismiss();
                        button.Value();
                    },
                });
            }
        }

        static void Page(Page page, List<Item> items)
        {
            if (page is MultiPage<Page> tabs)
            {
                items.Add(new Item
                {
                    Line = "tabs: " + string.Join(" | ", tabs.Children.Select(child =>
                        (child == tabs.CurrentPage ? "[" + child.Title + "]" : child.Title) + (child.IsEnabled ? "" : " (disabled)"))),
                });
                foreach (var child in tabs.Children)
                {
                    items.Add(new Item { Names = { child.Title }, Tap = () => tabs.CurrentPage = child });
                }
                page = tabs.CurrentPage;
            }
            items.Add(new Item { Line = "page: " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) });
            string label = null;
            Walk(page, items, ref label);
        }

        static void Walk(Element element, List<Item> items, ref string label)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Button button:
                    items.Add(new Item { Line = "button " + button.Text + Disabled(button), Names = { button.Text }, Enabled = button.IsEnabled, Tap = button.SendClicked });
                    return;
                case Label text:
                    label = text.Text ?? text.FormattedText?.ToString();
                    var tap = TapOf(text);
                    items.Add(new Item { Line = "label " + label?.Replace("\n", " / ") + (tap == null ? "" : " [tap]"), Names = { label }, Tap = tap });
                    return;
                case Entry entry:
                    string shown = string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.IsPassword ? new string('●', entry.Text.Length) : entry.Text;
                    items.Add(new Item { Line = "entry " + label + ": " + shown + Disabled(entry), Names = { label, entry.Placeholder, "entry" }, Enabled = entry.IsEnabled && !entry.IsReadOnly, Input = value => entry.Text = value });
                    return;
                case Editor editor:
                    items.Add(new Item { Line = "editor: " + editor.Text, Names = { "editor" }, Enabled = editor.IsEnabled && !editor.IsReadOnly, Input = value => editor.Text = value });
                    return;
                case Image image:
                    Picture(image, items);
                    return;
                case ListView list:
                    Rows(list, items);
                    return;
                case WebView web:
                    Web(web, items);
                    return;
                case Layout area when area.GestureRecognizers.OfType<PanGestureRecognizer>().Any():
                    var bounds = OnScreen(area);
                    items.Add(new Item { Line = string.Format("area [drag] at {0:0},{1:0} {2:0}x{3:0}", bounds.X, bounds.Y, bounds.Width, bounds.Height), Names = { "area" }, Pan = area });
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, items, ref label);
            }
        }

        static string Disabled(VisualElement view) => view.IsEnabled ? "" : " (disabled)";

        /// <summary>A tap on the view goes to the nearest tap gesture on it or on what holds it.</summary>
        static Action TapOf(View view)
        {
            for (Element e = view; e is View holder; e = e.Parent)
            {
                var tap = holder.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    return () => tap.SendTapped(holder);
                }
            }
            return null;
        }

        static void Picture(Image image, List<Item> items)
        {
            var tap = image.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            bool pan = image.GestureRecognizers.OfType<PanGestureRecognizer>().Any();
            string file = (image.Source as FileImageSource)?.File;
            if (file == null || (tap == null && !pan))
            {
                return;
            }
            string name = Path.GetFileName(file);
            string size = "";
            if (File.Exists(file))
            {
                using (var codec = SKCodec.Create(file))
                {
                    size = codec == null ? "" : " " + codec.Info.Width + "x" + codec.Info.Height;
                }
            }
            var where = OnScreen(image);
            items.Add(new Item
            {
                Line = "image " + name + size + (tap != null ? " [tap]" : "") + (pan ? string.Format(" [drag] at {0:0},{1:0}", where.X, where.Y) : ""),
                Names = { name },
                Enabled = image.IsEnabled,
                Tap = tap == null ? (Action)null : () => tap.SendTapped(image),
                Pan = pan ? image : null,
            });
        }

        static Rectangle OnScreen(View view)
        {
            var where = view.Bounds;
            for (var e = view.Parent as VisualElement; e != null; e = e.Parent as VisualElement)
            {
                where.X += e.X;
                where.Y += e.Y;
            }
            return where;
        }

        static void Rows(ListView list, List<Item> items)
        {
            int index = 0;
            foreach (var row in list.ItemsSource ?? new object[0])
            {
                var cell = (Cell)list.ItemTemplate.CreateContent();
                cell.BindingContext = row;
                string text = (cell as TextCell)?.Text ?? row.ToString();
                int at = index++;
                items.Add(new Item
                {
                    Line = "row " + text + (row == list.SelectedItem ? " (selected)" : ""),
                    Names = { text },
                    Enabled = list.IsEnabled,
                    Tap = () => list.NotifyRowTapped(at, cell),
                });
            }
        }

        static void Web(WebView web, List<Item> items)
        {
            var control = (Platform.GetRenderer(web) as WebViewRenderer)?.Control;
            items.Add(new Item { Line = "web " + control?.Url });
            if (control == null)
            {
                return;
            }
            items.AddRange(control.Lines.Select(line => new Item { Line = "  " + line }));
            foreach (var link in control.Links)
            {
                items.Add(new Item { Line = "  link " + link.Key, Names = { link.Key }, Tap = () => control.Click(link.Value) });
            }
        }
    }
}
