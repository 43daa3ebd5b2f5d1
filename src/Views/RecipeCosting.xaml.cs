/*
 * Code-behind for a content view that switches between two stacked pages. It raises the chosen
 * page to the front of TabContainer, then recolors the tab buttons so the clicked one is dark and
 * the other buttons are light. Both click handlers share the same recoloring step.
 */
using System;
using System.Collections.Generic;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public partial class RecipeCosting : ContentView
    {
        public RecipeCostingViewModel VM
        {
            // Yields null when the binding context is missing or is some other type.
            get { return BindingContext as RecipeCostingViewModel; }
        }

        public RecipeCosting()
        {
            InitializeComponent();
        }

        protected void ShowDefaultPage(object sender, EventArgs args)
        {
            TabContainer.RaiseChild(DefaultPage);
            // If sender is not a Button, clickedButton is null, so no button matches and every
            // button gets the light color.
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }
        protected void ShowDesiredPage(object sender, EventArgs args)
        {
            TabContainer.RaiseChild(DesiredPage);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }

        protected void UpdateTopMenuButton(Button clickedButton, IList<View> buttons)
        {
            foreach(var child in buttons)
            {
                // This is an exact type comparison, so subclasses of Button are skipped and keep
                // their color.
                if(child.GetType() == typeof(Button))
                {
                    var childButton = child as Button;
                    childButton.TextColor = (clickedButton == childButton) ? Color.FromHex("333") : Color.FromHex("D4D1D6");
                }
            }
        }
    }
}
