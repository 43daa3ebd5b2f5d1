/*
 * A list cell that shows one stocktake row from its StockTakeItemViewModel binding context and can
 * expand to reveal a strip of template buttons. The show button toggles the row height and fades
 * the strip in or out, building its buttons on the first expansion. Each template button opens a
 * detail page for that template, while the trailing "+" button raises SelectTemplate with the
 * row's view model. The _isShowingTemplate flag is cleared when the cell disappears.
 */
using System;
using BraneTro.Forms;
using BraneTro.Models.Response;
using static BraneTro.Service.Routing;
using BraneTro.ViewModels;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;

namespace BraneTro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StockTakeItemTemplate:LORRIRIAViewCell
	{
		public event EventHandler<StockTakeItemViewModel> SelectTemplate;
		bool _isShowingTemplate;
		bool _isButtonLocking;

		public StockTakeItemTemplate ()
		{
			InitializeComponent ();
			_isShowingTemplate = false;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_isShowingTemplate = false;
		}
		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			var stockTake = BindingContext as StockTakeItemViewModel;
			if (stockTake == null)
				return;
			
			Layout.BackgroundColor = stockTake.RowColor;
			DateLabel.Text = stockTake.StocktakeDate.ToString ("dd/MM/yy");
            DescriptionLabel.Text = stockTake.StocktakeDesc;
			OutletLabel.Text = stockTake.OutletName;
			// Format "C" uses the current culture's currency symbol and decimals.
			ValueLabel.Text = stockTake.TotalStockValue.ToString ("C");
			AddTemplateBtn.IsVisible = stockTake.IsAddTemplateButtonVisible;
			ShowTemplateBtn.IsVisible = stockTake.IsViewTemplateButtonVisible;
		}

		protected void OnShowTemplate(object sender, EventArgs args)
		{
			if (Height == -1)
			{
				Height = Layout.Height;
			}

            // Height is chosen from the state before the toggle: a collapsed row (false) grows to
            // 110 and an expanded row shrinks to 45; UpdateRowHeight then makes the list
            // re-measure the cell.
            Height = _isShowingTemplate ? 45 : 110;
			
			UpdateRowHeight ();
			// The flag flips only after resizing, so ShowTemplateButton receives the new state.
			_isShowingTemplate = !_isShowingTemplate;
			ShowTemplateButton (_isShowingTemplate);
		}

		protected void OnAddTemplate(object sender = null, EventArgs args = null)
		{
			SelectTemplate?.Invoke (this, (BindingContext as StockTakeItemViewModel));
		}

		protected async void ShowTemplateButton(bool visible)
		{
			var stockTake = BindingContext as StockTakeItemViewModel;

			// With no templates, the strip is never shown and no "+" button is added.
			if (stockTake.StocktakeTemplates.Count == 0) {
				return;
			}

			if (!visible) {
				await TemplateButtonWrapper.FadeTo (0, 100);
				TemplateButtonWrapper.IsVisible = false;
				ButtonScrollView.IsVisible = false;
				// Opacity is restored to 1 after the strip is hidden.
				TemplateButtonWrapper.Opacity = 1;
				return;
			}

			TemplateButtonWrapper.Opacity = 0;
			TemplateButtonWrapper.IsVisible = true;
			ButtonScrollView.IsVisible = true;
			await TemplateButtonWrapper.FadeTo (1, 300);

			// Buttons are built only on the first expansion and reused afterwards.
			if (TemplateButtonWrapper.Children.Count > 0) {
				return;
			}

			TemplateButtonWrapper.Children.Clear ();
			foreach (var stocktakeTemplate in stockTake.StocktakeTemplates) {
				var button = new Button {
					Text = stocktakeTemplate.StocktakeTemplateName,
					TextColor = Color.Black,
					HorizontalOptions = LayoutOptions.Start,
					BorderRadius = 0
				};

				// The path resolves against the cell's inherited binding context.
				button.SetBinding (Button.BackgroundColorProperty, "TemplateButtonColor");

				button.Clicked += async (sender, e) => {
					// One lock is shared by every template button in this cell, so taps are
					// ignored during the 300 ms flash, and navigation starts only after the lock
					// is released.
					if (_isButtonLocking) {
						return;
					}
					_isButtonLocking = true;
					var btn = sender as Button;
					await btn.FadeTo (0.6, 150);
					await btn.FadeTo (1, 150);
					_isButtonLocking = false;

					OnButtonClicked(stocktakeTemplate.StocktakeTemplateId);
				};

				TemplateButtonWrapper.Children.Add (button);
                button.WidthRequest = button.Width + 40;
			}

            var addButton = new Button
            {
                Text = "+",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                BorderRadius = 0,
                WidthRequest = 40
            };

			addButton.SetBinding (Button.BackgroundColorProperty, "TemplateButtonColor");
			// The "+" button reuses OnAddTemplate, so it raises SelectTemplate.
			addButton.Clicked += OnAddTemplate;
			TemplateButtonWrapper.Children.Add (addButton);
		}

		protected void OnButtonClicked(int templateId)
		{
			// The callback initialises the new view model with the row and the chosen template id
			// before the page is pushed.
			NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockTakeDetailViewModel),
				(viewModel, view) => (viewModel as StockTakeDetailViewModel).Init(BindingContext as StockTakeResponse, templateId)
			) as Page);
		}
	}
}
