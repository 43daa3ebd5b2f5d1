/*
 * Declares a view model with only an empty parameterless constructor, adding nothing to the base
 * ViewModel.
 */
using System.Net.Http;

using XLabs.Forms.Mvvm;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BraneTro.Repositories;
using BraneTro.Service;

namespace BraneTro.ViewModels
{
    public class RecipeTreeViewModel : ViewModel
    {
        public RecipeTreeViewModel()
        {

        }
    }
}
