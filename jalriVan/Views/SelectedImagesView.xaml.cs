/*
 * Keeps a grid of rows in step with ShareVariableBank.SelectedImages. The constructor subscribes
 * ReloadView, which builds one row per added or replaced item and removes or clears rows by index.
 * Each row holds a thumbnail and a comment frame. Tapping the comment pushes CommentEdit and
 * tapping the image pushes ImageCrop, but only while App.Select is the current page. The disable
 * field is shared by all rows and blocks new taps while a push is awaited. SetPlaceHolder shows or
 * clears the placeholder text depending on whether the Select or Delete page is current.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalriVan.Data;
using jalriVan.Models;
using jalriVan.ViewModels;

namespace jalriVan.Views
{
    /// <summary>
    /// 処理対象の画像を表示するView
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectedImagesView : ContentView
    {
        private const string DEFAULT_DESCRIPTION = "(タップしてコメントを入力)";
        private bool disable;
        public static SelectedImagesView Instance;
        public SelectedImagesView()
        {
            InitializeComponent();
			disable = false;
            Instance = this;
            // Rows are only created through this handler, so the child order of gridlayout follows
            // the collection order, which the Remove and Replace cases rely on when they index by
            // OldStartingIndex.
            ShareVariableBank.SelectedImages.CollectionChanged += ReloadView;
        }

        private void ReloadView(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added item becomes a new row appended at the end of gridlayout.
                    foreach (var selected in e.NewItems)
                    {
                        Grid recordGrid = GetRecordGridWithSelectedImage((SelectedImage)selected);
                        gridlayout.Children.Add(recordGrid);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    gridlayout.Children.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var selected in e.NewItems)
                    {
                        Grid replaceGrid = GetRecordGridWithSelectedImage((SelectedImage)selected);
                        gridlayout.Children[e.OldStartingIndex] = replaceGrid;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset is raised by Clear, for example in ContentViewReset, and drops every
                    // row.
                    gridlayout.Children.Clear();
                    break;

            }
        }

        private Grid GetRecordGridWithSelectedImage(SelectedImage selected)
        {
            if (ImageSource.FromFile(selected.ThumbnailPath) == null)
                ShareVariableBank.SelectedImages.Remove(selected);

            Grid recordGrid = new Grid();
            recordGrid.HeightRequest = 100;
			recordGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
			recordGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } );

            Image imageGrid = new Image
            {
                Source = ImageSource.FromFile(selected.ThumbnailPath),
                
            };

            var label = new Label
            {
                FontSize = 16
            };

            // A comment that is null or empty shows the gray placeholder only on the Select page;
            // on any other page the label gets no text.
            if (selected.Comment != null && selected.Comment.Length > 0)
            {
                label.TextColor = Color.Black;
                label.Text = selected.Comment;
            }

            else if (App.Main.CurrentPage == App.Select)
            {
                label.TextColor = Color.Gray;
                label.Text = DEFAULT_DESCRIPTION;
            }

            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = label
            };

            var frame = new Frame
            {
                Content = scrollView,
                BorderColor = Color.Black,
                HasShadow = false,
                Padding = new Thickness(5),
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                // Because disable is shared by every row, a second tap on any row is ignored until
                // the first push has been awaited.
                if (disable || App.Main.CurrentPage != App.Select) return;

                App.Select.CallButtonsSetEnable(false);
                disable = true;
                // The index is looked up at tap time rather than captured when the row is built,
                // because removals shift positions: after item 0 is removed, a row built at index
                // 2 is found at 1.
                var index = IndexOfByThumbnail(selected.ThumbnailPath);
                var path = ShareVariableBank.SelectedImages[index].ImagePath;
                await Navigation.PushModalAsync(new CommentEdit(path, index));
                App.Select.CallButtonsSetEnable(true);
                disable = false;
            };

            frame.GestureRecognizers.Add(tapGestureRecognizer);
            label.GestureRecognizers.Add(tapGestureRecognizer);

            var tgr_image = new TapGestureRecognizer();
            tgr_image.Tapped += async (sender, e) =>
            {
                if (disable || App.Main.CurrentPage != App.Select) return;

                App.Select.CallButtonsSetEnable(false);
                disable = true;
                // The image's recognizer is taken off during the await and added back afterwards,
                // which blocks repeat taps on this image.
                imageGrid.GestureRecognizers.Clear();

                var id = IndexOfByThumbnail(selected.ThumbnailPath);
                await Navigation.PushModalAsync(new ImageCrop(id));

                imageGrid.GestureRecognizers.Add(tgr_image);
                App.Select.CallButtonsSetEnable(true);
                disable = false;
            };

            imageGrid.GestureRecognizers.Add(tgr_image);

            recordGrid.Children.Add(imageGrid, 0, 0);
            recordGrid.Children.Add(frame, 1, 0);

            return recordGrid;
        }

        /// <summary>
        /// Searches linearly by ThumbnailPath and returns the first match, or -1 when no item has
        /// that path.
        /// </summary>
        private int IndexOfByThumbnail(string ThumbnailPath)
        {
            for (var i = 0; i < ShareVariableBank.SelectedImages.Count; i++)
            {
                if (ShareVariableBank.SelectedImages[i].ThumbnailPath.Equals(ThumbnailPath))
                {
                    return i;
                }

            }
            return -1;
        }

        public void ContentViewReset()
        {
            foreach (var selected in ShareVariableBank.SelectedImages)
            {
                // Each image goes to AppUtils.RemoveImage before Clear, whose Reset event then
                // empties the grid.
                AppUtils.RemoveImage(selected);
            }
            ShareVariableBank.SelectedImages.Clear();
        }

        //画像コメントのプレースホルダーを出現
        public void SetPlaceHolder()
        {
            if (App.Main.CurrentPage == App.Select)
            {
                for (var i = 0; i < gridlayout.Children.Count; i++)
                {
                    // The cast chain depends on the row layout built in
                    // GetRecordGridWithSelectedImage: child 1 is the Frame, whose ScrollView holds
                    // the comment Label.
                    var commentLabel = (((gridlayout.Children[i] as Grid).Children[1] as Frame).Content as ScrollView).Content as Label;
                    if (commentLabel.Text == null || commentLabel.Text.Length == 0)
                        commentLabel.Text = DEFAULT_DESCRIPTION;
                }
            }

            else if (App.Main.CurrentPage == App.Delete)
            {
                for (var i = 0; i < gridlayout.Children.Count; i++)
                {
                    var commentLabel = (((gridlayout.Children[i] as Grid).Children[1] as Frame).Content as ScrollView).Content as Label;
                    // On the Delete page only the placeholder text is cleared, and real comments
                    // stay as they are.
                    if (commentLabel.Text == DEFAULT_DESCRIPTION)
                        commentLabel.Text = "";
                }
            }
        }
    }
}
