/*
 * Loads a recipe folder tree in one of two modes and keeps every node it returns in AllRecipes, so
 * that selections can be collected later. GetFullTree and Search fetch the top level from
 * RecipeRepository and set CurrentState. GetChildren reads that state to decide whether to fetch a
 * folder's children from the repository or take them from the search result. Until either
 * top-level call runs, CurrentState holds Browsing, the enum's first value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using MvvmHelpers;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class NativeRecipeTreeViewModel
    {

        /// <summary>
        /// Flat list of every node returned so far, across all levels, which GetSelectedRecipes
        /// filters.
        /// </summary>
        public List<RecipeFolderResponse> AllRecipes { get; set; } = new List<RecipeFolderResponse>();
        public enum State
        {
            Browsing,
            Searching
        }

        public State CurrentState;
        public NativeRecipeTreeViewModel()
        {

        }

        public async Task Init()
        {

        }

        public async Task<List<RecipeFolderResponse>> GetFullTree()
        {
            CurrentState = State.Browsing;

            // Parent id 0 with no keyword asks for the root level, and the copy replaces any
            // earlier nodes, including search results.
            var result = await RecipeRepository.GetRecipeFolders(0, null);
            AllRecipes = new List<RecipeFolderResponse>(result);
            return result;
        }

        public async Task<List<RecipeFolderResponse>> GetChildren(RecipeFolderResponse folder)
        {
            switch(CurrentState)
            {
                case State.Browsing:
                {
                    // The folder's RecipeId serves as the parent id, and appending the result lets
                    // later selection see these nodes.
                    var result = await RecipeRepository.GetRecipeFolders(folder.RecipeId, null);
                    AllRecipes.AddRange(result);
                    return result;
                }
                case State.Searching:
                {
                    // In search mode the children come from the search result itself, so no
                    // further repository call is made; a folder sent without children has none.
                    if (folder.Children == null)
                        folder.Children = new List<RecipeFolderResponse>();
                    AllRecipes.AddRange(folder.Children);
                    return folder.Children;
                }
                default:
                {
                    return new List<RecipeFolderResponse>();
                }
            }
        }

        internal List<RecipeFolderResponse> GetSelectedRecipes()
        {
            return AllRecipes.Where(x => x.IsSelected).ToList();
        }

        public async Task<List<RecipeFolderResponse>> Search(string keyword)
        {
            CurrentState = State.Searching;

            // Nodes from earlier browsing or searching are dropped, so selection covers only this
            // keyword's result.
            AllRecipes.Clear();
            var result = await RecipeRepository.GetRecipeFolders(0, keyword);

            AllRecipes.AddRange(result);
            return result;
        }

    }
}
