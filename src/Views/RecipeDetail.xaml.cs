/*
 * Shows a recipe's details with three switchable panes (detail, method and hints) and a five-star
 * difficulty rating. Each tab handler brings its pane to the front of PageContainer and recolours
 * the tab buttons so that only the clicked one is dark. When a RecipeDetailViewModel becomes the
 * binding context, the view gives it a callback that redraws the stars from DifficultyLevel.
 */
using System;
using System.Collections.Generic;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public partial class RecipeDetail : ContentView
    {
        public RecipeDetail()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = BindingContext as RecipeDetailViewModel;
            if (vm != null)
            {
                // DifficultyLevel is read when the callback runs, not when it is assigned, so each
                // redraw uses the current value.
                vm.UpdateDifficultyRating = () => { UpdateRating((int) vm.DifficultyLevel); };
            }
        }

        protected void ShowDetailPage(object sender, EventArgs args)
        {
            PageContainer.RaiseChild(DetailPage);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }

        protected void ShowMethodPage(object sender, EventArgs args)
        {
            PageContainer.RaiseChild(MethodPage);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }

        protected void ShowHintPage(object sender, EventArgs args)
        {
            PageContainer.RaiseChild(HintPage);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }

        protected void UpdateTopMenuButton(Button clickedButton, IList<View> buttons)
        {
            foreach (var abstractButton in buttons)
            {
                // This is an exact type match, so subclasses of Button and other child views keep
                // their colour.
                if (abstractButton.GetType() == typeof (Button))
                {
                    var transformedButton = abstractButton as Button;
                    transformedButton.TextColor = (clickedButton == transformedButton) ? Color.FromHex("333") : Color.FromHex("D4D1D6");
                }
            }
        }

        protected void UpdateRating(int rating)
        {
            RatingContainer.Children.Clear();

            for (int i = 1; i <= rating; i++)
            {
                RatingContainer.Children.Add(CreateRatingIcon("Icons/Rating/star_green"));
            }

            // Grey stars fill the row up to five. For example, a rating of 3 gives 3 green stars
            // and then 2 grey ones, while a rating above 5 adds no grey stars.
            for (int i = 5 - rating; i > 0; i--)
            {
                RatingContainer.Children.Add(CreateRatingIcon("Icons/Rating/star_grey"));
            }
        }

        protected Image CreateRatingIcon(String path)
        {
            return new Image
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = path
            };
        }
    }
}
