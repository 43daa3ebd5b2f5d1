/*
 * Shows a recipe folder tree as one flat stack of indented rows, one RecipeTemplate per node, with
 * the data fetched through the view model. Tapping a row either toggles a recipe's selection or
 * opens and closes a folder. Opening inserts the folder's child rows right after it, and
 * RecipeChildrenViews keeps them so a later reopen needs no reload. Init stores the callback that
 * the Select toolbar item later hands the selected recipes to, then loads the top level. A search
 * replaces the stack with its results and opens any folders among them.
 */
using System;
using System.Collections.Generic;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NativeRecipeTree : ContentPage
	{
		NativeRecipeTreeViewModel VM => BindingContext as NativeRecipeTreeViewModel;
		/// <summary>
		/// Set only by Init; RecipesSelected invokes it with the view model's selection.
		/// </summary>
		Action<List<RecipeFolderResponse>> OnRecipesSelected;

		public NativeRecipeTree()
		{
			BindingContext = new NativeRecipeTreeViewModel();
			InitializeComponent();

			ToolbarItems.Add(new ToolbarItem()
            {
                Icon = "select.png",
                Text = "Select",
				Command = new Command(() => RecipesSelected()),
            });

			// Tapping the reload button rebuilds the tree from the top level, dropping every
			// opened folder.
			ReloadButton.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(async () => await Refresh()),
				NumberOfTapsRequired = 1
			});
		}

		async System.Threading.Tasks.Task Refresh()
		{
			// Cleared before the await, so the stack stays empty while the tree loads.
			TheStack.Children.Clear();

			var items = await VM.GetFullTree();

			foreach (var child in items)
			{
				// Top-level rows are level 0 and get no indent.
				var recipe = new RecipeTemplate(child, this, 0);
				TheStack.Children.Add(recipe);
			}
		}

		void RecipesSelected()
		{
			var items = VM.GetSelectedRecipes();
			OnRecipesSelected(items);
		}

		internal async System.Threading.Tasks.Task Init(Action<List<RecipeFolderResponse>> onRecipesSelected)
		{
			OnRecipesSelected = onRecipesSelected;
			await Refresh();
		}

		async void Handle_SearchButtonPressed(object sender, EventArgs e)
		{
			var results = await VM.Search(TheSearchBar.Text);

			TheStack.Children.Clear();

			foreach (var child in results)
			{
				var recipe = new RecipeTemplate(child, this, 0);
				TheStack.Children.Add(recipe);

				if (!child.IsRecipe) // This means that this is a tree and not a list of searched recipes!
					RecipeSelected(recipe);
			}
		}

		/// <summary>
		/// Shared by row taps, search results and its own recursion; the folder branches keep the
		/// stack and each folder's RecipeChildrenViews in step.
		/// </summary>
		internal async void RecipeSelected(RecipeTemplate recipe)
		{
			if (recipe.Recipe.IsRecipe)
			{
				recipe.Recipe.IsSelected = !recipe.Recipe.IsSelected;

				// Green marks a selected recipe, black an unselected one.
				recipe.label.TextColor = recipe.Recipe.IsSelected ? Color.Green : Color.Black;
			}
			else
			{
				if (recipe.IsExpanded)
				{
					// An opened subfolder is closed first, so its rows leave the stack with it.
					foreach (var child in recipe.RecipeChildrenViews)
					{
						if (child.IsExpanded)
							RecipeSelected(child);
						// The rows stay in RecipeChildrenViews, so reopening reinserts them
						// without calling the view model.
						TheStack.Children.Remove(child);
					}

				}
				else if (recipe.RecipeChildrenViews.Count > 0)
				{
					// Each child goes right below the folder, so they are put back last first to
					// keep their order.
					foreach (var child in System.Linq.Enumerable.Reverse(recipe.RecipeChildrenViews))
					{
						var insertIndex = TheStack.Children.IndexOf(recipe) + 1;
						TheStack.Children.Insert(insertIndex, child);
					}
				}
				else
				{
					var children = await VM.GetChildren(recipe.Recipe);
					// A second tap while the first load was under way finds the rows already in
					// place and leaves them open.
					if (recipe.RecipeChildrenViews.Count > 0)
						return;
					recipe.Recipe.Children = children;

					foreach (var child in System.Linq.Enumerable.Reverse(recipe.Recipe.Children))
					{
						var cookingTemplate = new RecipeTemplate(child, this, recipe.Level + 1);

						// Each child goes straight after the folder, last first, so they keep their
						// order, and an opened subfolder's rows stay under it.
						var insertIndex = TheStack.Children.IndexOf(recipe) + 1;
						TheStack.Children.Insert(insertIndex, cookingTemplate);

						// Inserting at 0 while walking backwards leaves this list in display
						// order.
						recipe.RecipeChildrenViews.Insert(0, cookingTemplate);

						// While searching, each subfolder opens as soon as its row exists, so the
						// whole result tree unfolds.
						if (VM.CurrentState == NativeRecipeTreeViewModel.State.Searching && !child.IsRecipe)
							RecipeSelected(cookingTemplate);
					}
				}

				recipe.IsExpanded = !recipe.IsExpanded;
			}
		}
	}

	/// <summary>
	/// One row of the tree: a toggle icon, a recipe or folder icon and the text, indented by depth.
	/// </summary>
	public class RecipeTemplate : AbsoluteLayout
	{
		NativeRecipeTree parentView;
		public RecipeFolderResponse Recipe;
		public Image plus;
		public Label label;
		bool _IsExpanded;

		/// <summary>
		/// The setter swaps the toggle icon, so it relies on plus having been created in the
		/// constructor.
		/// </summary>
		public bool IsExpanded
		{
			get { return _IsExpanded; }
			set
			{
				_IsExpanded = value;
				plus.Source = value ? "toggle_small.png" : "toggle_small_expand.png";
			}
		}
		/// <summary>
		/// Depth in the tree; a folder's children get its level plus one.
		/// </summary>
		public int Level;

		/// <summary>
		/// Child rows in display order; empty until the folder is first opened.
		/// </summary>
		public List<RecipeTemplate> RecipeChildrenViews { get; set; } = new List<RecipeTemplate>();

		public RecipeTemplate(RecipeFolderResponse recipe, NativeRecipeTree parent, int level)
		{
			Level = level;
			parentView = parent;
			BindingContext = recipe;

			this.Recipe = recipe;

			HeightRequest = 35;

			plus = new Image
			{
				Source = recipe.IsRecipe ? "" : "toggle_small_expand.png"
			};

			var image = new Image
			{
				Source = recipe.IsRecipe ? "document.png" : "folder_horizontal.png"
			};

			label = new Label
			{
				Text = recipe.Text,
				VerticalTextAlignment = TextAlignment.Center,
			};

			GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command((obj) => {
					parent.RecipeSelected(this);
				})
			});

			// Each level shifts the row 20 units right: at level 2 the toggle sits at 40, the icon
			// at 70 and the text at 100.
			var realLevel = level * 20;


			// X and width are absolute, while Y and height are proportional: 0.5 centres the item,
			// so a 35-high row gives each icon 17.5 and the label the full height.
			Children.Add(plus, new Rectangle(realLevel + 0, 0.5, 30, 0.5), AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
			Children.Add(image, new Rectangle(realLevel + 30, 0.5, 30, 0.5), AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
			Children.Add(label, new Rectangle(realLevel + 60, 0.5, 200, 1), AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
		}
	}

}
