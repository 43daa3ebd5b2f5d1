/*
 * Edits cart rows and manages the cart's height. Deleting a row asks the repository to delete that
 * detail by id; only on success is the row removed, later rows renumbered, the list collapsed when
 * empty and TotalPrice raised. The plus and minus buttons read a row index from the button's
 * CommandParameter and change that row's StockQty. Height steps through a cycle of sizes held in
 * nextViewSize, and each step passes a height request to the attached StockList.
 */
using System;
using BraneTro.ViewModels;
using Xamarin.Forms;
using BraneTro.Forms;
using System.Collections.Generic;
using BraneTro.Repositories;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace BraneTro.Views.Components
{
	public partial class StockOrderShoppingCart : LORRIRIAShoppingCart
	{
		private async System.Threading.Tasks.Task DeleteStockOrderDetailItemByIndex(int index)
		{
			var item = Items[index];
			var ids = new List<int>() { item.StockOrderDetailId };

			// A failed delete leaves Items untouched and shows an error toast.
			await StockOrderRepository.DeleteStockOrderDetailItem(ids, () =>
			{
				Items.RemoveAt(index);
				// Later rows shift down so each Index matches its position, e.g. deleting row 1 of
				// 4 turns indices 2 and 3 into 1 and 2.
				for (int i = index; i < Items.Count; i++)
				{
					Items[i].Index--;
				}
				if (Items.Count <= 0)
				{
					CollapseSelectedList();
				}

				NotifyPropertyChanged("TotalPrice");
			}, () =>
			{
				Toaster.Toast("Delete item failed", ToastType.Error, "DeleteStockOrderDetailItemByIndex");
			});
		}

		public async void MinusButtonClicked(object sender, EventArgs e)
		{
			if (((Button)sender).CommandParameter != null)
			{
				var sStrInd = (((Button)sender).CommandParameter).ToString();

				int ind = -1;

				// A non-numeric parameter is ignored.
				if (int.TryParse(sStrInd, out ind))
				{
					if (Items.Count > ind)
					{
						Items[ind].StockQty += -1;
						// Clamps at 0, so pressing minus at 0 keeps the quantity at 0.
						if (Items[ind].StockQty <= 0)
						{
							Items[ind].StockQty = 0;
						}
						NotifyPropertyChanged("TotalPrice");
					}
				}
			}
		}

		public void PlusButtonClicked(object sender, EventArgs e)
		{
			var sStrInd = (((Button)sender).CommandParameter).ToString();

			int ind = int.Parse(sStrInd);

			// An index at or past Items.Count is ignored.
			if (Items.Count > ind)
			{
				Items[ind].StockQty += 1;
				NotifyPropertyChanged("TotalPrice");
			}
		}

		/// <summary>
		/// Uses 288 when no StockList is attached.
		/// </summary>
		internal double ParentTotalHeight { get { return StockList == null ? 288 : StockList.Height; } }

		private StockList _StockList;

		internal StockList StockList
		{
			get
			{
				return _StockList;
			}
			set
			{
				_StockList = value;
				// Attaching a list while rows exist opens the cart at Large.
				if (Items.Count > 0)
				{
					ExpandOrShrink(ViewSizes.Large);
				}
			}
		}

		private double StockListHeaderHeight { get { return 80; } }

		public void ExpandOrShrinkClicked(object sender, EventArgs e)
		{
			ExpandOrShrink();
		}

		public void ExpandOrShrink(ViewSizes viewSizeRequest = ViewSizes.Default)
		{
			// Default advances the cycle Small → MediumPrevSmall → Large → MediumPrevLarge →
			// Small, with the icon pointing down while growing and up while shrinking.
			viewSizeRequest = viewSizeRequest == ViewSizes.Default ? nextViewSize : viewSizeRequest;
			var minHeight = ShoppingCartFooter.Height + ShoppingCartHeader.Height + theList.RowHeight;
			var maxHeight = ParentTotalHeight - StockListHeaderHeight;
			var mediumHeight = ParentTotalHeight / 2;
			mediumHeight = mediumHeight < minHeight ? minHeight : mediumHeight;
			mediumHeight = mediumHeight > maxHeight ? maxHeight : mediumHeight;
			var heightRequest = 50;

			switch (viewSizeRequest)
			{
				case ViewSizes.Small:
					heightRequest = 5;
					nextViewSize = ViewSizes.MediumPrevSmall;
					ExpandButtonImage.Source = "Icons/ic_down";
					break;
				case ViewSizes.MediumPrevSmall:
					heightRequest = 100;
					nextViewSize = ViewSizes.Large;
					ExpandButtonImage.Source = "Icons/ic_down";
					break;
				case ViewSizes.MediumPrevLarge:
					heightRequest = 100;
					nextViewSize = ViewSizes.Small;
					ExpandButtonImage.Source = "Icons/ic_up";
					break;
				case ViewSizes.Large:
					heightRequest = 2000;
					nextViewSize = ViewSizes.MediumPrevLarge;
					ExpandButtonImage.Source = "Icons/ic_up";
					break;
			}

			// Without a StockList the size state and icon still advance, but nothing is resized.
			StockList?.ResizeCart(heightRequest);
		}

		private void addExpandListener()
		{
			// Tapping the expand image advances the same cycle.
			TapGestureRecognizer tgr = new TapGestureRecognizer();
			tgr.Tapped += ExpandOrShrinkClicked;
			ExpandButtonImage.GestureRecognizers.Add(tgr);
		}
	}
}
