/*
 * List cell for one stock order. Each time it is bound it resets to a collapsed 50-high row and
 * builds a set of description, quantity and cost labels for every item in the order, placing them
 * in a relative layout. Expand toggles the row height and fades the details in or out. Select
 * flips the order's selection and raises OrderSelected with the view model, or with null when
 * deselecting.
 */
using System;
using BraneTro.Forms;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
	public partial class LinkPDFOrderItem : LORRIRIAViewCell
	{
		const double ROW_HEIGHT = 40;
		const double PARRENT_ROW_HEIGHT = 50;

		public event EventHandler<LinkPDFOrderItemViewModel> OrderSelected;

		public LinkPDFOrderItem ()
		{
			ShowSelectionHighlight = false;
			InitializeComponent ();
		}

		protected LinkPDFOrderItemViewModel ViewModel {
			get {
				return BindingContext as LinkPDFOrderItemViewModel;
			}
		}
		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			if (ViewModel == null)
				return;

			// Cells are reused, so every rebind starts collapsed regardless of the previous
			// order's state, with only this order's detail rows.
			ViewModel.IsDetailsShowing = false;
			ExpandButton.Text = "+";
			TheLayout.HeightRequest = PARRENT_ROW_HEIGHT;
			DetailsContainer.Opacity = 0;
			DetailsContainer.Children.Clear ();

			int i = 0;
			foreach (StockOrderItemResponse item in ViewModel.Items) {
				// Detail rows start below the 50-high header: item 0 is at 50, item 1 at 90 and
				// item 2 at 130.
				double top = (i * ROW_HEIGHT) + PARRENT_ROW_HEIGHT;
				DetailsContainer.Children.Add (new Label {
					Text = item.StockDesc,
					HeightRequest = ROW_HEIGHT,
					VerticalTextAlignment = TextAlignment.Center
				}, Constraint.Constant (20),
					Constraint.Constant (top));

				// Quantity starts at 70% of the layout width, and cost is right-aligned in a
				// 90-wide label that starts 100 from the right edge.
				DetailsContainer.Children.Add (new Label {
					Text = item.StockQty.ToString (),
					HeightRequest = ROW_HEIGHT,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					WidthRequest = 60,
				}, Constraint.RelativeToParent (parent => {
					return parent.Width * .7d;
				}),
					Constraint.Constant (top));

				DetailsContainer.Children.Add (new Label {
					Text = item.StockOrderCost.ToString("C"),
					HeightRequest = ROW_HEIGHT,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.End,
					WidthRequest = 90,
				}, Constraint.RelativeToParent (parent => parent.Width - 100),
					Constraint.Constant (top));


				i++;
			}
			// This order puts the order header in front of the detail labels, which sit in the
			// layout's top 50 only while hidden or fading.
			TheLayout.LowerChild(DetailsContainer);
			TheLayout.RaiseChild(OrderContainer);
		}
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}
		protected async void Expand(object sender, EventArgs args)
		{
			ViewModel.IsDetailsShowing = !ViewModel.IsDetailsShowing;
			(sender as Button).Text = ViewModel.IsDetailsShowing ? "-" : "+";

			// When expanded the height is 100 plus the rows, so 3 items give 100 + 3*40 = 220;
			// when collapsed it returns to the 50-high header.
			double height = ViewModel.IsDetailsShowing ? 100 + ViewModel.Items.Count * ROW_HEIGHT : PARRENT_ROW_HEIGHT;
			TheLayout.HeightRequest = height;
			UpdateRowHeight ();
			if (ViewModel.IsDetailsShowing) {
				// The fades are not awaited, so the handler returns while they run; opening fades
				// in over 450 ms and closing fades out over 150 ms.
				DetailsContainer.FadeTo (1, 450, Easing.SinIn);
			} else {
				DetailsContainer.FadeTo (0, 150, Easing.CubicOut);
			}
		}
		protected void Select(object sender, EventArgs args)
		{
			// Deselecting passes null instead of the view model, so handlers must accept a null
			// order.
			if (!ViewModel.IsSelected) {
				ViewModel.IsSelected = true;
				if (OrderSelected != null)
					OrderSelected (this, ViewModel);
			} else {
				ViewModel.IsSelected = false;
				if (OrderSelected != null)
					OrderSelected (this, null);
			}

		}
	}
}
