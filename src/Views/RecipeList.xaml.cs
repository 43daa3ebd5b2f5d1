/*
 * A list view that acts as its own binding context. It exposes an Items collection of recipe
 * folders and a header text that raises change notifications. Each row selection is forwarded to
 * whoever is attached to RecipeFolderSelected.
 */
using System;
using BraneTro.Models.Response;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RecipeList : ListView
    {
        public ObservableCollection<RecipeFolderResponse> Items { get; private set; }

        protected string _listHeader;
        public string ListHeader
        {
            get { return _listHeader; }
            set
            {
                _listHeader = value;
                // Raises the change notification so bindings to ListHeader pick up the new text.
                OnPropertyChanged("ListHeader");
            }
        }
        public EventHandler<RecipeListSelectedEventArgs> RecipeFolderSelected;
        //ctor
        public RecipeList()
        {
            // The header starts as an empty string rather than null.
            ListHeader = "";
            Items = new ObservableCollection<RecipeFolderResponse>();
            InitializeComponent();
            // Binding to itself lets the markup bind directly to Items and ListHeader.
            BindingContext = this;
        }

        protected void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // RecipeFolder is null when the selection is cleared or the selected item is not a
            // RecipeFolderResponse.
            var argument = new RecipeListSelectedEventArgs
            {
                RecipeFolder = args.SelectedItem as RecipeFolderResponse
            };
            // The null check skips raising when no handler is attached. Because this is a public
            // field rather than an event, outside code can also replace or invoke it.
            if (RecipeFolderSelected != null)
            {
                RecipeFolderSelected(this, argument);
            }
        }
	}

    public class RecipeListSelectedEventArgs : EventArgs
    {
        public RecipeFolderResponse RecipeFolder { get; set; }
    }
}
