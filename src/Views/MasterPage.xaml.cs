/*
 * Builds the app's side-drawer navigation menu and routes menu taps to pages or actions. The
 * MenuItems getter builds a fresh list on every read, shaped by the app code, the enabled
 * features, the device idiom and whether there is a single outlet; UpdateMenu re-reads it into the
 * list view. MenuItemSelected records an analytics event, then opens the item's page through
 * Routing, or runs its Action instead. Current is set each time the page appears, so other code
 * can reach the instance last shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Acr.UserDialogs;
using Com.OneSignal;
using BraneTro.Models.Request;
using BraneTro.Models.UI;
using Microsoft.AppCenter.Analytics;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace BraneTro.Views
{
	public partial class MasterPage : MasterDetailPage, INotifyPropertyChanged
	{
		/// <summary>
		/// Null until the page first appears; OnAppearing sets it.
		/// </summary>
		public static MasterPage Current
		{
			get;
			private set;
		} = null;

		public ObservableCollection<LORRIRIAMenuItem> MenuItems
		{
			get
			{
				// Seven base entries; the steps below insert by index and look entries up by Name,
				// so these names must match those lookups.
				var result = new ObservableCollection<LORRIRIAMenuItem>()
				{
					new LORRIRIAMenuItem { Name = "Dashboard", Page = LORRIRIAPage.Dashboard, Icon = "Icons/Menu/ic_home" },
					new LORRIRIAMenuItem {Name = "Electronic Order", Page = LORRIRIAPage.StockOrder, Icon = "Icons/Menu/ic_eorder"},
					new LORRIRIAMenuItem {Name = "Receive Order", Page = LORRIRIAPage.StockReceive, Icon = "Icons/Menu/ic_receiveorder"},
					new LORRIRIAMenuItem {Name = "Invoice", Page = LORRIRIAPage.Invoice, Icon = "Icons/Menu/ic_invoice"},
					new LORRIRIAMenuItem { Name = "Outlet", Page = LORRIRIAPage.OutletHierarchy, Icon = "Icons/Menu/ic_outlet" },
					new LORRIRIAMenuItem { Name = "About us", Page = LORRIRIAPage.About, Icon = "Icons/Menu/ic_about" },
					new LORRIRIAMenuItem { Name = "Log out", Page = LORRIRIAPage.Logout, Icon = "Icons/Menu/ic_logout" }
				};

				// View and Function Dependent per Pantry
				switch (App.AppCode)
				{
					case AppCodes.IR:
						// IR only gets Stocktake when the feature list holds "pnl_Stocktake"; it
						// is then placed at index 2, right after Electronic Order.
						if (App.Features.Contains("pnl_Stocktake"))
							result.Insert(2, new LORRIRIAMenuItem { Name = "Stocktake", Page = LORRIRIAPage.StockTake, Icon = "Icons/Menu/ic_stocktake" });
						else
						{
							var item = result.FirstOrDefault(x => x.Name == "Stocktake");
							if (item != null) result.Remove(item);
						}

						break;
					// Each insert shifts the items after it, so the order of these four inserts
					// decides the final layout. Starting from the seven base items, LORRIRIA and LM end
					// up as: Dashboard, Electronic Order, Whiteboard, Stocktake, Receive Order,
					// Recipe Book, Invoice, Wastage, Outlet, About us, Log out.
					case AppCodes.LORRIRIA:
					case AppCodes.LM:
						result.Insert(2, new LORRIRIAMenuItem { Name = "Stocktake", Page = LORRIRIAPage.StockTake, Icon = "Icons/Menu/ic_stocktake" });
					    result.Insert(4, new LORRIRIAMenuItem { Name = "Recipe Book", Page = LORRIRIAPage.RecipeBook, Icon = "Icons/Menu/ic_recipebook" });
						result.Insert(6, new LORRIRIAMenuItem { Name = "Wastage", Page = LORRIRIAPage.Wastage, Icon = "Icons/Menu/ic_wastage" });
					    result.Insert(2, new LORRIRIAMenuItem { Name = "Whiteboard", Page = LORRIRIAPage.Whiteboard, Icon = "Icons/Menu/ic_eorder" });

						break;
				}

				// Runs after the app-code inserts, so on phones the LORRIRIA and LM menu drops
				// from eleven entries to ten.
				if (Device.Idiom == TargetIdiom.Phone)
				{
					var recipeBookItem = result.FirstOrDefault(x => x.Name == "Recipe Book");
					if (recipeBookItem != null)
						result.Remove(recipeBookItem);
				}

				// Function Dependent Menu
				if (App.SingleOutlet)
				{
					// With a single outlet there is nothing to pick, so the Outlet entry is
					// removed by name.
					var item = result.FirstOrDefault(x => x.Name == "Outlet");
					if (item != null) result.Remove(item);
				}

				// A new collection on every access, so a binding sees only the snapshot it read;
				// call UpdateMenu to pick up changes.
				return result;
			}
		}

		public LORRIRIAMenuItem SelectedItem { get; set; }

		public MasterPage()
		{
			BackgroundColor = Color.Blue;

			InitializeComponent();

			IsPresented = false;

			// Lets the XAML bind MenuItems and SelectedItem on this page itself.
			BindingContext = this;

			Detail = new ContentPage();
			SizeChanged += (sender, e) =>
			{

			};

		    // Popover makes the drawer overlay the detail page; it is opened and closed through
		    // IsPresented.
		    Detail = new NavigationPage(new ContentPage()) {BarBackgroundColor = Color.FromHex("#424242"), BarTextColor = Color.White};
		    MasterBehavior = MasterBehavior.Popover;
		}
		 	
		public async void MenuItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
            Toaster.Log("Menu Item Selected");
			// Assure it is not empty
			// Sometimes it is empty after selected item changed
			if (MenuList.SelectedItem == null) return;

			// Closes the drawer before the awaited navigation starts.
			IsPresented = false;

			var selectedMenu = (args.SelectedItem as LORRIRIAMenuItem);

			// A Page takes precedence over an Action; an item with neither only closes the drawer
			// and clears the selection.
			if (selectedMenu.Page != null)
			{
				// The username is read from local storage and awaited before the event is sent.
				Dictionary<string, string> data = new Dictionary<string, string>
				{
					{ "Page", selectedMenu.Page.ToString() },
					{ "App", App.AppCode.ToString() },
					{ "User", await BraneTro.Service.LocalData.GetUsername() },
					{ "Platform", Device.RuntimePlatform }
				};

				// Track screen changes
				Analytics.TrackEvent("Page Opened", data);

				await BraneTro.Service.Routing.OpenPageOrLogin(selectedMenu.Page.Value);
			}
			else if (selectedMenu.Action != null)
			{
				selectedMenu.Action();
			}

			// Clearing the selection lets the same entry be tapped again; it raises this handler
			// once more with no selection, which the guard above ignores.
			MenuList.SelectedItem = null;
		    Toaster.Log("menu selected");
		}

		public async void OnLogout(object sender, EventArgs args)
		{
			// Awaited so the token is gone before OpenPageOrLogin is called with no page.
			await BraneTro.Service.LocalData.Settings.Remove("access_token");

			await BraneTro.Service.Routing.OpenPageOrLogin();
		}

		public void UpdateMenu()
		{
			// Reassigning the source is what refreshes the menu, since MenuItems rebuilds on each
			// read.
			MenuList.ItemsSource = MenuItems;
		}

		protected override void OnAppearing()
		{
			Current = this;
		}
	}
}
