/*
 * Shows one delete button for each image in the shared selection, and on confirmation removes that
 * image from the shared list, drops its button and passes it to AppUtils.RemoveImage. Buttons and
 * the local copy are rebuilt on each appearance and cleared on disappearance.
 */
using System;
using System.Collections.Generic;
using jalriVan.Data;
using jalriVan.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageDelete : ContentPage
    {
        #region プロパティ

        // 選択画像
        private List<SelectedImage> selectedImages;

        #endregion

        #region 初期処理

        /// <summary>
        /// コンストラクタ 
        /// </summary>
        public ImageDelete()
        {
            InitializeComponent();
            CustomToolBar toolBar = new CustomToolBar(Color.Lavender, Title, "完了", CustomToolBar.ORDER_DELETE_COMPLETE);
            maingrid.Children.Insert(0, toolBar);

            selectedImages = new List<SelectedImage>();
            App.Delete = this;
        }

        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SelectedImagesView.Instance.SetPlaceHolder();
            for (int i = 0; i < ShareVariableBank.SelectedImages.Count; i++)
            {
                selectedImages.Add(ShareVariableBank.SelectedImages[i]);
                Button button = new Button
                {
                    BorderColor = Color.Black,
                    BorderWidth = 1,
                    FontSize = 22,
                    BackgroundColor = Color.WhiteSmoke,
                    Text = "削除",
                    HeightRequest = 100,
                };
                // Copies the loop counter so each handler keeps its own index; a lambda capturing
                // i would see its final value.
                int Index = i;
                button.Clicked += async (sender, e) =>
                {
                    bool answer = await DisplayAlert("確認", "削除しますか？", "はい", "いいえ");
                    if (answer) {
                        SelectedImage removeImage = selectedImages[Index];
                        // Looks the image up by value because earlier deletions shift the shared
                        // list. For example, after deleting position 0, the image captured at
                        // Index 2 sits at 1. The local copy is never shortened, so Index stays
                        // valid there.
                        int index = ShareVariableBank.SelectedImages.IndexOf(removeImage);
                        ShareVariableBank.SelectedImages.RemoveAt(index);
                        buttonlayout.Children.Remove((Button)sender);
                        AppUtils.RemoveImage(removeImage);
                    }
                };
                buttonlayout.Children.Add(button);
            }
        }

        protected override void OnDisappearing()
        {
            // Needed because OnAppearing appends without clearing, so skipping this would
            // duplicate buttons.
            selectedImages.Clear();
            buttonlayout.Children.Clear();
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            int ChildrenCount = jalriVan.App.Main.Children.Count;
            // Moves to the second-to-last child, e.g. index 2 of 4, and returning true stops the
            // default back navigation.
            jalriVan.App.Main.CurrentPageMove(ChildrenCount - 2);
            return true;
        }
    }
}
