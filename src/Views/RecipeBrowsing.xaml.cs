/*
 * Browses recipe folders as RecipeList columns placed side by side in a scrolling container, and
 * fills the first column with the top-level folders on appearing. Selecting a folder trims the
 * columns, fills the next column with that folder's children and scrolls so that column is in
 * view. Selecting a recipe removes every column to its right. Removed columns are kept in
 * RemovedLists for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using static BraneTro.Service.Routing;
using BraneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;

namespace BraneTro.Views
{
	public partial class RecipeBrowsing : ContentPage
	{
		/// <summary>
		/// Pool of columns taken off the container; AddNewList reuses the first entry before
		/// creating a new column.
		/// </summary>
		protected List<RecipeList> RemovedLists { get; set; }
		/// <summary>
		/// Phones give each folder column the full page width (the screen's before the page is laid
		/// out); other idioms use fixed 400-wide columns side by side.
		/// </summary>
		public double ItemWidth {
			get {
				if (Device.Idiom == TargetIdiom.Phone)
					return this.Width > 0 ? this.Width : Device.Info.ScaledScreenSize.Width;
				else
					return 400;
			}
		}
		public RecipeBrowsing ()
		{
			RemovedLists = new List<RecipeList> ();

			InitializeComponent ();

			ToolbarItems.Add (new ToolbarItem {
				Icon = "open.png",
				Text = "Open",
				Order = ToolbarItemOrder.Primary,
				Command = new Command (obj => {
					// Only the right-most column's selection is opened; after a recipe is
					// selected, the columns to its right are removed, so its column is the last.
					RecipeList list = (ListContainer.Children[ListContainer.Children.Count - 1] as RecipeList);
					if (list != null) {
						RecipeFolderResponse folder = list.SelectedItem as RecipeFolderResponse;
						if (folder != null && folder.IsRecipe) {
							NavPage.PushAsync (ViewFactory.CreatePage (typeof (RecipeBookViewModel), ( vm,  p) => (vm as RecipeBookViewModel).Init (folder.RecipeId)) as Page);
						}
					}
				})
			});
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

			if (ListContainer.Children.Count < 1) {
				AddNewList ();
			}
			// This runs on every appearing, and OnDisappearing clears column 0 so the folders are
			// not appended twice.
			List<RecipeFolderResponse> folder = await RecipeRepository.GetRecipeFolders ();
			RecipeList list = ListContainer.Children [0] as RecipeList;
				foreach (RecipeFolderResponse r in folder) {
					list.Items.Add (r);
				}
		}
		protected async void RecipeFolderSelected(object sender, RecipeListSelectedEventArgs args)
		{
			RecipeList list = sender as RecipeList;
			int level = ListContainer.Children.IndexOf (list);
			RecipeFolderResponse item = args.RecipeFolder;

			if (item == null)
				return;

			if (item.IsRecipe == false) {
				// The target is the right edge of the column after the new one: at level 0 with
				// 400-wide columns and a spacing of 10 it is 2*410 = 820, so a 600-wide page
				// scrolls to 220.
				double scrollx = (level + 1 + 1) * (ItemWidth + ListContainer.Spacing);
				if (scrollx > this.Width) {
					Scroller.ScrollToAsync (scrollx - this.Width, 0, true);
				} else {
					Scroller.ScrollToAsync (0, 0, true);
				}


				// Remove List
				for (int i = ListContainer.Children.Count - 1; i > level + 1; i--) {
					await ListContainer.Children [i].FadeTo (0, 250);
					RecipeList l = ListContainer.Children [i] as RecipeList;
					l.SelectedItem = null;
					RemovedLists.Add (l);
					ListContainer.Children.RemoveAt (i);
				}
				// The next column is added only if none exists yet, and a pooled column is
				// preferred.
				if (ListContainer.Children.Count <= level + 1) {
					if (RemovedLists.Count > 0) {
						AddNewList (RemovedLists [0]);
						RemovedLists.RemoveAt (0);
					} else {
						AddNewList ();
					}
				}
				List<RecipeFolderResponse> folder = await RecipeRepository.GetRecipeFolders (item.RecipeId);
				if (ListContainer.Children.Count > level + 1) {
					RecipeList list2 = ListContainer.Children [level + 1] as RecipeList;
					// Pooled columns were faded to 0 when removed, so the target column fades back
					// in while its items are replaced.
					list2.FadeTo (1, 250);
					list2.Items.Clear ();
					foreach (RecipeFolderResponse l in folder) {
						list2.Items.Add (l);
					}
				}
			} else {
				if ((level + 1) * ItemWidth < this.Width) {
					Scroller.ScrollToAsync (0, 0, true);
				}
				// A recipe has no children, so every column to the right of the one used for the
				// selection is removed.
				for (int i = ListContainer.Children.Count - 1; i > level; i--) {
					await ListContainer.Children [i].FadeTo (0, 250);
					RecipeList l = ListContainer.Children [i] as RecipeList;
					l.SelectedItem = null;
					RemovedLists.Add (l);
					ListContainer.Children.RemoveAt (i);
				}
			}
		}

		protected void AddNewList(RecipeList list = null)
		{
			RecipeList l = list == null ? new RecipeList () { WidthRequest = this.ItemWidth } : list;
			ListContainer.Children.Add (l);
			l.RecipeFolderSelected = RecipeFolderSelected;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			// Only column 0 is kept; the other columns are pooled with their selections cleared.
			for (int i = ListContainer.Children.Count - 1; i > 0; i--) {
				RecipeList l = ListContainer.Children [i] as RecipeList;
				l.SelectedItem = null;
				RemovedLists.Add (l);
				ListContainer.Children.RemoveAt (i);
			}
			(ListContainer.Children [0] as RecipeList).Items.Clear ();
		}
	}
}
