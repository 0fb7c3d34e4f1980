/*
 * Lets the user edit the comment of one entry in ShareVariableBank.SelectedImages, shown beside
 * its image. The constructor copies that entry's comment into the editor; saving writes the text
 * back into the same list slot and closes the modal page, while cancelling closes it unchanged.
 * Focus handlers scroll so the editor and its counter stay visible.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalriVan.Models;
using jalriVan.Data;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentEdit : ContentPage
    {
        private readonly int Index;
        private readonly SelectedImage selectedImage;
        private readonly bool isIOS;

        public CommentEdit(string ImageUrl,int Index)
        {
            InitializeComponent();

            CustomToolBar cstm = new CustomToolBar(Color.Azure,"コメントの編集");
            maingrid.Children.Insert(0,cstm);
            image.Source = ImageSource.FromFile(ImageUrl);

            selectedImage = ShareVariableBank.SelectedImages[Index];
            isIOS = Device.RuntimePlatform == Device.iOS;

            editor.Text = selectedImage.Comment;
            this.Index = Index;
        }
        private void Editor_Focused(object sender, FocusEventArgs e)
        {
            scroll.ScrollToAsync(editor,ScrollToPosition.End,false);
            // The animate flag is true only on iOS, so other platforms jump without animation.
            ViewScroller.ScrollToAsync(RemainCharactars, ScrollToPosition.Start, isIOS);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            editor.Focus();
        }
        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Counts against a 200-character limit: 150 characters shows 50 remaining, and 205
            // shows -5.
            int Remain = editor.Text.Length;
            RemainCharactars.Text = "残り " + (200- Remain).ToString() + "文字";
        }
        async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            // Over-limit text is refused with an alert and the page stays open; null text passes
            // and is saved as is.
            if (editor.Text != null && editor.Text.Length > 200)
            {
                await DisplayAlert("確認", "入力文字数が制限を超えています。", "OK");
                return;
            }
            ImageSelect.IsTabMoved = true;
            selectedImage.Comment = editor.Text;
            ShareVariableBank.SelectedImages[Index] = selectedImage;
            await Navigation.PopModalAsync();
        }
        //キャンセル
        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void Editor_Unfocused(object sender, FocusEventArgs e)
        {
            ViewScroller.ScrollToAsync(image, ScrollToPosition.Start, isIOS);
        }
    }
}
