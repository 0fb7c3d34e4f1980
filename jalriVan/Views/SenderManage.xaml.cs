/*
 * Shows the Sender records from the app database in a list and lets the user open a web connection
 * for the selected one, edit it or add a new one. The selected item's index is saved as text to
 * ShareVariableBank.SenderPath and restored when the page is built, and the selection is also kept
 * in ShareVariableBank.KeepingSender. The page registers itself as App.Manage so other code can
 * change the list through the public item methods. Editing is split in two: the edit button
 * remembers EditIndex and opens SenderEdit, then OnAppearing writes ShareVariableBank.EditSender
 * back into that slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalriVan.Data;
using jalriVan.Models;

namespace jalriVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SenderManage : ContentPage
    {
        /// <summary>
        /// Slot of the sender being edited, set by the edit button and read in OnAppearing; it is
        /// reset to -1 on every appearance.
        /// </summary>
        int EditIndex;

        /// <summary>
        /// Bound to listView, so any change here shows in the list and raises CollectionChanged.
        /// </summary>
        readonly ObservableCollection<Sender> ItemSource;

        public SenderManage ()
        {
            InitializeComponent();

            CustomToolBar CTB = new CustomToolBar(Color.Azure, Title);
            // Inserting at 0 puts the toolbar before every child already declared in maingrid.
            maingrid.Children.Insert(0, CTB);

            ItemSource = new ObservableCollection<Sender>();
            // Waits on Result so the list is filled, in database order, before it is bound.
            App.Database.GetSendersAsync().Result.ForEach(ItemSource.Add);
            listView.ItemsSource = ItemSource;
            // Attached after the initial fill, so those Adds never reach the handler.
            ItemSource.CollectionChanged += ItemSource_CollectionChanged;

            App.Manage = this;
            // Restores the last selection by its saved index; the saved text is parsed as an
            // integer.
            if(System.IO.File.Exists(ShareVariableBank.SenderPath)) {
                string savedIndex = System.IO.File.ReadAllText(ShareVariableBank.SenderPath);
                listView.SelectedItem = GetItemSource(int.Parse(savedIndex));
            }
        }
        private void ItemSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList items = e.NewItems;
            // For Replace, NewItems holds the new item, so an edited sender becomes selected;
            // Remove clears the selection.
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    listView.SelectedItem = null;
                    break;
                case NotifyCollectionChangedAction.Replace:
                    listView.SelectedItem = items[0] as Sender;
                    break;
                default:
                    break;
            }
        }

        protected override void OnAppearing()
        {
            // EditSender is cleared after use so the edit is applied only once; assigning it
            // raises Replace.
            if (ShareVariableBank.EditSender != null) {
                ItemSource[EditIndex] = ShareVariableBank.EditSender;
                ShareVariableBank.EditSender = null;
            }
            EditIndex = -1;

            // Without a selection only web and edit are disabled; the add button keeps its state.
            if (listView.SelectedItem != null) {
                AllButtonsSetEnable(true);
            } else {
                WebAndEditSetEnable(false);
            }

            base.OnAppearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            int ButtonCount = buttonGrid.Children.Count;
            int MessageLength = 5;
            // Font size depends on page width, the number of children in buttonGrid and a message
            // length of 5.
            var ButtonFontSize = AppUtils.ButtonFontChuner(width, ButtonCount, MessageLength);
            webconnect.FontSize = ButtonFontSize;
            editsender.FontSize = ButtonFontSize;
            addsender.FontSize = ButtonFontSize;

            // The list gets the page height minus 200, e.g. 800 becomes 600.
            listView.HeightRequest = height - 200;
        }
        protected override bool OnBackButtonPressed()
        //この物理ボタンは無効化しておく
        {
            // Back does not close this page; it switches the main page to the image tab instead.
            // Returning true stops the default back navigation.
            App.Main.CurrentPageMove(MainPage.CHILDREN_IMAGE_SELECT);
            return true;
        }

        private async void OnWebConnectButtonClicked(object sender, EventArgs e)
        {
            AllButtonsSetEnable(false);
            // Reads URL, UserID, Password and VolumeName from the selected sender.
            string UrlString = AppUtils.GetContainerUrlString((listView.SelectedItem as Sender).URL);
            string ConnectString = AppUtils.GetConnectionUrlString(UrlString, (listView.SelectedItem as Sender).UserID, (listView.SelectedItem as Sender).Password);
            string ForwardString = AppUtils.GetForwardUrlString(UrlString, (listView.SelectedItem as Sender).VolumeName, "");

            // A null connection string shows an alert instead of opening the page.
            if (ConnectString != null) {
                await Navigation.PushModalAsync(new BrivovoWebPage(ConnectString, ForwardString, "WEB接続"));
            } else {
                await DisplayAlert("接続できません", "", "OK");
            }
            AllButtonsSetEnable(true);
        }

        private async void OnEditSenderButtonClicked(object sender, EventArgs e)
        {
            AllButtonsSetEnable(false);
            // The position is kept so OnAppearing can put the edited sender back into the same
            // slot.
            EditIndex = ItemSource.IndexOf(listView.SelectedItem as Sender);
            await Navigation.PushModalAsync(new SenderEdit(EditIndex));
            // Only add is re-enabled here; web and edit are set again in OnAppearing.
            addsender.IsEnabled = true;
        }

        private async void OnAddSenderButtonClicked(object sender, EventArgs e)
        {
            AllButtonsSetEnable(false);
            await Navigation.PushModalAsync(new SenderAdd());
            (sender as Button).IsEnabled = true;
        }

        private void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            AllButtonsSetEnable(true);
            Sender selectedSender = e.SelectedItem as Sender;
            if (selectedSender != null)
            {
                // The index is saved as plain text so the constructor can reselect it; a null
                // selection saves nothing.
                System.IO.File.WriteAllText(ShareVariableBank.SenderPath,
                                            ItemSource.IndexOf(selectedSender).ToString());
                ShareVariableBank.KeepingSender = selectedSender;
            }
        }

        public void SetItemSource(Sender s, int Index)
        {
            // The assignment raises Replace, whose handler already selects s; the next line
            // selects it again.
            ItemSource[Index] = s;
            listView.SelectedItem = ItemSource[Index];
        }

        public void AddItemSource(Sender s)
        {
            ItemSource.Add(s);
        }

        public void DeleteItemSource(int Index)
        {
            // Raises Remove, which clears the selection; the saved index file is not rewritten.
            ItemSource.RemoveAt(Index);
        }

        public Sender GetItemSource(int Index)
        {
            return ItemSource[Index];
        }

        private void WebAndEditSetEnable(bool EnableStatus)
        {
            webconnect.IsEnabled = EnableStatus;
            editsender.IsEnabled = EnableStatus;
        }

        /// <summary>
        /// Unlike WebAndEditSetEnable, this also switches the add button.
        /// </summary>
        private void AllButtonsSetEnable(bool EnableStatus)
        {
            webconnect.IsEnabled = EnableStatus;
            editsender.IsEnabled = EnableStatus;
            addsender.IsEnabled = EnableStatus;
        }
    }
}
